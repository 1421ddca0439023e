/*
 * Extends the load-balancing client so that incoming events and operation responses are rebuilt as
 * typed args objects and raised through the PhotonEvent and PhotonOperationResponse events. Each
 * network callback calls the base handler first, so client state such as CurrentRoom and
 * LocalPlayer is updated before the args are built from it. UpdateLoop drives the peer either with
 * one Service call or with separate dispatch and send timers set up by the settings constructor.
 * Logging passes through DebugReturn and three log flags, and helper methods wrap raising events,
 * clearing cached events and requesting lobby statistics.
 */
using UnityEngine;
using System;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.DemoParticle;
using ExitGames.Client.Photon;
using System.Collections.Generic;

public class PhotonGameClient : LoadBalancingClient
{
    /// <summary>
    /// Highest level DebugReturn lets through; any message with a greater enum value is dropped.
    /// </summary>
    private DebugLevel debugLevel;
    /// <summary>
    /// Set only by the settings constructor; the other constructors leave these false, turning off
    /// status, response and event logging.
    /// </summary>
    private bool logStatusCode;
    private bool logOpResponse;
    private bool logEvent;
    /// <summary>
    /// Cap on dispatch calls per interval in UpdateLoop(false); being readonly and set only in the
    /// settings constructor, it is zero otherwise.
    /// </summary>
    private readonly int maxDisptachPerFrame;

    /// <summary>
    /// Copies app identity, logging choices and peer tuning from the settings. The two TimeKeepers
    /// and the dispatch cap are created only when DispatchAndSendAllInOneFrame is false, because
    /// only the timed path of UpdateLoop reads them.
    /// </summary>
    public PhotonGameClient(PhotonSettings settings) : base(settings.UsedProtocol)
    {
        this.AppId = settings.AppId;
        this.AppVersion = settings.AppVersion;
        this.AutoJoinLobby = settings.AutoJoinDefaultLobby;
        this.debugLevel = settings.DebugLevel;
        this.logStatusCode = settings.LogSatutsCode;
        this.logOpResponse = settings.LogOpResponse;
        this.logEvent = settings.LogEvents;
        if (settings.DispatchAndSendAllInOneFrame == false)
        {
            this.DispatchInterval = new TimeKeeper(settings.DispatchIncomingIntervalMilliSeconds);
            this.maxDisptachPerFrame = settings.MaxDispatchPerFrame;
            this.SendInterval = new TimeKeeper(settings.SendIntervalMilliSeconds);
        }
        EnableLobbyStatistics = settings.GetLobbiesStats;
        this.loadBalancingPeer.TrafficStatsEnabled = settings.TrafficStatsEnabled;
        this.loadBalancingPeer.CrcEnabled = settings.CrcEnabled;
        this.loadBalancingPeer.DisconnectTimeout = settings.DisconnectTimeout;
        this.loadBalancingPeer.LimitOfUnreliableCommands = settings.LimitOfUnreliableCommands;
        this.loadBalancingPeer.MaximumTransferUnit = settings.MaximumTransferUnit;
        this.loadBalancingPeer.SentCountAllowance = settings.SentCountAllowance;
        this.loadBalancingPeer.QuickResendAttempts = settings.QuickResendAttempts;
    }

    /// <summary>
    /// Leaves the intervals unset and the dispatch cap at zero, so this client is meant for
    /// UpdateLoop(true) unless the intervals are assigned.
    /// </summary>
    public PhotonGameClient(ConnectionProtocol protocol = ConnectionProtocol.Udp) : base(protocol)
    {
    }

    public PhotonGameClient(string masterAddress, string appId, string gameVersion, ConnectionProtocol protocol = ConnectionProtocol.Udp) : base(masterAddress, appId, gameVersion, protocol)
    {
    }
    
    /// <summary>
    /// Null unless set by the settings constructor or through these setters; UpdateLoop(false)
    /// needs both assigned.
    /// </summary>
    public TimeKeeper DispatchInterval { get; set; }
    public TimeKeeper SendInterval { get; set; }

