// Stand-in for the Photon client SDK (ExitGames.Client.Photon.LoadBalancing): LoadBalancingClient.
// It goes through Photon's three phases against the stand-in server, each a WebSocket to
// StandInSettings.ServerUrl at /photon?server=name|master|game, whatever addresses the servers
// answer: the name server (regions, custom authentication giving a secret), the master server
// (lobbies, statistics, friends, matchmaking) and the game server (the room). Service() hands what
// arrived to OnStatusChanged/OnOperationResponse/OnEvent on the caller's thread; their base
// versions keep State, Server, CurrentRoom, LocalPlayer, the room list and the counts up to date.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingClient : IPhotonPeerListener
    {
        private const byte JoinModeRejoinOnly = 3;

        private ClientState state = ClientState.PeerCreated;
        private bool authenticateOnConnect;
        private byte enterRoomOperation;
        private Dictionary<byte, object> enterRoomParameters;
        private string[] friendsToFind;

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.loadBalancingPeer = new LoadBalancingPeer(this, protocol);
            this.LocalPlayer = new Player(-1, true, null);
            this.RoomInfoList = new Dictionary<string, RoomInfo>();
            this.LobbyStatistics = new List<TypedLobbyInfo>();
            this.Server = ServerConnection.NameServer;
        }

        public LoadBalancingClient(string masterAddress, string appId, string gameVersion, ConnectionProtocol protocol = ConnectionProtocol.Udp) : this(protocol)
        {
            this.MasterServerAddress = masterAddress;
            this.AppId = appId;
            this.AppVersion = gameVersion;
        }

        public LoadBalancingPeer loadBalancingPeer { get; private set; }

        public string AppId { get; set; }

        public string AppVersion { get; set; }

        /// <summary>Join the default lobby after each authentication on the master server.</summary>
        public bool AutoJoinLobby { get; set; }

        /// <summary>Ask the master server for LobbyStats events.</summary>
        public bool EnableLobbyStatistics { get; set; }

        public AuthenticationValues AuthValues { get; set; }

        public string UserId
        {
            get { return this.AuthValues != null ? this.AuthValues.UserId : null; }
            set
            {
                if (this.AuthValues == null)
                {
                    this.AuthValues = new AuthenticationValues();
                }
                this.AuthValues.UserId = value;
            }
        }

        /// <summary>Sent as the player's name when entering a room.</summary>
        public string NickName
        {
            get { return this.LocalPlayer.NickName; }
            set { this.LocalPlayer.NickName = value; }
        }

        public string CloudRegion { get; private set; }

        /// <summary>The addresses the servers answered (informative: every phase goes to StandInSettings.ServerUrl).</summary>
        public string MasterServerAddress { get; protected set; }

        public string GameServerAddress { get; protected set; }

        public string CurrentServerAddress
        {
            get { return this.loadBalancingPeer.ServerAddress; }
        }

        public ServerConnection Server { get; private set; }

        public ClientState State
        {
            get
            {
                return this.state;
            }
            protected set
            {
                if (this.state == value)
                {
                    return;
                }
                this.state = value;
                if (this.OnStateChangeAction != null)
                {
                    this.OnStateChangeAction(value);
                }
            }
        }

        /// <summary>Called with the new state on each change of State.</summary>
        public Action<ClientState> OnStateChangeAction;

        public DisconnectCause DisconnectedCause { get; protected set; }

        public TypedLobby CurrentLobby { get; private set; }

        public Room CurrentRoom { get; private set; }

        public Player LocalPlayer { get; private set; }

        /// <summary>The rooms of the joined lobby (GameList and GameListUpdate events).</summary>
        public Dictionary<string, RoomInfo> RoomInfoList { get; private set; }

        /// <summary>The answer to the last OpFindFriends.</summary>
        public List<FriendInfo> FriendList { get; private set; }

        public List<TypedLobbyInfo> LobbyStatistics { get; private set; }

        public int RoomsCount { get; private set; }

        public int PlayersInRoomsCount { get; private set; }

        public int PlayersOnMasterCount { get; private set; }

        /// <summary>Dispatches everything that arrived, then sends the queued operations.</summary>
        public void Service()
        {
            while (this.loadBalancingPeer.DispatchIncomingCommands())
            {
            }
            while (this.loadBalancingPeer.SendOutgoingCommands())
            {
            }
        }

        /// <summary>Connects straight to the master server, authenticating there.</summary>
        public virtual bool Connect()
        {
            this.authenticateOnConnect = false;
            // The real client dials MasterServerAddress here, but this stub ignores that address
            // and dials the master phase of StandInSettings.ServerUrl.
            return this.ConnectTo(ServerConnection.MasterServer, ClientState.ConnectingToMasterServer);
        }

        /// <summary>Connects to the name server; State becomes ConnectedToNameServer.</summary>
        public bool ConnectToNameServer()
        {
            this.authenticateOnConnect = false;
            return this.ConnectTo(ServerConnection.NameServer, ClientState.ConnectingToNameServer);
        }

        /// <summary>Authenticates on the name server for the region (connecting first when needed), then goes on to that region's master server.</summary>
        public bool ConnectToRegionMaster(string region)
        {
            if (string.IsNullOrEmpty(region))
            {
                return false;
            }
            this.CloudRegion = region;
            if (this.Server == ServerConnection.NameServer && this.State == ClientState.ConnectedToNameServer)
            {
                return this.OpAuthenticate();
            }
            if (this.Server == ServerConnection.NameServer && this.State == ClientState.ConnectingToNameServer)
            {
                this.authenticateOnConnect = true;
                return true;
            }
            if (!this.ConnectTo(ServerConnection.NameServer, ClientState.ConnectingToNameServer))
            {
                return false;
            }
            this.authenticateOnConnect = true;
            return true;
        }

        public void Disconnect()
        {
            if (this.loadBalancingPeer.PeerState == PeerStateValue.Disconnected)
            {
                if (this.State != ClientState.PeerCreated)
                {
                    this.State = ClientState.Disconnected;
                }
                return;
            }
            this.State = ClientState.Disconnecting;
            this.loadBalancingPeer.Disconnect();
        }

        public bool OpGetRegions()
        {
            if (this.Server != ServerConnection.NameServer)
            {
                return false;
            }
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.ApplicationId] = this.AppId;
            return this.loadBalancingPeer.OpCustom(OperationCode.GetRegions, parameters, true);
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            if (!this.OnMaster("OpJoinLobby"))
            {
                return false;
            }
            this.CurrentLobby = lobby ?? TypedLobby.Default;
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            AddLobby(parameters, this.CurrentLobby);
            return this.loadBalancingPeer.OpCustom(OperationCode.JoinLobby, parameters, true);
        }

        public bool OpLeaveLobby()
        {
            if (!this.OnMaster("OpLeaveLobby"))
            {
                return false;
            }
            return this.loadBalancingPeer.OpCustom(OperationCode.LeaveLobby, null, true);
        }

        /// <summary>Creates a room (a null name lets the server pick one); the server keeps a slot for each expected user.</summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers = null)
        {
            RoomOptions options = roomOptions ?? new RoomOptions();
            Dictionary<byte, object> parameters = this.EnterRoomParameters(roomName, lobby, expectedUsers);
            Hashtable properties = new Hashtable();
            // Only MaxPlayers, IsOpen and IsVisible go into the game properties. The real client
            // also sends the options' custom room properties and the names of the properties to
            // list in the lobby, so a room created through this stub carries none of them.
            properties[GamePropertyKey.MaxPlayers] = options.MaxPlayers;
            properties[GamePropertyKey.IsOpen] = options.IsOpen;
            properties[GamePropertyKey.IsVisible] = options.IsVisible;
            parameters[ParameterCode.GameProperties] = properties;
            parameters[ParameterCode.CleanupCacheOnLeave] = options.CleanupCacheOnLeave;
            parameters[ParameterCode.CheckUserOnJoin] = options.CheckUserOnJoin;
            parameters[ParameterCode.PublishUserId] = options.PublishUserId;
            parameters[ParameterCode.SuppressRoomEvents] = options.SuppressRoomEvents;
            parameters[ParameterCode.PlayerTTL] = options.PlayerTtl;
            parameters[ParameterCode.EmptyRoomTTL] = options.EmptyRoomTtl;
            return this.EnterRoom(OperationCode.CreateGame, parameters);
        }

        /// <summary>Joins an existing room as a new actor.</summary>
        public bool OpJoinRoom(string roomName, string[] expectedUsers, TypedLobby lobby)
        {
            return this.EnterRoom(OperationCode.JoinGame, this.EnterRoomParameters(roomName, lobby, expectedUsers));
        }

        /// <summary>Returns to a room as the inactive actor this user left there.</summary>
        public bool OpReJoinRoom(string roomName, TypedLobby lobby)
        {
            Dictionary<byte, object> parameters = this.EnterRoomParameters(roomName, lobby, null);
            parameters[ParameterCode.JoinMode] = JoinModeRejoinOnly;
            return this.EnterRoom(OperationCode.JoinGame, parameters);
        }

        /// <summary>Joins an open, visible room of the lobby with a free slot and the expected properties.</summary>
        public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
        {
            Dictionary<byte, object> parameters = this.EnterRoomParameters(null, typedLobby, expectedUsers);
            Hashtable expected = new Hashtable();
            if (expectedCustomRoomProperties != null)
            {
                // Every key is copied, whatever its type. The real client merges only the string
                // keys of the expected custom properties, so a non-string key passed here is sent
                // with the request, unlike with the real client.
                foreach (KeyValuePair<object, object> pair in expectedCustomRoomProperties)
                {
                    expected[pair.Key] = pair.Value;
                }
            }
            if (expectedMaxPlayers > 0)
            {
                expected[GamePropertyKey.MaxPlayers] = expectedMaxPlayers;
            }
            parameters[ParameterCode.GameProperties] = expected;
            parameters[ParameterCode.MatchMakingType] = (byte)matchingType;
            if (!string.IsNullOrEmpty(sqlLobbyFilter))
            {
                parameters[ParameterCode.Data] = sqlLobbyFilter;
            }
            return this.EnterRoom(OperationCode.JoinRandomGame, parameters);
        }

        /// <summary>Leaves the room (as an inactive actor that may come back when becomeInactive) and returns to the master server.</summary>
        public bool OpLeaveRoom(bool becomeInactive)
        {
            if (!this.InRoom("OpLeaveRoom"))
            {
                return false;
            }
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            if (becomeInactive)
            {
                parameters[ParameterCode.IsInactive] = true;
            }
            if (!this.loadBalancingPeer.OpCustom(OperationCode.Leave, parameters, true))
            {
                return false;
            }
            this.State = ClientState.Leaving;
            return true;
        }

        public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            if (!this.InRoom("OpRaiseEvent"))
            {
                return false;
            }
            RaiseEventOptions options = raiseEventOptions ?? new RaiseEventOptions();
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.Code] = eventCode;
            if (customEventContent != null)
            {
                parameters[ParameterCode.Data] = customEventContent;
            }
            if (options.CachingOption != EventCaching.DoNotCache)
            {
                parameters[ParameterCode.Cache] = (byte)options.CachingOption;
            }
            if (options.TargetActors != null)
            {
                parameters[ParameterCode.ActorList] = options.TargetActors;
            }
            else if (options.Receivers != ReceiverGroup.Others)
            {
                parameters[ParameterCode.ReceiverGroup] = (byte)options.Receivers;
            }
            if (options.Flags != null && options.Flags.WebhookFlags != 0)
            {
                parameters[ParameterCode.EventForward] = options.Flags.WebhookFlags;
            }
            return this.loadBalancingPeer.OpCustom(OperationCode.RaiseEvent, parameters, sendReliable);
        }

        /// <summary>Calls the web service's uriPath with the parameters; the answer comes as a WebRpc operation response.</summary>
        public bool OpWebRpc(string uriPath, object parameters)
        {
            if (this.Server == ServerConnection.NameServer)
            {
                this.DebugReturn(DebugLevel.ERROR, "OpWebRpc needs the master or game server.");
                return false;
            }
            Dictionary<byte, object> operationParameters = new Dictionary<byte, object>();
            operationParameters[ParameterCode.UriPath] = uriPath;
            if (parameters != null)
            {
                operationParameters[ParameterCode.WebRpcParameters] = parameters;
            }
            return this.loadBalancingPeer.OpCustom(OperationCode.WebRpc, operationParameters, true);
        }

        /// <summary>Asks the master server which of these users are online and in which room; the answer fills FriendList.</summary>
        public bool OpFindFriends(string[] friendsToFind)
        {
            if (!this.OnMaster("OpFindFriends") || friendsToFind == null || friendsToFind.Length == 0)
            {
                return false;
            }
            this.friendsToFind = friendsToFind;
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.FindFriendsRequestList] = friendsToFind;
            return this.loadBalancingPeer.OpCustom(OperationCode.FindFriends, parameters, true);
        }

        /// <summary>Sets properties of the current room (the Room setters call it).</summary>
        protected internal bool OpSetPropertiesOfRoom(Hashtable properties)
        {
            if (!this.InRoom("OpSetPropertiesOfRoom"))
            {
                return false;
            }
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.Properties] = properties;
            parameters[ParameterCode.Broadcast] = true;
            return this.loadBalancingPeer.OpCustom(OperationCode.SetProperties, parameters, true);
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
            if (level <= DebugLevel.WARNING)
            {
                Console.Error.WriteLine("Photon {0}: {1}", level, message);
            }
        }

        public virtual void OnMessage(object message)
        {
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.Connect:
                    if (this.Server != ServerConnection.NameServer || this.authenticateOnConnect)
                    {
                        this.authenticateOnConnect = false;
                        this.OpAuthenticate();
                    }
                    else
                    {
                        this.State = ClientState.ConnectedToNameServer;
                    }
                    break;
                case StatusCode.Disconnect:
                    switch (this.State)
                    {
                        case ClientState.DisconnectingFromNameServer:
                        case ClientState.DisconnectingFromGameServer:
                            this.ConnectTo(ServerConnection.MasterServer, ClientState.ConnectingToMasterServer);
                            break;
                        case ClientState.DisconnectingFromMasterServer:
                            this.ConnectTo(ServerConnection.GameServer, ClientState.ConnectingToGameServer);
                            break;
                        default:
                            this.LeftRoom();
                            this.State = ClientState.Disconnected;
                            break;
                    }
                    break;
                case StatusCode.ExceptionOnConnect:
                case StatusCode.SecurityExceptionOnConnect:
                    this.DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                    break;
                case StatusCode.Exception:
                    this.DisconnectedCause = DisconnectCause.Exception;
                    break;
                case StatusCode.DisconnectByServer:
                    this.DisconnectedCause = DisconnectCause.DisconnectByServer;
                    break;
                case StatusCode.TimeoutDisconnect:
                    this.DisconnectedCause = DisconnectCause.TimeoutDisconnect;
                    break;
            }
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            bool ok = operationResponse.ReturnCode == ErrorCode.Ok;
            switch (operationResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    this.Authenticated(operationResponse);
                    break;
                case OperationCode.JoinLobby:
                    if (ok)
                    {
                        this.State = ClientState.JoinedLobby;
                    }
                    break;
                case OperationCode.LeaveLobby:
                    if (ok)
                    {
                        this.RoomInfoList.Clear();
                        this.State = ClientState.ConnectedToMasterServer;
                    }
                    break;
                case OperationCode.CreateGame:
                case OperationCode.JoinGame:
                case OperationCode.JoinRandomGame:
                    this.EnteredRoom(operationResponse);
                    break;
                case OperationCode.Leave:
                    this.LeftRoom();
                    this.State = ClientState.DisconnectingFromGameServer;
                    this.loadBalancingPeer.Disconnect();
                    break;
                case OperationCode.FindFriends:
                    if (ok)
                    {
                        bool[] online = operationResponse[ParameterCode.FindFriendsResponseOnlineList] as bool[];
                        string[] rooms = operationResponse[ParameterCode.FindFriendsResponseRoomIdList] as string[];
                        this.FriendList = new List<FriendInfo>(this.friendsToFind.Length);
                        for (int i = 0; i < this.friendsToFind.Length; i++)
                        {
                            FriendInfo friend = new FriendInfo();
                            friend.Name = this.friendsToFind[i];
                            friend.IsOnline = online[i];
                            friend.Room = rooms[i];
                            this.FriendList.Add(friend);
                        }
                    }
                    break;
                case OperationCode.GetLobbyStats:
                    if (ok)
                    {
                        this.ReadLobbyStatistics(operationResponse.Parameters);
                    }
                    break;
            }
        }

        public virtual void OnEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                case EventCode.GameList:
                case EventCode.GameListUpdate:
                    if (photonEvent.Code == EventCode.GameList)
                    {
                        this.RoomInfoList.Clear();
                    }
                    Hashtable games = photonEvent[ParameterCode.GameList] as Hashtable;
                    if (games != null)
                    {
                        foreach (KeyValuePair<object, object> pair in games)
                        {
                            string name = (string)pair.Key;
                            RoomInfo room = new RoomInfo(name, (Hashtable)pair.Value);
                            if (room.RemovedFromList)
                            {
                                this.RoomInfoList.Remove(name);
                            }
                            else
                            {
                                this.RoomInfoList[name] = room;
                            }
                        }
                    }
                    break;
                case EventCode.AppStats:
                    this.RoomsCount = (int)photonEvent[ParameterCode.RoomCount];
                    this.PlayersInRoomsCount = (int)photonEvent[ParameterCode.PeerCount];
                    this.PlayersOnMasterCount = (int)photonEvent[ParameterCode.MasterPeerCount];
                    break;
                case EventCode.LobbyStats:
                    this.ReadLobbyStatistics(photonEvent.Parameters);
                    break;
                case EventCode.Join:
                    if (this.CurrentRoom != null)
                    {
                        int actorNr = (int)photonEvent[ParameterCode.ActorNr];
                        Player player = this.CurrentRoom.GetPlayer(actorNr) ?? new Player(actorNr, false, null);
                        player.IsInactive = false;
                        player.InternalCacheProperties(photonEvent[ParameterCode.PlayerProperties] as Hashtable);
                        this.CurrentRoom.StorePlayer(player);
                    }
                    break;
                case EventCode.Leave:
                    if (this.CurrentRoom != null)
                    {
                        int actorNr = (int)photonEvent[ParameterCode.ActorNr];
                        Player player = this.CurrentRoom.GetPlayer(actorNr);
                        if (true.Equals(photonEvent[ParameterCode.IsInactive]))
                        {
                            if (player != null)
                            {
                                player.IsInactive = true;
                            }
                        }
                        else
                        {
                            this.CurrentRoom.RemovePlayer(actorNr);
                        }
                    }
                    break;
                case EventCode.PropertiesChanged:
                    if (this.CurrentRoom != null)
                    {
                        Hashtable properties = photonEvent[ParameterCode.Properties] as Hashtable;
                        object target = photonEvent[ParameterCode.TargetActorNr];
                        if (target == null || (int)target == 0)
                        {
                            this.CurrentRoom.InternalCacheProperties(properties);
                        }
                        else if (this.CurrentRoom.GetPlayer((int)target) != null)
                        {
                            this.CurrentRoom.GetPlayer((int)target).InternalCacheProperties(properties);
                        }
                    }
                    break;
            }
        }

        private static string AddressOf(ServerConnection server)
        {
            string url = StandInSettings.ServerUrl.TrimEnd('/');
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "wss://" + url.Substring(8);
            }
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                url = "ws://" + url.Substring(7);
            }
            string phase = server == ServerConnection.NameServer ? "name" : server == ServerConnection.MasterServer ? "master" : "game";
            return url + "/photon?server=" + phase;
        }

        private static void AddLobby(Dictionary<byte, object> parameters, TypedLobby lobby)
        {
            if (lobby != null && !lobby.IsDefault)
            {
                parameters[ParameterCode.LobbyName] = lobby.Name;
                parameters[ParameterCode.LobbyType] = (byte)lobby.Type;
            }
        }

        private bool ConnectTo(ServerConnection server, ClientState connecting)
        {
            if (!this.loadBalancingPeer.Connect(AddressOf(server), this.AppId))
            {
                return false;
            }
            this.DisconnectedCause = DisconnectCause.None;
            this.Server = server;
            this.State = connecting;
            return true;
        }

        private bool OnMaster(string operation)
        {
            if (this.Server == ServerConnection.MasterServer && (this.State == ClientState.ConnectedToMasterServer || this.State == ClientState.JoinedLobby || this.State == ClientState.Authenticated))
            {
                return true;
            }
            this.DebugReturn(DebugLevel.ERROR, string.Format("{0} needs the master server; State: {1} Server: {2}", operation, this.State, this.Server));
            return false;
        }

        private bool InRoom(string operation)
        {
            if (this.Server == ServerConnection.GameServer && this.State == ClientState.Joined)
            {
                return true;
            }
            this.DebugReturn(DebugLevel.ERROR, string.Format("{0} needs a joined room; State: {1} Server: {2}", operation, this.State, this.Server));
            return false;
        }

        private bool OpAuthenticate()
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.ApplicationId] = this.AppId;
            parameters[ParameterCode.AppVersion] = this.AppVersion;
            if (this.Server == ServerConnection.NameServer && this.CloudRegion != null)
            {
                parameters[ParameterCode.Region] = this.CloudRegion;
            }
            if (this.AuthValues != null)
            {
                if (this.AuthValues.UserId != null)
                {
                    parameters[ParameterCode.UserId] = this.AuthValues.UserId;
                }
                if (this.AuthValues.Token != null && this.Server != ServerConnection.NameServer)
                {
                    parameters[ParameterCode.Secret] = this.AuthValues.Token;
                }
                else if (this.AuthValues.AuthType != CustomAuthenticationType.None)
                {
                    parameters[ParameterCode.ClientAuthenticationType] = (byte)this.AuthValues.AuthType;
                    parameters[ParameterCode.ClientAuthenticationParams] = this.AuthValues.AuthGetParameters;
                }
            }
            if (this.Server == ServerConnection.MasterServer && this.EnableLobbyStatistics)
            {
                parameters[ParameterCode.LobbyStats] = true;
            }
            if (!this.loadBalancingPeer.OpCustom(OperationCode.Authenticate, parameters, true))
            {
                return false;
            }
            this.State = ClientState.Authenticating;
            return true;
        }

        private void Authenticated(OperationResponse response)
        {
            if (response.ReturnCode != ErrorCode.Ok)
            {
                this.DebugReturn(DebugLevel.ERROR, string.Format("Authentication failed: {0} {1}", response.ReturnCode, response.DebugMessage));
                switch (response.ReturnCode)
                {
                    case ErrorCode.CustomAuthenticationFailed:
                        this.DisconnectedCause = DisconnectCause.CustomAuthenticationFailed;
                        break;
                    case ErrorCode.InvalidRegion:
                        this.DisconnectedCause = DisconnectCause.InvalidRegion;
                        break;
                    case ErrorCode.MaxCcuReached:
                        this.DisconnectedCause = DisconnectCause.MaxCcuReached;
                        break;
                    case ErrorCode.OperationNotAllowedInCurrentState:
                        this.DisconnectedCause = DisconnectCause.OperationNotAllowedInCurrentState;
                        break;
                    default:
                        this.DisconnectedCause = DisconnectCause.InvalidAuthentication;
                        break;
                }
                this.State = ClientState.Disconnecting;
                this.loadBalancingPeer.Disconnect();
                return;
            }
            switch (this.Server)
            {
                case ServerConnection.NameServer:
                    this.StoreSecret(response);
                    this.MasterServerAddress = response[ParameterCode.Address] as string;
                    this.State = ClientState.DisconnectingFromNameServer;
                    this.loadBalancingPeer.Disconnect();
                    break;
                case ServerConnection.MasterServer:
                    this.StoreSecret(response);
                    if (this.AutoJoinLobby)
                    {
                        this.State = ClientState.Authenticated;
                        this.OpJoinLobby(this.CurrentLobby);
                    }
                    else
                    {
                        this.State = ClientState.ConnectedToMasterServer;
                    }
                    break;
                case ServerConnection.GameServer:
                    this.State = ClientState.Joining;
                    this.loadBalancingPeer.OpCustom(this.enterRoomOperation, this.enterRoomParameters, true);
                    break;
            }
        }

        /// <summary>Keeps the secret (and user id) a server answered, for authenticating on the next server.</summary>
        private void StoreSecret(OperationResponse response)
        {
            if (this.AuthValues == null)
            {
                this.AuthValues = new AuthenticationValues();
            }
            if (response[ParameterCode.Secret] is string)
            {
                this.AuthValues.Token = (string)response[ParameterCode.Secret];
            }
            if (response[ParameterCode.UserId] is string)
            {
                this.AuthValues.UserId = (string)response[ParameterCode.UserId];
            }
        }

        private Dictionary<byte, object> EnterRoomParameters(string roomName, TypedLobby lobby, string[] expectedUsers)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            if (roomName != null)
            {
                parameters[ParameterCode.RoomName] = roomName;
            }
            AddLobby(parameters, lobby);
            if (expectedUsers != null)
            {
                parameters[ParameterCode.Add] = expectedUsers;
            }
            if (!string.IsNullOrEmpty(this.NickName))
            {
                Hashtable playerProperties = new Hashtable();
                playerProperties[ActorProperties.PlayerName] = this.NickName;
                parameters[ParameterCode.PlayerProperties] = playerProperties;
            }
            return parameters;
        }

        private bool EnterRoom(byte operationCode, Dictionary<byte, object> parameters)
        {
            if (!this.OnMaster("Entering a room"))
            {
                return false;
            }
            this.enterRoomOperation = operationCode;
            this.enterRoomParameters = parameters;
            return this.loadBalancingPeer.OpCustom(operationCode, parameters, true);
        }

        private void EnteredRoom(OperationResponse response)
        {
            if (this.Server == ServerConnection.MasterServer)
            {
                if (response.ReturnCode != ErrorCode.Ok)
                {
                    return;
                }
                // The game server gets the same request; a random join becomes a join of the room found.
                if (response[ParameterCode.RoomName] is string)
                {
                    this.enterRoomParameters[ParameterCode.RoomName] = response[ParameterCode.RoomName];
                }
                if (this.enterRoomOperation == OperationCode.JoinRandomGame)
                {
                    this.enterRoomOperation = OperationCode.JoinGame;
                    this.enterRoomParameters.Remove(ParameterCode.GameProperties);
                }
                this.StoreSecret(response);
                this.GameServerAddress = response[ParameterCode.Address] as string;
                this.State = ClientState.DisconnectingFromMasterServer;
                this.loadBalancingPeer.Disconnect();
                return;
            }
            if (response.ReturnCode != ErrorCode.Ok)
            {
                this.State = ClientState.DisconnectingFromGameServer;
                this.loadBalancingPeer.Disconnect();
                return;
            }
            Room room = new Room((string)this.enterRoomParameters[ParameterCode.RoomName], response[ParameterCode.GameProperties] as Hashtable, this);
            this.LocalPlayer.ID = (int)response[ParameterCode.ActorNr];
            this.LocalPlayer.IsInactive = false;
            Hashtable players = response[ParameterCode.PlayerProperties] as Hashtable ?? new Hashtable();
            int[] actors = response[ParameterCode.ActorList] as int[] ?? new int[0];
            foreach (int actorNr in actors)
            {
                Player player = actorNr == this.LocalPlayer.ID ? this.LocalPlayer : new Player(actorNr, false, null);
                player.InternalCacheProperties(players[actorNr] as Hashtable);
                room.StorePlayer(player);
            }
            this.CurrentRoom = room;
            this.State = ClientState.Joined;
        }

        private void LeftRoom()
        {
            this.CurrentRoom = null;
            this.LocalPlayer.ID = -1;
        }

        private void ReadLobbyStatistics(Dictionary<byte, object> parameters)
        {
            object names, types, players, rooms;
            parameters.TryGetValue(ParameterCode.LobbyName, out names);
            parameters.TryGetValue(ParameterCode.LobbyType, out types);
            parameters.TryGetValue(ParameterCode.PeerCount, out players);
            parameters.TryGetValue(ParameterCode.RoomCount, out rooms);
            if (!(names is string[]) || !(types is byte[]) || !(players is int[]) || !(rooms is int[]))
            {
                return;
            }
            this.LobbyStatistics = new List<TypedLobbyInfo>();
            for (int i = 0; i < ((string[])names).Length; i++)
            {
                TypedLobbyInfo info = new TypedLobbyInfo();
                info.Name = ((string[])names)[i];
                info.Type = (LobbyType)((byte[])types)[i];
                info.PlayerCount = ((int[])players)[i];
                info.RoomCount = ((int[])rooms)[i];
                this.LobbyStatistics.Add(info);
            }
        }
    }
}
