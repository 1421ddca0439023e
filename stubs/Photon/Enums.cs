// Stand-in for the Photon client SDK (ExitGames.Client.Photon and .LoadBalancing): its enums.
namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }

    /// <summary>The transport Photon would use; the stand-in always talks over a WebSocket.</summary>
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1,
        WebSocket = 4,
        WebSocketSecure = 5
    }

    public enum PeerStateValue : byte
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 3,
        Disconnecting = 4
    }

    public enum StatusCode
    {
        SecurityExceptionOnConnect = 1022,
        ExceptionOnConnect = 1023,
        Connect = 1024,
        Disconnect = 1025,
        Exception = 1026,
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041
    }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized,
        PeerCreated,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        Authenticated,
        DisconnectingFromNameServer,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoinedLobby,
        DisconnectingFromMasterServer,
        ConnectingToGameServer,
        Joining,
        Joined,
        Leaving,
        DisconnectingFromGameServer,
        Disconnecting,
        Disconnected
    }

    public enum ServerConnection
    {
        MasterServer,
        GameServer,
        NameServer
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        Exception,
        DisconnectByServer,
        TimeoutDisconnect,
        InvalidAuthentication,
        CustomAuthenticationFailed,
        InvalidRegion,
        MaxCcuReached,
        OperationNotAllowedInCurrentState
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2,
        AsyncRandomLobby = 3
    }

    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2
    }

    public enum EventCaching : byte
    {
        DoNotCache = 0,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        None = byte.MaxValue
    }
}