    /// <summary>
    /// Raised for each event OnEvent turns into args; codes 227 and 228 never reach it.
    /// </summary>
    public event EventHandler<PhotonEventArgs> PhotonEvent;
    /// <summary>
    /// Raised for every failed response and for successful ones with a handled op code; other
    /// successful responses are only logged.
    /// </summary>
    public event EventHandler<PhotonOperationResponseArgs> PhotonOperationResponse;

    public override void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        // Messages whose level is above the configured debugLevel are discarded; those that pass
        // are logged with DebugInfo appended.
        if (level > this.debugLevel)
        {
            return;
        }
        // Only ERROR, INFO and WARNING produce output; any other level that passes the filter logs
        // nothing.
        switch (level)
        {
            case ExitGames.Client.Photon.DebugLevel.ERROR:
                Debug.LogErrorFormat("{0}:{1}", message, this.DebugInfo());
                break;
            case ExitGames.Client.Photon.DebugLevel.INFO:
                Debug.LogFormat("{0}:{1}", message, this.DebugInfo());
                break;
            case ExitGames.Client.Photon.DebugLevel.WARNING:
                Debug.LogWarningFormat("{0}:{1}", message, this.DebugInfo());
                break;
        }
    }

    /// <summary>
    /// With all true, the base Service call dispatches and sends everything pending. Otherwise
    /// dispatching and sending each run only when their own interval has elapsed, and each timer is
    /// reset after its work.
    /// </summary>
    public void UpdateLoop(bool all)
    {
        if (all)
        {
            this.Service();
            return;
        }
        int count = 0;
        if (this.DispatchInterval.ShouldExecute)
        {
            // The dispatch call is evaluated before the count check, so it runs once more than the
            // cap: with maxDisptachPerFrame 3, calls one to three raise count to 3, then a fourth
            // call still runs before the check ends the loop.
            while (this.loadBalancingPeer.DispatchIncomingCommands() && count < this.maxDisptachPerFrame)
            {
                count++;
            }
            // Acknowledgements are sent by repeated SendAcksOnly calls until it returns false, so
            // they are not limited by the dispatch cap.
            while (this.loadBalancingPeer.SendAcksOnly())
            {
            }
            this.DispatchInterval.Reset();
        }
        if (this.SendInterval.ShouldExecute)
        {
            // Outgoing commands are sent once per send interval, independently of the dispatch
            // timer.
            this.loadBalancingPeer.SendOutgoingCommands();
            this.SendInterval.Reset();
        }
    }

    public override void OnEvent(EventData photonEvent)
    {
        // The base handler runs first so room and player state already reflect this event when the
        // args are built.
        base.OnEvent(photonEvent);

        if (this.logEvent)
        {
            Debug.LogFormat("<color=purple>Event={0}:{1}</color>", Utils.GetConstantNameFromValue(typeof(EventCode), photonEvent.Code), Utils.PrintPhotonParams(photonEvent.Parameters));
        }

        // An event counts as own when a local player exists and the event's ActorNr equals its ID;
        // an event without ActorNr is never own.
        bool isOwnEvent = false;
        if (this.LocalPlayer != null
            && photonEvent.Parameters.ContainsKey(ParameterCode.ActorNr)
            && this.LocalPlayer.ID == (int)photonEvent[ParameterCode.ActorNr])
        {

            // Own events with code 210 or above, other than Join, are logged as warnings; the flag
            // is set either way.
            if (photonEvent.Code >= 210 && photonEvent.Code != EventCode.Join)
            {
                Debug.LogWarningFormat("IS OWN EVENT : {0}", photonEvent.ToStringFull());
            }
            isOwnEvent = true;
        }

        // The CacheSliceChanged, ErrorInfo, Join, Leave and PropertiesChanged cases read
        // CurrentRoom.Name directly, so they need a current room.
        switch (photonEvent.Code)
        {
            case EventCode.CacheSliceChanged:
                OnPhotonEvent(new PhotonCacheSliceChangedEventArgs(photonEvent, this.CurrentRoom.Name));
                break;

            case EventCode.ErrorInfo:
                OnPhotonEvent(new PhotonErrorInfoEventArgs(photonEvent, this.CurrentRoom.Name));
                break;

            case EventCode.GameList:
                OnPhotonEvent(new PhotonGameListEventArgs(photonEvent));
                break;

            case EventCode.GameListUpdate:
                OnPhotonEvent(new PhotonGameListUpdateEventArgs(photonEvent));
                break;

            case EventCode.Join:
                // Join, PropertiesChanged and custom events carry the computed own flag;
                // CacheSliceChanged, ErrorInfo and Leave fix it to false.
                OnPhotonEvent(new PhotonJoinEventArgs(photonEvent, this.CurrentRoom.Name, isOwnEvent));
                break;

            case EventCode.Leave:
                OnPhotonEvent(new PhotonLeaveEventArgs(photonEvent, this.CurrentRoom.Name));
                break;

            case EventCode.PropertiesChanged:
                OnPhotonEvent(new PhotonPropertiesChangedEventArgs(photonEvent, this.CurrentRoom.Name, isOwnEvent));
                break;

            case EventCode.AppStats:
                OnPhotonEvent(new PhotonAppStatsEventArgs(photonEvent));
                break;

            case EventCode.LobbyStats:
                OnPhotonEvent(new PhotonLobbyStatsEventArgs(photonEvent));
                break;

            // These two codes are swallowed: no args are built and PhotonEvent is not raised.
            case 227:
            case 228:
                break;

            // Every other code goes out as a custom event, with no room name outside a room.
            default: // either custom event or null
                OnPhotonEvent(new PhotonCustomEventArgs(photonEvent, this.CurrentRoom == null ? null : this.CurrentRoom.Name, isOwnEvent));
                break;
        }
    }

    public override void OnOperationResponse(OperationResponse operationResponse)
    {
        // Base handling runs first so client state is updated before the typed result is raised.
        base.OnOperationResponse(operationResponse);

        PhotonOperationResponseArgs result;
        // A nonzero ReturnCode gets only the base args whatever the operation, and is still raised
        // to subscribers after logging.
        if (operationResponse.ReturnCode != 0)
        {
            result = new PhotonOperationResponseArgs(operationResponse, this.Server);
            // NoRandomMatchFound is logged as a warning rather than an error, with the same
            // fields: op and error names, message, parameters, server, address, client state and
            // peer state.
            if (operationResponse.ReturnCode == ErrorCode.NoRandomMatchFound)
            {
                Debug.LogWarningFormat("OpResponse={0}:{1}:{2}:{3},{4}:{5}:{6}:{7}",
                    Utils.GetConstantNameFromValue(typeof(OperationCode), operationResponse.OperationCode),
                    Utils.GetConstantNameFromValue(typeof(ErrorCode), operationResponse.ReturnCode),
                    operationResponse.DebugMessage, Utils.PrintPhotonParams(operationResponse.Parameters), this.Server.Stringify(), this.CurrentServerAddress,
                    this.State.Stringify(), this.loadBalancingPeer.PeerState.Stringify());
            }
            else
            {
                Debug.LogErrorFormat("OpResponse={0}:{1}:{2}:{3},{4}:{5}:{6}:{7}",
                    Utils.GetConstantNameFromValue(typeof(OperationCode), operationResponse.OperationCode),
                    Utils.GetConstantNameFromValue(typeof(ErrorCode), operationResponse.ReturnCode),
                    operationResponse.DebugMessage, Utils.PrintPhotonParams(operationResponse.Parameters), this.Server.Stringify(), this.CurrentServerAddress,
                    this.State.Stringify(), this.loadBalancingPeer.PeerState.Stringify());
            }
        }
        else
        {
            if (this.logOpResponse)
            {
                Debug.LogFormat("<color=blue>OpResponse={0}:{1}:{2}:{3}</color>", Utils.GetConstantNameFromValue(typeof(OperationCode), operationResponse.OperationCode),
                Utils.GetConstantNameFromValue(typeof(ErrorCode), operationResponse.ReturnCode),
                operationResponse.DebugMessage, Utils.PrintPhotonParams(operationResponse.Parameters));
            }

            // Successful responses map to a typed args class by op code; JoinRandomGame and
            // JoinGame share JoinRoomResponse, which tells them apart by OpCode.
            switch (operationResponse.OperationCode)
            {   
                case OperationCode.Authenticate:
                    result = new AuthenticationResponse(operationResponse, this.Server);
                    break;
                case OperationCode.GetRegions:
                    result = new GetRegionsResponse(operationResponse, this.Server);
                    break;
                case OperationCode.JoinLobby:
                    result = new JoinLobbyResponse(operationResponse, this.Server);
                    break;
                case OperationCode.JoinRandomGame:
                    result = new JoinRoomResponse(operationResponse, this.Server);
                    break;
                case OperationCode.JoinGame:
                    result = new JoinRoomResponse(operationResponse, this.Server);
                    break;
                case OperationCode.CreateGame:
                    result = new CreateRoomResponse(operationResponse, this.Server);
                    break;
                case OperationCode.Leave:
                    result = new LeaveRoomResponse(operationResponse, this.Server);
                    break;
                case OperationCode.LeaveLobby:
                    result = new LeaveLobbyResponse(operationResponse, this.Server);
                    break;
                case OperationCode.RaiseEvent:
                    result = new RaiseEventResponse(operationResponse, this.Server);
                    break;
                case OperationCode.SetProperties:
                    result = new SetPropertiesResponse(operationResponse, this.Server);
                    break;
                case OperationCode.FindFriends:
                    // The object initializer runs after the constructor, so FriendsList is
                    // assigned from the client's FriendList only once the args exist, and the
                    // constructor cannot read it.
                    result = new FindFriendsResponse(operationResponse, this.Server) { FriendsList = this.FriendList };
                    break;
                case OperationCode.WebRpc:
                    result = new WebRpcResponse(operationResponse, this.Server);
                    break;
                case OperationCode.GetLobbyStats:
                    result = new GetLobbyStatsResponse(operationResponse, this.Server);
                    break;
                default:
                    // Unhandled op codes are logged at INFO through DebugReturn, and the method
                    // returns without raising PhotonOperationResponse.
                    this.DebugReturn(ExitGames.Client.Photon.DebugLevel.INFO, operationResponse.ToStringFull());
                    return;
            }
        }

        this.OnPhotonOperationResponse(result);
    }

    public override void OnStatusChanged(StatusCode statusCode)
    {
        // Logs after base handling, only when logStatusCode is set.
        base.OnStatusChanged(statusCode);
        if (this.logStatusCode)
        {
            Debug.LogFormat("<color=yellow>StatusCode={0}</color>", statusCode.Stringify());
        }
    }

    public override void OnMessage(object message)
    {
        // Logs on every call, regardless of the log flags, before base handling.
        Debug.Log("OnMessage !");
        base.OnMessage(message);
    }

    protected virtual void OnPhotonEvent(PhotonEventArgs e)
    {
        // Copying the delegate to a local means a handler removed on another thread after the null
        // check cannot make the call fail.
        var photonEvent = this.PhotonEvent;
        if (photonEvent != null)
        {
            photonEvent(this, e);
        }
    }

    protected virtual void OnPhotonOperationResponse(PhotonOperationResponseArgs e)
    {
        // Same local-copy pattern as OnPhotonEvent.
        var photonEvent = this.PhotonOperationResponse;
        if (photonEvent != null)
        {
            photonEvent(this, e);
        }
    }

    private string GetTrafficStats(bool all)
    {
        return this.loadBalancingPeer.VitalStatsToString(all);
    }

    /// <summary>
    /// Sends content reliably to all actors, the sender included. A true cache adds it to the room
    /// cache, and forwardToWebhook sets both HttpForward and SendState on WebFlags that start from
    /// 0.
    /// </summary>
    public bool RaiseEvent(byte evCode, object content, bool cache = true, bool forwardToWebhook = true, int sliceIndex = 0)
    {
        RaiseEventOptions options = new RaiseEventOptions
        {
            CachingOption = cache ? EventCaching.AddToRoomCache : EventCaching.DoNotCache,
            Flags = new WebFlags(0),
            Receivers = ReceiverGroup.All
        };
        options.Flags.HttpForward = forwardToWebhook;
        options.Flags.SendState = forwardToWebhook;
        return this.OpRaiseEvent(evCode, content, true, options);
    }

    /// <summary>
    /// Removes matching events from the room cache: filter is sent as the event content and
    /// senderActors as TargetActors. Unlike RaiseEvent, only HttpForward follows forwardToWebhook,
    /// not SendState.
    /// </summary>
    public bool ClearSpecificEventsCache(byte evCode, object filter = null, int[] senderActors = null, bool forwardToWebhook = false)
    {
        // A new object, so the shared RaiseEventOptions.Default keeps its values.
        RaiseEventOptions options = new RaiseEventOptions();
        options.CachingOption = EventCaching.RemoveFromRoomCache;
        options.TargetActors = senderActors;
        options.Flags = new WebFlags(0);
        options.Flags.HttpForward = forwardToWebhook;
        return this.OpRaiseEvent(evCode, filter, true, options);
    }

    /// <summary>
    /// Logs the disconnect cause, client state and full traffic stats as one error.
    /// </summary>
    public void LogUnexpectedDisconnect()
    {
        Debug.LogErrorFormat("DisconnectCause={0}:{1}\n{2}", this.DisconnectedCause.Stringify(), this.DebugInfo(),
            this.GetTrafficStats(true));
    }

    /// <summary>
    /// Builds a line of client state, peer state, server, address and version, then appends the
    /// room and local player on a game server with a current room, or the room and player counts on
    /// the master server.
    /// </summary>
    private string DebugInfo()
    {
        string result = string.Format("ClientState={0},PeerStateValue={1},Server={2},IP={3},AppVersion={4}",
            this.State.Stringify(), this.loadBalancingPeer.PeerState, this.Server.Stringify(), this.CurrentServerAddress, this.AppVersion);
        switch (this.Server)
        {
            case ServerConnection.NameServer:
                break;
            case ServerConnection.GameServer:
                // Without a current room, a game-server connection falls through to the plain
                // line.
                if (this.CurrentRoom != null)
                {
                    return string.Format("{0},room={1},localPlayer=(userId={2},actorNr={3})", result, this.CurrentRoom.Name, this.UserId, this.LocalPlayer.ID);
                }
                break;
            case ServerConnection.MasterServer:
                return string.Format("{0},countOfRooms={1},countOfPlayers(in={2}+out={3})", result, this.RoomsCount, this.PlayersInRoomsCount, this.PlayersOnMasterCount);
            default:
                return result;
        }
        return result;
    }

    /// <summary>
    /// request lobby statistics on master server.
    /// </summary>
    /// <param name="typedLobbies">If this is null or empty, the default lobby is queried, otherwise the named lobbies.</param>
    public void OpGetLobbyStats(List<TypedLobby> typedLobbies)
    {
        // Both arrays stay null for a null or empty list and are sent as null parameters.
        string[] names = null;
        byte[] values = null;
        if (!typedLobbies.IsNullOrEmpty())
        {
            names = new string[typedLobbies.Count];
            values = new byte[typedLobbies.Count];
            // names[i] and values[i] describe the same lobby, the index pairing
            // GetLobbyStatsResponse expects in the reply; two lobbies give two-element arrays of
            // each.
            for (int i = 0; i < typedLobbies.Count; i++)
            {
                names[i] = typedLobbies[i].Name;
                values[i] = (byte)typedLobbies[i].Type;
            }
        }
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters.Add(ParameterCode.LobbyName, names);
        parameters.Add(ParameterCode.LobbyType, values);

        // Sent reliably on channel 0 as a custom operation; the reply comes back through
        // OnOperationResponse as GetLobbyStatsResponse.
        this.loadBalancingPeer.OpCustom(OperationCode.GetLobbyStats, parameters, true, 0);
    }
}
