// Stand-in for the Photon SDK's demo helper ExitGames.Client.DemoParticle.TimeKeeper: tells when an
// interval of milliseconds has passed since the last Reset.
using System;

namespace ExitGames.Client.DemoParticle
{
    public class TimeKeeper
    {
        private int lastExecutionTime = Environment.TickCount;
        private bool shouldExecute;

        public TimeKeeper(int interval)
        {
            this.IsEnabled = true;
            this.Interval = interval;
        }

        public int Interval { get; set; }

        public bool IsEnabled { get; set; }

        public bool ShouldExecute
        {
            get { return this.IsEnabled && (this.shouldExecute || Environment.TickCount - this.lastExecutionTime >= this.Interval); }
            set { this.shouldExecute = value; }
        }

        public void Reset()
        {
            this.shouldExecute = false;
            this.lastExecutionTime = Environment.TickCount;
        }
    }
}
