// Stand-in for the Unity engine (UnityEngine): Ping. No outside address is called: whatever host the code
// names, the answer is the time of a TCP connect to the stand-in server (StandInSettings.ServerUrl).
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        /// <summary>Starts at once; isDone turns true on the main thread in a later frame, and stays false if the server is not reached.</summary>
        public Ping(string address)
        {
            this.time = -1;
            Uri server = new Uri(StandInSettings.ServerUrl);
            Task.Run(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(server.Host, server.Port);
                    }
                }
                catch (SocketException)
                {
                    return;
                }
                int elapsed = (int)watch.ElapsedMilliseconds;
                EngineLoop.Post(() =>
                {
                    this.time = elapsed;
                    this.isDone = true;
                });
            });
        }

        public bool isDone { get; private set; }

        /// <summary>Round trip in milliseconds, -1 until done.</summary>
        public int time { get; private set; }
    }
}
