// Stand-in for the Photon client SDK (ExitGames.Client.Photon): the Hashtable that Photon's
// messages carry, a Dictionary<object, object> whose indexer answers null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                this.TryGetValue(key, out value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }

        public override string ToString()
        {
            return PhotonWire.Describe(this);
        }
    }
}
