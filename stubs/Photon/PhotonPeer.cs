// Stand-in for the Photon client SDK (ExitGames.Client.Photon): the peer. It talks to the
// stand-in server over a WebSocket (System.Net.WebSockets.ClientWebSocket); a worker thread
// receives and queues what arrives, and DispatchIncomingCommands hands it to the listener on the
// caller's thread. Operations are queued and sent by SendOutgoingCommands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Runs over a WebSocket with text messages, so the ConnectionProtocol given is only stored,
    /// unlike Photon, which picks UDP, TCP or WebSocket transport by it. PeerState becomes
    /// Connected or Disconnected only when DispatchIncomingCommands takes the matching status from
    /// the queue that Run fills. Every connection that ends, failed or not, queues Disconnect last.
    /// SendOutgoingCommands blocks the calling thread until each queued message is written.
    /// </summary>
    public class PhotonPeer
    {
        private readonly IPhotonPeerListener listener;
        private readonly ConcurrentQueue<object> incoming = new ConcurrentQueue<object>();
        private readonly Queue<string> outgoing = new Queue<string>();
        private ClientWebSocket socket;
        private bool closing;
        private int sentCount;
        private int receivedCount;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocol)
        {
            this.listener = listener;
            this.UsedProtocol = protocol;
        }

        public ConnectionProtocol UsedProtocol { get; private set; }

        public PeerStateValue PeerState { get; private set; }

        public string ServerAddress { get; private set; }

        // Transport settings of the real peer; the WebSocket needs none of them, they are only kept.
        public bool TrafficStatsEnabled { get; set; }
        public bool CrcEnabled { get; set; }
        public int DisconnectTimeout { get; set; }
        public int LimitOfUnreliableCommands { get; set; }
        public int MaximumTransferUnit { get; set; }
        public int SentCountAllowance { get; set; }
        public byte QuickResendAttempts { get; set; }

        /// <summary>Opens the WebSocket to serverAddress (a ws:// URL); StatusCode.Connect or
        /// ExceptionOnConnect follows in a later dispatch.</summary>
        public virtual bool Connect(string serverAddress, string applicationName)
        {
            if (this.PeerState != PeerStateValue.Disconnected)
            {
                this.listener.DebugReturn(DebugLevel.WARNING, "Connect() failed: the peer is not disconnected.");
                return false;
            }
            // applicationName is ignored here, whereas the Photon peer sends it to the server as
            // it connects.
            this.ServerAddress = serverAddress;
            this.PeerState = PeerStateValue.Connecting;
            this.closing = false;
            this.outgoing.Clear();
            this.socket = new ClientWebSocket();
            ClientWebSocket current = this.socket;
            Task.Run(() => this.Run(current, new Uri(serverAddress)));
            return true;
        }

        public virtual void Disconnect()
        {
            if (this.PeerState == PeerStateValue.Disconnected || this.PeerState == PeerStateValue.Disconnecting)
            {
                return;
            }
            this.SendOutgoingCommands();
            this.PeerState = PeerStateValue.Disconnecting;
            this.closing = true;
            ClientWebSocket current = this.socket;
            Task.Run(async () =>
            {
                try
                {
                    if (current.State == WebSocketState.Open)
                    {
                        await current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                    }
                    else
                    {
                        current.Abort();
                    }
                }
                catch (Exception)
                {
                    current.Abort();
                }
            });
        }

        /// <summary>Queues an operation for SendOutgoingCommands; false when not connected.</summary>
        public virtual bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId = 0)
        {
            if (this.PeerState != PeerStateValue.Connected)
            {
                this.listener.DebugReturn(DebugLevel.ERROR, string.Format("Cannot send op {0}: not connected. PeerState: {1}", customOpCode, this.PeerState));
                return false;
            }
            // sendReliable and channelId are ignored here, while the Photon peer uses them to
            // choose reliable or unreliable delivery and the channel.
            this.outgoing.Enqueue(PhotonWire.WriteRequest(customOpCode, customOpParameters));
            return true;
        }

        /// <summary>Hands one received message or status to the listener; false when none was queued.</summary>
        public virtual bool DispatchIncomingCommands()
        {
            object item;
            if (!this.incoming.TryDequeue(out item))
            {
                return false;
            }
            if (item is string)
            {
                this.listener.DebugReturn(DebugLevel.ERROR, (string)item);
            }
            else if (item is StatusCode)
            {
                StatusCode status = (StatusCode)item;
                if (status == StatusCode.Connect)
                {
                    this.PeerState = PeerStateValue.Connected;
                }
                else if (status == StatusCode.Disconnect)
                {
                    this.PeerState = PeerStateValue.Disconnected;
                    this.outgoing.Clear();
                }
                this.listener.OnStatusChanged(status);
            }
            else if (item is EventData)
            {
                this.listener.OnEvent((EventData)item);
            }
            else
            {
                this.listener.OnOperationResponse((OperationResponse)item);
            }
            return true;
        }

        /// <summary>Sends the queued operations; answers false as nothing is left to send.</summary>
        public virtual bool SendOutgoingCommands()
        {
            while (this.PeerState == PeerStateValue.Connected && this.outgoing.Count > 0)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(this.outgoing.Dequeue());
                try
                {
                    this.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    this.sentCount++;
                }
                catch (Exception e)
                {
                    this.listener.DebugReturn(DebugLevel.ERROR, "Sending failed: " + e.Message);
                    this.outgoing.Clear();
                }
            }
            return false;
        }

        /// <summary>The WebSocket acknowledges by itself: nothing to send.</summary>
        public virtual bool SendAcksOnly()
        {
            return false;
        }

        public string VitalStatsToString(bool all)
        {
            // The all argument is ignored, so both values give the same line, unlike Photon, which
            // adds traffic statistics when all is true.
            return string.Format("PeerState={0} server={1} sent={2} received={3} queued in={4} out={5}",
                this.PeerState, this.ServerAddress, this.sentCount, this.receivedCount, this.incoming.Count, this.outgoing.Count);
        }

        private async Task Run(ClientWebSocket current, Uri uri)
        {
            try
            {
                await current.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                this.incoming.Enqueue("Connect to " + uri + " failed: " + e.Message);
                this.incoming.Enqueue(StatusCode.ExceptionOnConnect);
                this.incoming.Enqueue(StatusCode.Disconnect);
                current.Dispose();
                return;
            }
            this.incoming.Enqueue(StatusCode.Connect);
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            StatusCode end = StatusCode.Disconnect;
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await current.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (!this.closing)
                        {
                            end = StatusCode.DisconnectByServer;
                        }
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        this.incoming.Enqueue(PhotonWire.ReadMessage(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length)));
                        Interlocked.Increment(ref this.receivedCount);
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                if (!this.closing)
                {
                    end = StatusCode.Exception;
                }
            }
            if (end != StatusCode.Disconnect)
            {
                this.incoming.Enqueue(end);
            }
            this.incoming.Enqueue(StatusCode.Disconnect);
            current.Dispose();
        }
    }

    /// <summary>The LoadBalancing operations go through OpCustom.</summary>
    public class LoadBalancingPeer : PhotonPeer
    {
        public LoadBalancingPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType) : base(listener, protocolType)
        {
        }
    }
}
