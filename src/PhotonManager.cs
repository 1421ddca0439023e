/*
 * Connects the game to a Photon LoadBalancing client for two-player asynchronous word games. It
 * builds the client and services it every frame, and routes its state changes, operation responses
 * and room events to the UI, game and data managers. It also raises the game's own events into the
 * joined room. The receiver of an opponent event hands it to the GameManager and then asks the
 * room to drop it from its event cache, while the sender's echoed copy is reported to the
 * GameManager as an acknowledgement. Events that a GameInfo still lists as pending are raised
 * again after joining a room for a game already in the games list. All room operations share one
 * TypedLobby and one RoomOptions, so each join or create method sets the lobby fields right before
 * its call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Unity component singleton: it uses Update, OnEnable, OnDisable and StartCoroutine, so the client
/// is only serviced while its object is active.
/// </summary>
public class PhotonManager : Singleton<PhotonManager>
{
    /// <summary>
    /// Loaded from Resources in AwakeSingleton; the CurrentSettings property falls back to a fresh
    /// default instance whenever this is still null.
    /// </summary>
    private PhotonSettings        currentSettings;
    /// <summary>
    /// Created in AwakeSingleton from the loaded settings; the PhotonClient getter builds a plain
    /// UDP client if it is still null.
    /// </summary>
    private PhotonGameClient      photonClient;    

    private UIManager             uiManager;
    private GameManager           gameManager;
    private WordukensManager      wordukensManager;

    /// <summary>
    /// Shared by every create, join and rejoin method, each of which overwrites Name and Type
    /// before passing it on, so the lobby used is always the one set by the latest call.
    /// </summary>
    private TypedLobby            lobby;
    /// <summary>
    /// Configured once in AwakeSingleton and reused for both random and challenge room creation.
    /// </summary>
    private RoomOptions           roomOptions;

    public PhotonSettings CurrentSettings
    {
        // Lazy fallback, so reads made before or without a loaded asset still get an object
        // instead of null.
        get
        {
            if (currentSettings == null)
            {
                currentSettings = new PhotonSettings();
            }
            return currentSettings;
        }
        protected set { currentSettings = value; }
    }
    public PhotonGameClient PhotonClient
    {
        // Logs an error and creates a UDP client without the project settings, so callers always
        // get a client even if AwakeSingleton has not run.
        get
        {
            if (photonClient == null)
            {
                Debug.LogError("PhotonClient is null!");
                photonClient = new PhotonGameClient(ConnectionProtocol.Udp);
            }
            return photonClient;
        }
        protected set { photonClient = value; }
    }

    /// <summary>
    /// Read from the client on each access; every sender below compares its Name with the game id,
    /// so they are meant to be called while joined to that room.
    /// </summary>
    public Room CurrentlyJoinedRoom { get { return PhotonClient.CurrentRoom; } }
    public string UserId { get { return PhotonClient.UserId; } }

    /// <summary>
    /// True only when the client is at the master server or joining and its peer is still
    /// connected; every other client state counts as not ready.
    /// </summary>
    public bool IsConnectedAndReady
    {
        get
        {
            switch (PhotonClient.State)
            {
                case ClientState.ConnectedToMasterServer:
                case ClientState.Joining:
                    // The client state alone can lag behind the transport, so the peer state is
                    // checked as well.
                    PeerStateValue peerState = PhotonClient.loadBalancingPeer.PeerState;
                    if (peerState != PeerStateValue.Connected)
                    {
                        // sth went wrong with the connection
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// Client states PeerCreated and Disconnected are ruled out first whatever the peer reports;
    /// otherwise the peer's Connected or Connecting state decides.
    /// </summary>
    public bool IsConnectedOrConnecting
    {
        get
        {
            switch (PhotonClient.State)
            {
                case ClientState.PeerCreated:
                case ClientState.Disconnected:
                    return false;
            }
            switch (PhotonClient.loadBalancingPeer.PeerState)
            {
                case PeerStateValue.Connected:
                case PeerStateValue.Connecting:
                    return true;
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// True if the watchdog sees no internet or the client is neither connected nor connecting; for
    /// example, internet up but client Disconnected gives true. CheckAndResendPending stops on
    /// this.
    /// </summary>
    public bool OfflineMode { get { return (!InternetWatchdog.IsConnectedToInternet || !IsConnectedOrConnecting); } }
    
    /// <summary>
    /// Raised by OnWebRpc for each successful WebRpc response; static, so listeners can subscribe
    /// without holding the instance.
    /// </summary>
    public static event EventHandler<WebRpcResponse> OnWebRpcResponse;
    /// <summary>
    /// Wires the manager singletons, loads the settings asset, builds the client from it and
    /// prepares the lobby and room options. The client must exist before OnEnable subscribes to its
    /// events.
    /// </summary>
    protected override void AwakeSingleton()
    {
        uiManager            = Singleton<UIManager>.Instance;
        gameManager          = Singleton<GameManager>.Instance;
        wordukensManager     = Singleton<WordukensManager>.Instance;
        currentSettings      = Resources.Load<PhotonSettings>("PhotonSettings");
        // The implicit bool test on the loaded asset is false when nothing was found; the
        // CurrentSettings read on the next line then yields a default instance.
        if (!currentSettings)
            Debug.LogError("PhotonSettings ScriptableObject not found in Resources folder!");
        // Lets the client keep running while the app is in the background, if the settings ask for
        // it.
        Application.runInBackground = CurrentSettings.RunInBackground;
        PhotonClient         = new PhotonGameClient(CurrentSettings);
        lobby                = new TypedLobby();
        roomOptions          = new RoomOptions();
        // Rooms hold exactly two players: the creator and one opponent.
        roomOptions.MaxPlayers = 2;
        roomOptions.CheckUserOnJoin = true;
        roomOptions.CleanupCacheOnLeave = false;
        // Publishing user ids lets each side read the other's id, and CheckUserOnJoin keeps the
        // same user from taking two slots.
        roomOptions.PublishUserId = true;
        roomOptions.SuppressRoomEvents = true;
        // A PlayerTtl of -1 keeps a player who leaves inactive without a time limit, so ReJoinGame
        // can return to an unfinished game at any later time; empty rooms last 300000 ms, or five
        // minutes.
        roomOptions.PlayerTtl = -1;
        roomOptions.EmptyRoomTtl = 300000;
        // New rooms start hidden and closed; the creator opens them once its own InitGame event
        // comes back, and closes them again when its JoinGame echo arrives.
        roomOptions.IsVisible = false;
        roomOptions.IsOpen = false;
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable so that re-enabling never attaches a handler twice.
    /// </summary>
    void OnEnable()
    {
        PhotonClient.PhotonEvent += PhotonClient_PhotonEvent;
        PhotonClient.PhotonOperationResponse += PhotonClient_PhotonOperationResponse;
        PhotonClient.OnStateChangeAction += PhotonClient_StateChanged;
    }
    void OnDisable()
    {
        PhotonClient.PhotonEvent -= PhotonClient_PhotonEvent;
        PhotonClient.PhotonOperationResponse -= PhotonClient_PhotonOperationResponse;
        PhotonClient.OnStateChangeAction -= PhotonClient_StateChanged;
    }
    /// <summary>
    /// Called every frame so the client can process its traffic; the settings flag is passed
    /// through unchanged.
    /// </summary>
    void Update()
    {
        PhotonClient.UpdateLoop(CurrentSettings.DispatchAndSendAllInOneFrame);
    }
    /// <summary>
    /// Any non-zero return code goes only to PhotonOperationFailure and returns. Successful
    /// responses are downcast by op code and handed to the matching virtual hook.
    /// </summary>
    protected virtual void PhotonClient_PhotonOperationResponse(object sender, PhotonOperationResponseArgs args)
    {
        if (args.ReturnCode != 0)
        {
            PhotonOperationFailure(args);
            return;
        }
        switch (args.OpCode)
        {
            case OperationCode.Authenticate:
                OnClientAuthenticated(args as AuthenticationResponse);
                return;
            case OperationCode.GetRegions:
                OnRegionsLoaded(args as GetRegionsResponse);
                break;
            case OperationCode.JoinLobby:
                OnLobbyJoined(args as JoinLobbyResponse);
                break;
            case OperationCode.JoinRandomGame:
            case OperationCode.JoinGame:
                OnRoomJoined(args as JoinRoomResponse);
                break;
            case OperationCode.CreateGame:
                OnRoomCreated(args as CreateRoomResponse);
                break;
            case OperationCode.Leave:
                OnRoomLeft(args as LeaveRoomResponse);
                break;
            case OperationCode.LeaveLobby:
                OnLobbyLeft(args as LeaveLobbyResponse);
                break;
            case OperationCode.RaiseEvent:
                OnEventRaised(args as RaiseEventResponse);
                break;
            case OperationCode.SetProperties:
                OnPropertiesSet(args as SetPropertiesResponse);
                break;
            case OperationCode.FindFriends:
                OnFriendsFound(args as FindFriendsResponse);
                break;
            case OperationCode.WebRpc:
                OnWebRpc(args as WebRpcResponse);
                break;
        }
    }

    protected virtual void PhotonClient_StateChanged(ClientState clientState)
    {
        // The log shows the new state, the server type and the address the client is connected to.
        if (CurrentSettings.LogClientState)
            Debug.LogFormat("<color=orange>{0} @{1} address={2}</color>", clientState.Stringify(), PhotonClient.Server.Stringify(), PhotonClient.CurrentServerAddress);
        switch (clientState)
        {
            // Reaching the master server is where the app decides what to do next, based on which
            // screen the GameManager is on.
            case ClientState.ConnectedToMasterServer:
                uiManager.DismissOverlayLoader();
                switch (gameManager.CurrentScreenState)
                {
                    // After quitting a game the worduken rack is cleared, data emission is
                    // requested and the main menu is shown.
                    case GameScreenStates.Quitting:
                        Singleton<DataManager>.Instance.RequestDataEmission();
                        wordukensManager.emptyWordukenRack();
                        uiManager.OpenMainMenuPanel();
                        break;
                    case GameScreenStates.Undefined:
                    case GameScreenStates.MainMenu:
                        // The main menu is reopened and polling started only when the top UI panel
                        // sits at level 2, 3 or 4; any other level is left as it is.
                        switch (UIManager.topPanel.Level)
                        {
                            case 2:
                            case 3:
                            case 4:
                                uiManager.OpenMainMenuPanel();
                                Singleton<DataManager>.Instance.StartPolling();
                                break;
                            default:
                                break;
                        }
                        break;
                    // A paused multiplayer game that is not over is rejoined, and the loader stays
                    // until OnRoomJoined dismisses it. A paused single-player game resumes
                    // locally. An over multiplayer game returns without doing either.
                    case GameScreenStates.Paused:
                        if (GamesListManager.CurrentGameId.IsNull())
                        {
                            Debug.LogError("Error while resuming paused game: CurrentGameId is null!");
                            break;
                        }
                        if (gameManager.CurrentGame.IsMultiPlayerGame)
                        {
                            if(gameManager.CurrentGame.IsOver)
                            {
                                return;
                            }
                            if (!ReJoinGame(gameManager.CurrentGame))
                            {
                                Debug.LogErrorFormat("Error while rejoining room {0}", gameManager.CurrentGame.Id);
                                break;
                            }
                            uiManager.DisplayOverlayLoader("REJOINING...");
                        }
                        else
                        {
                            gameManager.ResumePausedGame(gameManager.CurrentGame.Id);
                        }
                        break;
                    // Screens that are in a game rejoin its room only when a current game id is
                    // set and the game is multiplayer and ongoing.
                    case GameScreenStates.Generating:
                    case GameScreenStates.Playing:
                    case GameScreenStates.WaitingForOpponent:
                    case GameScreenStates.Clearing:
                    case GameScreenStates.Replay:
                        if (!GamesListManager.CurrentGameId.IsNullOrEmpty() && gameManager.CurrentGame.IsMultiPlayerGame && gameManager.CurrentGame.IsOngoing)
                        {
                            if (!ReJoinGame(gameManager.CurrentGame))
                            {
                                Debug.LogErrorFormat("Error while rejoining room {0}", gameManager.CurrentGame.Id);
                                break;
                            }
                            uiManager.DisplayOverlayLoader("REJOINING...");
                        }
                        break;
                    // A challenge with a chosen opponent reopens the worduken selector, passing
                    // true.
                    case GameScreenStates.SelectingWorduken:
                        if(gameManager.CurrentGameType == GameTypes.Challenge && !gameManager.CurrentGameOpponent.IsNullOrEmpty())
                        {
                            uiManager.OpenWordukensSelectorPanel(true);
                        }
                        break;
                }
                break;
            // With best-server mode on, a region saved in SettingsManager is used at once. With no
            // saved region the client asks for the region list, and OnRegionsLoaded picks one.
            // Without best-server mode the preferred region from the settings is used.
            case ClientState.ConnectedToNameServer:
                if (CurrentSettings.ConnectToBestServer)
                {
                    string region = Singleton<SettingsManager>.Instance.DefaultPhotonRegion;
                    if (!region.IsNullOrEmpty())
                    {
                        if(!PhotonClient.ConnectToRegionMaster(region))
                            PhotonClient.DebugReturn(DebugLevel.ERROR, String.Format("Connect to master {0} failed", region));
                    }
                    else
                    {
                        if(!PhotonClient.OpGetRegions())
                            PhotonClient.DebugReturn(DebugLevel.ERROR, "OpGetRegions could not be sent!");
                    }
                }
                else
                {
                    string region = CurrentSettings.DefaultPreferredRegion;
                    if (!PhotonClient.ConnectToRegionMaster(region))
                        PhotonClient.DebugReturn(DebugLevel.ERROR, String.Format("Connect to master {0} failed", region));
                }
                break;
            // A reconnect is attempted only for a disconnect with a cause, while logged in and
            // with internet; the watchdog check and loader are shown before the new PlayFab
            // connection starts.
            case ClientState.Disconnected:
                if(PhotonClient.DisconnectedCause != DisconnectCause.None && PlayFabLogic.IsLoggedIn && InternetWatchdog.IsConnectedToInternet)
                {
                    // Skips the reconnect if the peer is already connecting again.
                    if (!IsConnectedOrConnecting)
                    {
                        PhotonClient.LogUnexpectedDisconnect();
                        InternetWatchdog.CheckNow();
                        uiManager.DisplayOverlayLoader("RECONNECTING...");
                        Singleton<PlayFabLogic>.Instance.PhotonConnect();
                    }
                }
                break;
        }

    }

    /// <summary>
    /// Splits events into the game's custom codes and Photon's own event codes.
    /// </summary>
    protected virtual void PhotonClient_PhotonEvent(object sender, PhotonEventArgs eventArgs)
    {
        if (eventArgs.IsCustomEvent)
        {
            PhotonCustomEventReceived(eventArgs as PhotonCustomEventArgs);
        }
        else
        {
            PhotonNativeEventReceived(eventArgs);
        }
    }

    /// <summary>
    /// Only ErrorInfo and Leave have handlers; Join, PropertiesChanged and AppStats are received
    /// and ignored.
    /// </summary>
    public virtual void PhotonNativeEventReceived(PhotonEventArgs eventArgs)
    {
        switch (eventArgs.EventCode)
        {
            case EventCode.ErrorInfo:
                // ErrorInfo carries the web service's error text, which OnWebError parses.
                OnWebError((eventArgs as PhotonErrorInfoEventArgs).DebugMessage);
                break;
            case EventCode.Join:
                break;
            case EventCode.Leave:
                OnOpponentLeft(eventArgs as PhotonLeaveEventArgs);
                break;
            case EventCode.PropertiesChanged:
                break;
            case EventCode.AppStats:
                break;
        }
    }
    /// <summary>
    /// A leave that is not flagged as coming back counts as the opponent resigning the game in the
    /// current room.
    /// </summary>
    private void OnOpponentLeft(PhotonLeaveEventArgs eventArgs)
    {
        if (!eventArgs.IsComingBack)
        {
            string roomId = CurrentlyJoinedRoom.Name;
            gameManager.OnOpponentResigned(roomId);
        }
    }

    /// <summary>
    /// Each custom code has two paths: the sender's own echo acknowledges the event to the
    /// GameManager with a filter value taken from the payload, while an event from the opponent is
    /// handed to its handler.
    /// </summary>
    public virtual void PhotonCustomEventReceived(PhotonCustomEventArgs eventArgs)
    {
        CustomEventCodes eventCode = (CustomEventCodes)eventArgs.EventCode;
        if (CurrentSettings.LogEvents)
        {
            // Own events and events with actor 0, which the note below calls room-global cache
            // events, are logged at different levels.
            if (eventArgs.IsOwnEvent)
                Debug.LogFormat("Receiving own event: {0} actor: {1} data: {2}", eventCode.Stringify(), eventArgs.ActorNr, eventArgs.CustomEventData.Stringify());
            else if (eventArgs.ActorNr == 0)
                Debug.LogWarningFormat("Receiving room global cache event: {0} actor: {1} data: {2}", eventCode.Stringify(), eventArgs.ActorNr, eventArgs.CustomEventData.Stringify());
        }

        // The payload is a Hashtable for every code except Resign, whose payload is null and is
        // never read.
        Hashtable parameters = eventArgs.CustomEventData as Hashtable;
        string roomId = CurrentlyJoinedRoom.Name;
        switch (eventCode)
        {
            case CustomEventCodes.InitGame:
                if (eventArgs.IsOwnEvent)
                {
                    // On the creator's own InitGame echo the room is opened and made visible so an
                    // opponent can find and join it.
                    CurrentlyJoinedRoom.IsOpen = true;
                    CurrentlyJoinedRoom.IsVisible = true;
                    gameManager.OnEventAck(roomId, eventCode, 0);
                }
                else
                {
                    // Only actor 1, the room's creator, may send InitGame; copies with any other
                    // actor number are dropped.
                    if (eventArgs.ActorNr != 1)
                        return; // eventArgs are from RoomCache which is wrong for this event code
                    OnGameInitialized(parameters);
                }
                break;
            case CustomEventCodes.JoinGame:
                if (eventArgs.IsOwnEvent)
                {
                    // Once the joiner's own JoinGame echo arrives the room holds both players and
                    // is closed to others.
                    CurrentlyJoinedRoom.IsOpen = false;
                    gameManager.OnEventAck(roomId, eventCode, 0);
                }
                else
                {
                    // Only actor 2, the joiner, may send JoinGame; other actor numbers are
                    // dropped.
                    if (eventArgs.ActorNr != 2)
                        return; // eventArgs are from RoomCache which is wrong for this event code
                    OnOpponentJoined(parameters);
                }
                break;
            case CustomEventCodes.WordukenUsed:
                if (eventArgs.IsOwnEvent)
                {
                    // The acknowledgement filter is the byte under "wi", widened to int.
                    gameManager.OnEventAck(roomId, eventCode, (int)(byte)parameters["wi"]);
                }
                else
                {
                    OnOpponentWordukenUsed(eventArgs.ActorNr, parameters);
                }
                break;
            case CustomEventCodes.EndOfTurn:
                if (eventArgs.IsOwnEvent)
                {
                    gameManager.OnEventAck(roomId, eventCode, (int)(byte)parameters["t"]);
                }
                else
                {
                    OnMoveReceived(eventArgs.ActorNr, parameters);
                }
                break;
            case CustomEventCodes.EndOfRound:
                if (eventArgs.IsOwnEvent)
                {
                    // For EndOfRound the filter is the "r" byte nested inside the "r" round table.
                    gameManager.OnEventAck(roomId, eventCode, (int)(byte)((Hashtable)parameters["r"])["r"]);
                }
                else
                {
                    OnLastMoveInRoundReceived(eventArgs.ActorNr, parameters);
                }
                break;
            case CustomEventCodes.EndOfGame:
                if (eventArgs.IsOwnEvent)
                {
                    gameManager.OnEventAck(roomId, eventCode, (int)(byte)parameters["t"]);
                }
                else
                {
                    OnLastMoveInGameReceived(eventArgs.ActorNr, parameters);
                }
                // After EndOfGame either side leaves with false, giving up its slot instead of
                // staying inactive.
                LeaveGame(false);
                break;
            // NewRound is targeted at one actor by SendRound; only the sender's own echo is acted
            // on here.
            case CustomEventCodes.NewRound:
                if (eventArgs.IsOwnEvent)
                {
                    gameManager.OnEventAck(roomId, eventCode, (int)(byte)parameters["r"]);
                }
                break;
            case CustomEventCodes.Resign:
                if (eventArgs.IsOwnEvent)
                {
                    gameManager.OnLocalPlayerResigned(roomId);
                }
                else
                {
                    gameManager.OnOpponentResigned(roomId);
                }
                // A resignation, local or remote, also ends this client's room membership for
                // good.
                LeaveGame(false);
                break;
        }
    }
    /// <summary>
    /// Hands room creation to DataManager, which looks for an unmatched game in the current
    /// language; used when random matchmaking finds no room.
    /// </summary>
    public virtual void RequestRoomCreation()
    {
        Singleton<DataManager>.Instance.FindUnmatchedGame(Singleton<GameManager>.Instance.CurrentGameLanguage);
    }
    /// <summary>
    /// Shows a message for each known error code. NoRandomMatchFound instead starts room creation,
    /// PluginReportedError goes through the web error parser, and other codes are ignored.
    /// </summary>
    public virtual void PhotonOperationFailure(PhotonOperationResponseArgs args)
    {
        switch (args.ReturnCode)
        {
            case ErrorCode.CustomAuthenticationFailed:
                uiManager.DisplayErrorMessage("Authentication Failed!");
                break;
            case ErrorCode.GameClosed:
                uiManager.DisplayErrorMessage("Game is closed!");
                break;
            case ErrorCode.GameFull:
                uiManager.DisplayErrorMessage("Game is full!");
                break;
            case ErrorCode.GameIdAlreadyExists:
                uiManager.DisplayErrorMessage("A game with same ID already exists!");
                break;
            case ErrorCode.InternalServerError:
                uiManager.DisplayErrorMessage("Jackpot Contact ExitGames!");
                break;
            case ErrorCode.InvalidAuthentication:
                uiManager.DisplayErrorMessage("Invalid Authentication!");
                break;
            case ErrorCode.InvalidRegion:
                uiManager.DisplayErrorMessage("Racist error!");
                break;
            case ErrorCode.MaxCcuReached:
                uiManager.DisplayErrorMessage("Players Overflow!");
                break;
            case ErrorCode.OperationNotAllowedInCurrentState:
            case ErrorCode.InvalidOperationCode:
                uiManager.DisplayErrorMessage("Too Soon To Execute Operation!");
                break;
            case ErrorCode.UserBlocked:
            case ErrorCode.ServerFull:
                uiManager.DisplayErrorMessage("Should Not Happen!");
                break;
            case ErrorCode.GameDoesNotExist:
                uiManager.DisplayErrorMessage("Game does not exist!");
                break;
            // No open random room was found, so this client goes on to create or find one itself.
            case ErrorCode.NoRandomMatchFound:
                RequestRoomCreation();
                break;
            case ErrorCode.PluginReportedError:
                OnWebError(args.DebugMessage);
                break;
            case ErrorCode.PluginMismatch:
                uiManager.DisplayErrorMessage("Internal Error!");
                break;
            case ErrorCode.JoinFailedFoundActiveJoiner:
            case ErrorCode.JoinFailedFoundExcludedUserId:
            case ErrorCode.JoinFailedWithRejoinerNotFound:
            case ErrorCode.JoinFailedFoundInactiveJoiner:
                uiManager.DisplayErrorMessage("Cannot join this game!");
                break;
            case ErrorCode.JoinFailedPeerAlreadyJoined:
                uiManager.DisplayErrorMessage("Already playing on another device!");
                break;
        }
    }
    /// <summary>
    /// Only the game server's response is acted on, since by then the room exists and
    /// CurrentlyJoinedRoom holds its name.
    /// </summary>
    public virtual void OnRoomCreated(CreateRoomResponse args)
    {
        if (args.OriginServer == ServerConnection.GameServer)
        {
            string roomId = CurrentlyJoinedRoom.Name;
            InitGame(roomId);
            uiManager.DismissOverlayLoader();
        }
    }
    /// <summary>
    /// Pending events are flushed before anything else so the opponent receives earlier moves
    /// first. The screen state then decides whether the game starts, resumes or is only logged.
    /// </summary>
    public virtual void OnRoomJoined(JoinRoomResponse args)
    {
        if (args.OriginServer == ServerConnection.GameServer)
        {
            uiManager.DismissOverlayLoader();
            string roomId = CurrentlyJoinedRoom.Name;
            // Rooms for games missing from the games list are left to the room's cached InitGame
            // event.
            if (GamesListManager.Contains(roomId))
            {
                GameInfo gameInfo = GamesListManager.GetGame(roomId);

                // make sure before anything that there are no pending events
                CheckAndResendPending(gameInfo);


                // For a challenge still waiting for both players the game is made current. Player
                // 2 stops here, so only player 1 goes on to the screen-state switch.
                if (gameInfo.GameType == GameTypes.Challenge && !gameInfo.BothPlayersJoined)
                {
                    GamesListManager.CurrentGameId = roomId;
                    if (gameInfo.LocalPlayerNumber == 2)
                    {
                        // MainMenu, challenge issued, waiting for opponent
                        return;
                    }
                }

                // Screen states not listed, such as Playing, need no action on join.
                switch (gameManager.CurrentScreenState)
                {

                    case GameScreenStates.MainMenu:
                        gameManager.StartGame(gameInfo);
                        break;
                    case GameScreenStates.Paused:
                        gameManager.ResumePausedGame(roomId);
                        break;
                    case GameScreenStates.Undefined:
                    case GameScreenStates.SelectingWorduken:
                    case GameScreenStates.GameOver:
                    case GameScreenStates.Quitting:
                        Debug.LogWarningFormat("OnRoomJoined:GameManager.CurrentScreenState={0} game={1}", gameManager.CurrentScreenState.Stringify(), gameInfo);
                        break;
                }

            }
        }
    }
    public virtual void OnRoomLeft(LeaveRoomResponse args)
    {
    }
    public virtual void OnFriendsFound(FindFriendsResponse args)
    {
    }

    public virtual void OnEventRaised(RaiseEventResponse args)
    {
    }

    public virtual void OnClientAuthenticated(AuthenticationResponse args)
    {
    }

    /// <summary>
    /// Forwards the response to the static event, if anyone has subscribed.
    /// </summary>
    public virtual void OnWebRpc(WebRpcResponse args)
    {
        if (OnWebRpcResponse != null)
            OnWebRpcResponse(this, args);
    }

    public virtual void OnLobbyJoined(JoinLobbyResponse args)
    {
    }

    public virtual void OnLobbyLeft(LeaveLobbyResponse args)
    {
    }
    /// <summary>
    /// A region saved in SettingsManager always wins. Without one, best-server mode pings the
    /// regions in a coroutine, and otherwise the preferred region from the settings is used.
    /// </summary>
    public virtual void OnRegionsLoaded(GetRegionsResponse args)
    {
        string region = Singleton<SettingsManager>.Instance.DefaultPhotonRegion;
        if (String.IsNullOrEmpty(region))
        {
            if (CurrentSettings.ConnectToBestServer)
            {
                // Returns at once; the coroutine connects when its pings finish.
                StartCoroutine(BestServerCoroutine(args.RegionServers));
                return;
            }
            else
            {
                region = CurrentSettings.DefaultPreferredRegion;
            }
        }
        if (!PhotonClient.ConnectToRegionMaster(region))
            Debug.LogErrorFormat("ConnectToRegion {0} failed", region);
    }
    public virtual void OnPropertiesSet(SetPropertiesResponse args)
    {
    }

    #region Events

    /// <summary>
    /// Builds the creator's GameInfo as player 1, starts it locally and raises InitGame so an
    /// opponent can pick it up from the room.
    /// </summary>
    private void InitGame(string gameId)
    {
        // Practice and Undefined types are only logged here; setup still goes on.
        if (Singleton<GameManager>.Instance.CurrentGameType == GameTypes.Practice || Singleton<GameManager>.Instance.CurrentGameType == GameTypes.Undefined)
        {
            Debug.LogErrorFormat("CurrentGameType={0}, GameId={1}", Singleton<GameManager>.Instance.CurrentGameType.Stringify(), gameId);
        }
        // Player 1 takes wordukens from the manager; the joiner calls the same method with 2.
        WordukenInfo[] wordukens = wordukensManager.GetInGameWordukens(1);
        DateTime timestamp = DateTime.UtcNow;
        GameInfo gameInfo = new GameInfo(1);
        gameInfo.Id = gameId;
        gameInfo.GameType = Singleton<GameManager>.Instance.CurrentGameType;
        gameInfo.Language = gameManager.CurrentGameLanguage;
        gameInfo.CreationTime = timestamp;
        gameInfo.State = GameStates.UnmatchedPlaying;
        gameInfo.LocalPlayerWordukens = wordukens;
        // The first round, number 0, gets the creation timestamp and a fresh grid for the game's
        // language.
        gameInfo.AddNewRound(0, timestamp, Singleton<GridManager>.Instance.InitGridState(gameInfo.Language));
        // InitGame is marked pending before it is sent, so a failed or offline send can be
        // repeated by CheckAndResendPending.
        gameInfo.AddPendingEvent(CustomEventCodes.InitGame, 0);
        if(Singleton<GameManager>.Instance.CurrentGameType == GameTypes.Challenge)
        {
            // A challenge without an opponent id is abandoned before the game starts or anything
            // is sent.
            if (Singleton<GameManager>.Instance.CurrentGameOpponent.IsNullOrEmpty())
            {
                Debug.LogErrorFormat(this, "CurrentGameOpponent is null or empty for game: {0}", gameId);
                return;
            }
            else
            {
                gameInfo.OpponentId = Singleton<GameManager>.Instance.CurrentGameOpponent;
            }
        }

        gameManager.StartGame(gameInfo);


        // A send failure is only logged; the pending entry remains for a later resend.
        if (!InitGameOnServer(gameInfo))
        {
            PhotonClient.DebugReturn(DebugLevel.ERROR, String.Format("Error sending InitGame event for Game {0}!", gameId));
        }
    }

    /// <summary>
    /// Pings each region in turn and keeps the fastest one that answers within the current best
    /// time. That bar starts at MaxAllowedPingPerRegion and drops to each new best, so later
    /// regions must beat it. If none answers in time, DefaultPreferredRegion is used.
    /// </summary>
    private IEnumerator BestServerCoroutine(Dictionary<string, string> regions)
    {
        // Trigger "best region" search
        float minPingTime = CurrentSettings.MaxAllowedPingPerRegion;
        string closestRegion = CurrentSettings.DefaultPreferredRegion;
        foreach (KeyValuePair<string, string> region in regions)
        {
            string serverAddress = region.Value;
            float pingTime = 0;
            // The region value is host:port, and only the host part before the colon is pinged.
            Ping ping = new Ping(serverAddress.Split(':')[0]);
            // Time is counted as the sum of frame times while waiting, so the result is accurate
            // only to about one frame. Waiting stops once the current best time is reached.
            while (!ping.isDone && pingTime < minPingTime)
            {
                pingTime += Time.deltaTime;
                yield return null;
            }
            // Example: with a limit of 0.5 s, region A answering after 0.2 s is chosen and the bar
            // becomes 0.2; region B is then abandoned at 0.2 s and A stays chosen.
            if (pingTime < minPingTime)
            {
                minPingTime = pingTime;
                closestRegion = region.Key;
            }
        }
        if (!PhotonClient.ConnectToRegionMaster(closestRegion))
            PhotonClient.DebugReturn(DebugLevel.ERROR, String.Format("Error connecting to region {0}", closestRegion));
        // Saving the choice makes the next name-server connection go straight to this region.
        Singleton<SettingsManager>.Instance.DefaultPhotonRegion = closestRegion;
    }

    /// <summary>
    /// True keeps the player inactive in the room so it can rejoin later, which the unlimited
    /// PlayerTtl allows; false leaves for good.
    /// </summary>
    internal bool LeaveGame(bool willBeBack = true)
    {
        return PhotonClient.OpLeaveRoom(willBeBack);
    }
    private void OnMoveReceived(int actorNr, Hashtable parameters)
    {
        // The move is built from the sender's actor number and the raw event table.
        MoveInfo moveInfo = new MoveInfo(actorNr, parameters);
        string roomId = CurrentlyJoinedRoom.Name;
        gameManager.OnOpponentMove(roomId, moveInfo);

        // remove first move from cache
        if (!AckEventReception((byte)CustomEventCodes.EndOfTurn, actorNr))
        {
            Debug.LogWarningFormat("Error removing first move from cache of Photon room {0}", CurrentlyJoinedRoom.Name);
        }
    }
    private void OnLastMoveInRoundReceived(int actorNr, Hashtable parameters)
    {
        // An EndOfRound payload holds the final move under "m" and the new round under "r",
        // matching SendLastMoveInRound.
        MoveInfo moveinfo = new MoveInfo(actorNr, parameters["m"] as Hashtable);
        GameRoundInfo newRoundInfo = new GameRoundInfo(GamesListManager.CurrentGame, parameters["r"] as Hashtable);
        string roomId = CurrentlyJoinedRoom.Name;

        // The new round is passed along with the move so the GameManager can apply both together.
        gameManager.OnOpponentMove(roomId, newRoundInfo, moveinfo);

        // remove eventEndOfRound from cache
        if (!AckEventReception((byte)CustomEventCodes.EndOfRound))
        {
            Debug.LogWarningFormat("Error removing EndOFRound event from cache of Photon room {0}", CurrentlyJoinedRoom.Name);
        }
    }
    private void OnLastMoveInGameReceived(int actorNr, Hashtable parameters)
    {
        MoveInfo moveInfo = new MoveInfo(actorNr, parameters);
        string roomId = CurrentlyJoinedRoom.Name;
        gameManager.OnOpponentMove(roomId, moveInfo);

        // The cache is cleared with no actor filter, so EndOfGame events from every actor are
        // removed.
        if (!AckEventReception((byte)CustomEventCodes.EndOfGame))
        {
            Debug.LogWarningFormat("Error removing EndOfGame event from cache of Photon room {0}", CurrentlyJoinedRoom.Name);
        }
    }
    /// <summary>
    /// Handles an opponent's InitGame in two cases: a challenge game already known locally, where
    /// this client is the invited player, or an unknown random room just joined, where the GameInfo
    /// is rebuilt from the event.
    /// </summary>
    private void OnGameInitialized(Hashtable parameters)
    {
        string gameId = CurrentlyJoinedRoom.Name;
        if (GamesListManager.Contains(gameId))
        {
            GameInfo gameInfo = GamesListManager.GetGame(gameId);
            if (gameInfo.GameType == GameTypes.Challenge)
            {
                if (!AckEventReception((byte)CustomEventCodes.InitGame))
                {
                    Debug.LogWarningFormat("Error removing InitGame event from events cache of Photon room {0}", gameInfo.Id);
                }
                // The invited player takes its wordukens as player 2.
                gameInfo.LocalPlayerWordukens = wordukensManager.GetInGameWordukens(2);
                // Moves the state forward by two values of the GameStates enum, so it depends on
                // the enum's declaration order.
                gameInfo.State += 2;
                gameInfo.AddPendingEvent(CustomEventCodes.JoinGame, 0);

                uiManager.DismissOverlayLoader();
                gameManager.StartGame(gameInfo);

                if (!SendPlayerData(gameId, gameInfo.LocalPlayerWordukens))
                {
                    PhotonClient.DebugReturn(DebugLevel.ERROR, "Error sending JoinGame event!");
                }
            }
            else
            {
                // A known game that is not a challenge should not get InitGame again, so it is
                // only logged.
                Debug.LogWarningFormat("Receiving Init event for a game already initialized? {0}", gameInfo.ToString());
            }
        }
        else
        {
            // Reads the payload written by InitGameOnServer: round table "r" with timestamp "ts"
            // and grid "gs", language "l", game type "gt", creator id "id" and optional worduken
            // ids "w".
            Hashtable roundParams = (Hashtable)parameters["r"];
            DateTime timestamp = (roundParams["ts"] as string).ToDateTime();

            TileInfo[] gridState = (roundParams["gs"] as string[]).ToTileInfoArray();

            GameInfo gameInfo = new GameInfo(2);
            gameInfo.Language = (Languages)(byte)parameters["l"];
            gameInfo.Id = CurrentlyJoinedRoom.Name;
            gameInfo.OpponentId = parameters["id"] as string;
            gameInfo.GameType = (GameTypes)(byte)parameters["gt"];
            gameInfo.Language = (Languages)(byte)parameters["l"];
            gameInfo.State = GameStates.Playing;
            gameInfo.LocalPlayerWordukens = wordukensManager.GetInGameWordukens(2);
            // A creator with no wordukens sends no "w", so an empty array is converted instead.
            if (parameters.ContainsKey("w"))
                gameInfo.OpponentWordukens = (parameters["w"] as int[]).ToWordukensArray(1);
            else
                gameInfo.OpponentWordukens = (new int[0]).ToWordukensArray(1);
            gameInfo.CreationTime = timestamp;
            gameInfo.AddNewRound(0, timestamp, gridState);

            uiManager.DismissOverlayLoader();
            gameManager.StartGame(gameInfo);
            // Here the cache is cleared after the game starts, the reverse of the known-challenge
            // branch.
            if (!AckEventReception((byte)CustomEventCodes.InitGame))
            {
                Debug.LogWarningFormat("Error removing InitGame event from events cache of Photon room {0}", gameInfo.Id);
            }

            // JoinGame is marked pending before sending so a failed send can be repeated after a
            // rejoin.
            gameInfo.AddPendingEvent(CustomEventCodes.JoinGame, 0);
            if (!SendPlayerData(gameId, gameInfo.LocalPlayerWordukens))
            {
                PhotonClient.DebugReturn(DebugLevel.ERROR, "Error sending JoinGame event!");
            }

        }
    }
    /// <summary>
    /// Reads the JoinGame payload from SendPlayerData: joiner id "id", optional worduken ids "w"
    /// and send time "ts"; the joiner's wordukens are converted as player 2.
    /// </summary>
    private void OnOpponentJoined(Hashtable parameters)
    {
        string roomId = CurrentlyJoinedRoom.Name;
        string opponentId = parameters["id"] as string;
        WordukenInfo[] opponentWordukens;
        if (parameters.ContainsKey("w"))
            opponentWordukens = (parameters["w"] as int[]).ToWordukensArray(2);
        else
            opponentWordukens = (new int[0]).ToWordukensArray(2);
        DateTime timestamp = (parameters["ts"] as string).ToDateTime();

        gameManager.OnOpponentJoined(roomId, opponentId, opponentWordukens, timestamp, "OPPONENT");

        if (!AckEventReception((byte)CustomEventCodes.JoinGame))
        {
            Debug.LogWarningFormat("Error removing OpponentJoined event from events cache of Photon room {0}", CurrentlyJoinedRoom.Name);
        }
    }
    /// <summary>
    /// Builds the used worduken from the sender and payload and passes it to the GameManager.
    /// </summary>
    private void OnOpponentWordukenUsed(int actorNr, Hashtable hashtable)
    {
        WordukenInfo wkinfo = new WordukenInfo(actorNr, hashtable);

        gameManager.OnOpponentWordukenUsed(CurrentlyJoinedRoom.Name, wkinfo);

        // The whole payload table is passed as the cache filter, so only cached events from that
        // actor with matching content are cleared.
        if (!AckEventReception((byte)CustomEventCodes.WordukenUsed, actorNr, hashtable))
        {
            Debug.LogWarningFormat("Error removing WordukenUsed event from events cache of Photon room {0}", CurrentlyJoinedRoom.Name);
        }
    }
    /// <summary>
    /// Raises InitGame for the joined room only if the room's name matches the game id; otherwise
    /// it logs and returns false without sending.
    /// </summary>
    public bool InitGameOnServer(GameInfo gameInfo)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameInfo.Id))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameInfo.Id);
            return false;
        }
        GameRoundInfo firstRound = gameInfo.GetRound(0);
        Hashtable roundHashtable = firstRound.ToHashtable();
        string timestampString = gameInfo.CreationTime.ToIsoString();
        Hashtable parameters;
        // Capacities count the entries added: "r", "ts", "l", "gt" and "id" make 5, plus
        // "OpponentId" for a challenge and "w" when wordukens exist, so up to 7.
        if (gameInfo.LocalPlayerWordukens.IsNullOrEmpty())
        {
            if (gameInfo.GameType == GameTypes.Challenge)
            {
                parameters = new Hashtable(6);
                parameters.Add("OpponentId", gameInfo.OpponentId);
            }
            else
            {
                parameters = new Hashtable(5);
            }
        }
        else
        {
            if (gameInfo.GameType == GameTypes.Challenge)
            {
                parameters = new Hashtable(7);
                parameters.Add("OpponentId", gameInfo.OpponentId);
            }
            else
            {
                parameters = new Hashtable(6);
            }
            parameters.Add("w", gameInfo.LocalPlayerWordukens.ToIntArray());
        }
        parameters.Add("r", roundHashtable);
        parameters.Add("ts", timestampString);
        parameters.Add("l", (byte)gameInfo.Language);
        parameters.Add("gt", (byte)gameInfo.GameType);
        // The creator's own user id goes under "id" so the joiner can read it as its opponent.
        parameters.Add("id", PhotonClient.UserId);

        // sync: room opens
        return PhotonClient.RaiseEvent((byte)CustomEventCodes.InitGame, parameters, true);
    }
    /// <summary>
    /// Sends the joiner's data as JoinGame: "ts" and "id" always, and "w" only when there are
    /// wordukens, giving capacity 2 or 3.
    /// </summary>
    public bool SendPlayerData(string gameId, WordukenInfo[] wordukens)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }
        Hashtable parameters;
        if (wordukens.IsNullOrEmpty())
        {
            parameters = new Hashtable(2);
        }
        else
        {
            parameters = new Hashtable(3);
            parameters.Add("w", wordukens.ToIntArray());
        }
        parameters.Add("ts", DateTime.UtcNow.ToIsoString());
        parameters.Add("id", PhotonClient.UserId);


        return PhotonClient.RaiseEvent((byte)CustomEventCodes.JoinGame, parameters, true);
    }
    /// <summary>
    /// Sends one move as EndOfTurn after the same room check used by every sender.
    /// </summary>
    public bool SendMove(string gameId, MoveInfo move)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }
        return PhotonClient.RaiseEvent((byte)CustomEventCodes.EndOfTurn, move.ToHashtable(), true);
    }

    /// <summary>
    /// Sends NewRound only to the given actor number. The web flags ask Photon to forward the event
    /// to the web service with the room state.
    /// </summary>
    public bool SendRound(string gameId, int playerNumber, GameRoundInfo newRound)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }

        // Send to target actor
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
        raiseEventOptions.Flags = new WebFlags(0);
        raiseEventOptions.Flags.HttpForward = true;
        raiseEventOptions.Flags.SendState = true;
        // The target list holds the player number given by the caller; CheckAndResendPending
        // passes the local player's own number.
        raiseEventOptions.TargetActors = new int[] { playerNumber };

        return PhotonClient.OpRaiseEvent((byte)CustomEventCodes.NewRound, newRound.ToHashtable(), true, raiseEventOptions);
    }

    /// <summary>
    /// EndOfRound wraps the move and the new round in one table, under "m" and "r", which
    /// OnLastMoveInRoundReceived unpacks.
    /// </summary>
    public bool SendLastMoveInRound(string gameId, MoveInfo move, GameRoundInfo newRound)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }

        Hashtable parameters = new Hashtable(2);
        parameters.Add("m", move.ToHashtable());
        parameters.Add("r", newRound.ToHashtable());


        return PhotonClient.RaiseEvent((byte)CustomEventCodes.EndOfRound, parameters, true);
    }
    /// <summary>
    /// EndOfGame carries only the final move, so the receiver reads it like a normal turn.
    /// </summary>
    public bool SendLastMoveInGame(string gameId, MoveInfo move)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }
        return PhotonClient.RaiseEvent((byte)CustomEventCodes.EndOfGame, move.ToHashtable(), true);
    }

    /// <summary>
    /// Raises WordukenUsed with the worduken's own table; the receiver uses that table as its cache
    /// filter.
    /// </summary>
    internal bool MarkWordukenAsUsed(string gameId, WordukenInfo wordukenInfo)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }
        return PhotonClient.RaiseEvent((byte)CustomEventCodes.WordukenUsed, wordukenInfo.ToHashtable(), true);
    }

    /// <summary>
    /// Resign carries no payload; both sides leave the room when it is received.
    /// </summary>
    internal bool Resign(string gameId)
    {
        if (!CurrentlyJoinedRoom.Name.Equals(gameId))
        {
            Debug.LogErrorFormat("PhotonRoomName={0} != GameInfo.Id={1}", CurrentlyJoinedRoom.Name, gameId);
            return false;
        }
        return PhotonClient.RaiseEvent((byte)CustomEventCodes.Resign, null, true);
    }

    /// <summary>
    /// Removes cached room events with this code. An actor number above 0 narrows removal to that
    /// sender, while 0 or less applies no actor filter; a filter value narrows it by content.
    /// </summary>
    public bool AckEventReception(byte eventCode, int actorNr = 0, object filterValue = null)
    {
        int[] targetActors = null;
        if (actorNr > 0)
            targetActors = new int[] { actorNr };
        return PhotonClient.ClearSpecificEventsCache(eventCode, filterValue, targetActors);
    }


    #endregion

    #region Public
    public void Disconnect()
    {
        PhotonClient.Disconnect();
    }

    /// <summary>
    /// Sets custom authentication with the PlayFab id as both user id and username parameter. With
    /// no region it goes through the name server and region choice; with a region it connects
    /// straight to that master and shows a loader.
    /// </summary>
    internal bool AuthenticateUser(string playFabId, string photonToken, string region = null)
    {
        AuthenticationValues authValues = new AuthenticationValues();
        authValues.AuthType = CustomAuthenticationType.Custom;
        authValues.AddAuthParameter("username", playFabId);
        authValues.AddAuthParameter("token", photonToken);
        authValues.UserId = playFabId;
        PhotonClient.AuthValues = authValues;
        if (String.IsNullOrEmpty(region))
        {
            return PhotonClient.ConnectToNameServer();
        }
        else
        {
            uiManager.DisplayOverlayLoader("CONNECTING...");
            return PhotonClient.ConnectToRegionMaster(region);
        }
    }
    /// <summary>
    /// Looks for a room in the language's random lobby with FillRoom matching, no property filter
    /// and no expected users; a miss is handled through NoRandomMatchFound.
    /// </summary>
    internal bool JoinRandomGame(Languages language)
    {
        uiManager.DisplayOverlayLoader("MATCHMAKING...");
        lobby.Name = GetLobbyName(language, GameTypes.Random);
        lobby.Type = LobbyType.AsyncRandomLobby;
        MatchmakingMode matchingMode = MatchmakingMode.FillRoom;
        string[] expectedPlayers = null;
        return PhotonClient.OpJoinRandomRoom(null, 2, matchingMode, lobby, string.Empty, expectedPlayers);
    }
    /// <summary>
    /// Id parts joined by dashes: cloud region, UTC time to the second, the user's id, language and
    /// game type, so the same user cannot get two ids in one second for the same game.
    /// </summary>
    public string GenerateGameId(Languages language, GameTypes gametype)
    {
        return String.Format(
            "{0}-{1}-{2}-{3}-{4}",
            PhotonClient.CloudRegion,
            DateTime.UtcNow.ToIsoString("yyyy-MM-ddTHH:mm:ss"),
            this.UserId,
            language.Stringify(),
            gametype.Stringify());

    }
    /// <summary>
    /// Lobby names include the app version, so only clients on the same version share a lobby.
    /// </summary>
    public string GetLobbyName(Languages language, GameTypes gametype)
    {
        return String.Format(
            "soldaro_{0}_{1}_{2}",
            language.Stringify(),
            gametype.Stringify(),
            CurrentSettings.AppVersion);
    }

    /// <summary>
    /// Creates a hidden, closed random room in the language's random lobby; it opens when the
    /// creator's InitGame echo arrives.
    /// </summary>
    public bool CreateRandomRoom(Languages language)
    {
        string roomId = GenerateGameId(language, GameTypes.Random);

        lobby.Name = GetLobbyName(language, GameTypes.Random);
        lobby.Type = LobbyType.AsyncRandomLobby;

        return PhotonClient.OpCreateRoom(roomId, roomOptions, lobby, null);
    }

    /// <summary>
    /// Challenges live in the default lobby and all other types in the async random lobby; the
    /// shared lobby is set and then the room is rejoined as a returning inactive player.
    /// </summary>
    internal bool ReJoinGame(GameInfo gameInfo)
    {
        lobby.Name = GetLobbyName(gameInfo.Language, gameInfo.GameType);
        if (gameInfo.GameType == GameTypes.Challenge)
        {
            lobby.Type = LobbyType.Default;
        }
        else
        {
            lobby.Type = LobbyType.AsyncRandomLobby;
        }
        return ReJoinGame(gameInfo.Id, lobby);
    }
    internal bool ReJoinGame(string gameId, TypedLobby typedLobby)
    {
        return PhotonClient.OpReJoinRoom(gameId, typedLobby);
    }
    /// <summary>
    /// Same lobby choice as ReJoinGame, but joins as a new player rather than a returning one.
    /// </summary>
    internal bool JoinGame(GameInfo gameInfo)
    {
        lobby.Name = GetLobbyName(gameInfo.Language, gameInfo.GameType);
        if (gameInfo.GameType == GameTypes.Challenge)
        {
            lobby.Type = LobbyType.Default;
        }
        else
        {
            lobby.Type = LobbyType.AsyncRandomLobby;
        }
        return JoinGame(gameInfo.Id, lobby);
    }
    internal bool JoinGame(string gameId, TypedLobby typedLobby)
    {

        return PhotonClient.OpJoinRoom(gameId, null, typedLobby);
    }
    /// <summary>
    /// Overload for callers that have only the id, language and type rather than a GameInfo.
    /// </summary>
    internal bool JoinGame(string gameId, Languages language, GameTypes gameType)
    {

        lobby.Name = GetLobbyName(language, gameType);
        if (gameType == GameTypes.Challenge) lobby.Type = LobbyType.Default;
        else lobby.Type = LobbyType.AsyncRandomLobby;

        return PhotonClient.OpJoinRoom(gameId, null, lobby);
    }

    /// <summary>
    /// Expected users reserve the room's two slots for the creator and the invited opponent.
    /// </summary>
    internal bool CreateChallengeRoom(string opponentId, Languages language)
    {
        lobby.Name = GetLobbyName(language, GameTypes.Challenge);
        lobby.Type = LobbyType.Default;
        string gameId = GenerateGameId(language, GameTypes.Challenge);
        string[] expectedPlayers = new string[] { UserId, opponentId };
        return PhotonClient.OpCreateRoom(gameId, roomOptions, lobby, expectedPlayers);
    }

    /// <summary>
    /// Exceptions thrown while sending are logged with the RPC name and data, and reported as false
    /// instead of being thrown on.
    /// </summary>
    internal bool WebRpc(string webRpcName, object data = null)
    {
        try
        {
            return PhotonClient.OpWebRpc(webRpcName, data);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Debug.LogErrorFormat("{2} in {0} WebRPC, data={1}", webRpcName, data.Stringify(), e.GetType());
        }
        return false;
    }

    /// <summary>
    /// Parses texts like "Failed Error response ResultCode='7' Message='text'" by splitting on the
    /// markers and quotes, giving "Failed", "7" and "text"; index 1 becomes the result code and
    /// index 2 the message.
    /// </summary>
    private void OnWebError(string msg)
    {
        if(msg.Contains(" Error response ResultCode='") && msg.Contains(" Message='"))
        {
            string[] strArr = msg.Split(new string[] { " Error response ResultCode='", " Message='", "'" }, StringSplitOptions.RemoveEmptyEntries);
            int resutlCode;
            if (strArr.Length >= 3 && Int32.TryParse(strArr[1], out resutlCode))
                OnWebError((WebErrors)resutlCode, strArr[2]);
        }
        else
        {
            Debug.LogWarningFormat("OnWebError, unhandled message: {0}", msg);
        }
    }
    /// <summary>
    /// Turns a web service result code into UI and game state changes; codes without a case are
    /// only logged.
    /// </summary>
    private void OnWebError(WebErrors resultCode, string message = null)
    {
        switch (resultCode)
        {
            // At the game limit the loader closes, the limit dialog opens and the screen state
            // returns to the main menu.
            case WebErrors.MAX_GAMES_REACHED:
                uiManager.DismissOverlayLoader();
                uiManager.OpenGameLimitReachedDialog();
                gameManager.CurrentScreenState = GameScreenStates.MainMenu;
                break;
            // The message holds the failed event code, an optional filter and a text, separated by
            // commas.
            case WebErrors.EVENT_FAILURE:
                string gameId = CurrentlyJoinedRoom.Name;
                string[] parts = message.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(parts.Length >= 2)
                {
                    int[] parsed = new int[parts.Length];
                    // Example: "3,Bad word" reverts event code 3 in the current room and shows
                    // "Bad word"; "4,2,Bad word" also passes filter 2. Other part counts, or parts
                    // that do not parse, show nothing.
                    if (parts.Length == 2 && Int32.TryParse(parts[0], out parsed[0]))
                    { 
                        gameManager.RevertEvent(gameId, (CustomEventCodes)parsed[0]);
                        uiManager.DisplayErrorMessage(parts[1]);
                    }
                    else if (parts.Length == 3 && Int32.TryParse(parts[0], out parsed[0]) && Int32.TryParse(parts[1], out parsed[1]))
                    {
                        gameManager.RevertEvent(gameId, (CustomEventCodes)parsed[0], parsed[1]);
                        uiManager.DisplayErrorMessage(parts[2]);
                    }
                }
                else
                {
                    uiManager.DisplayErrorMessage(message);
                }
                break;
            // A missing game quits the current game if there is one; otherwise the screen returns
            // to the main menu.
            case WebErrors.GAME_NOT_FOUND:
                uiManager.DisplayErrorMessage("Game not found!");
                if (!GamesListManager.CurrentGameId.IsNullOrEmpty())
                {
                    gameManager.OnQuitGameRequested();
                }
                else
                {
                    gameManager.CurrentScreenState = GameScreenStates.MainMenu;
                }
                break;
            case WebErrors.UNKNOWN_ERROR:
                uiManager.DisplayErrorMessage("Something went wrong!");
                break;
            default:
                Debug.LogWarningFormat("Unhandled WebError: {0} message {1}", resultCode.Stringify(), message.Stringify());
                break;
        }
    }

    /// <summary>
    /// Starts the resend chain from the joined room's name.
    /// </summary>
    private void CheckAndResendPending()
    {
        if(CurrentlyJoinedRoom.IsNull())
        {
            Debug.LogError("CurrentlyJoinedRoom is null.");
            return;
        }
        CheckAndResendPending(CurrentlyJoinedRoom.Name);
    }
    /// <summary>
    /// Looks up the game for an id and resends its pending events.
    /// </summary>
    private void CheckAndResendPending(string gameId)
    {
        if (gameId.IsNullOrEmpty())
        {
            Debug.LogError("GameId is null or empty.");
            return;
        }
        GameInfo gameInfo = GamesListManager.GetGame(gameId);
        CheckAndResendPending(gameInfo);
    }
    /// <summary>
    /// Raises each pending event again in list order, rebuilding its payload from the GameInfo. It
    /// stops at the first failed send or once offline mode is detected. The list is not changed
    /// here.
    /// </summary>
    private void CheckAndResendPending(GameInfo gameInfo)
    {
        if (gameInfo.IsNull())
        {
            Debug.LogError("GameInfo is null.");
            return;
        }
        // The count is read once, before the loop starts.
        int pendingEvents = gameInfo.CachedEventsCount;
        for (int i = 0; i < pendingEvents; i++)
        {
            if(OfflineMode)
            {
                return;
            }
            PendingEventInfo pendingEvent = gameInfo.GetCachedEventAt(i);
            bool emitSuccessfull = true;
            switch (pendingEvent.EventCode)
            {
                case CustomEventCodes.InitGame:
                    emitSuccessfull = InitGameOnServer(gameInfo);
                    break;
                case CustomEventCodes.JoinGame:
                    emitSuccessfull = SendPlayerData(gameInfo.Id, gameInfo.LocalPlayerWordukens);
                    break;
                case CustomEventCodes.WordukenUsed:
                    // For WordukenUsed the event filter indexes the local worduken array.
                    emitSuccessfull = MarkWordukenAsUsed(gameInfo.Id, gameInfo.LocalPlayerWordukens[pendingEvent.EventFilter]);
                    break;
                case CustomEventCodes.EndOfTurn:
                    emitSuccessfull = SendMove(gameInfo.Id, gameInfo.GetMove(pendingEvent.EventFilter));
                    break;
                case CustomEventCodes.EndOfRound:
                    // For EndOfRound the filter is a round number: filter 2 resends move 6 with
                    // round 2.
                    emitSuccessfull = SendLastMoveInRound(gameInfo.Id, gameInfo.GetMove(3 * pendingEvent.EventFilter), gameInfo.GetRound(pendingEvent.EventFilter));
                    break;
                case CustomEventCodes.EndOfGame:
                    // Terminal events are expected last in the list; a warning is logged
                    // otherwise, but the send still happens.
                    if(i != pendingEvents - 1)
                        Debug.LogWarningFormat("{0} in game {1} is not last!", pendingEvent.Stringify(), gameInfo.Id);
                    emitSuccessfull = SendLastMoveInGame(gameInfo.Id, gameInfo.GetMove(15));
                    break;
                case CustomEventCodes.NewRound:
                    if (i != pendingEvents - 1)
                        Debug.LogWarningFormat("{0} in game {1} is not last! All penging", pendingEvent.Stringify(), gameInfo.Id);
                    // The round to resend comes from the GameManager, using the event filter and
                    // the game's last update time.
                    emitSuccessfull = SendRound(gameInfo.Id, gameInfo.LocalPlayerNumber, gameManager.GetNextRoundToSend(gameInfo, pendingEvent.EventFilter, gameInfo.LastUpdatedTimeStamp));
                    break;
                case CustomEventCodes.Resign:
                    if (i != pendingEvents - 1)
                        Debug.LogWarningFormat("{0} in game {1} is not last!", pendingEvent.Stringify(), gameInfo.Id);
                    emitSuccessfull = Resign(gameInfo.Id);
                    break;
            }
            // Stopping at the first failure keeps later events from reaching the opponent before
            // earlier ones.
            if (!emitSuccessfull)
            {
                Debug.LogErrorFormat("Error sending: {0} game={1}", pendingEvent.Stringify(), gameInfo.Id);
                return;
            }
            else
            {
                Debug.LogFormat("{0} game={1} was sent succesfully", pendingEvent.Stringify(), gameInfo.Id);
            }
        }
    }
    #endregion
}
