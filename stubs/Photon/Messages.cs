// Stand-in for the Photon client SDK (ExitGames.Client.Photon): the messages a peer receives and
// the listener that it hands them to.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>The parameter under the key, or null when the event lacks it.</summary>
        public object this[byte key]
        {
            get
            {
                object value;
                this.Parameters.TryGetValue(key, out value);
                return value;
            }
            set
            {
                this.Parameters[key] = value;
            }
        }

        public override string ToString()
        {
            return string.Format("Event {0}", this.Code);
        }

        public string ToStringFull()
        {
            return string.Format("Event {0}: {1}", this.Code, PhotonWire.Describe(this.Parameters));
        }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>The parameter under the key, or null when the response lacks it.</summary>
        public object this[byte key]
        {
            get
            {
                object value;
                this.Parameters.TryGetValue(key, out value);
                return value;
            }
            set
            {
                this.Parameters[key] = value;
            }
        }

        public override string ToString()
        {
            return string.Format("OperationResponse {0}: ReturnCode: {1}", this.OperationCode, this.ReturnCode);
        }

        public string ToStringFull()
        {
            return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}). Parameters: {3}", this.OperationCode, this.ReturnCode, this.DebugMessage, PhotonWire.Describe(this.Parameters));
        }
    }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);

        void OnMessage(object message);
    }
}
