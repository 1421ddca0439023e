// Stand-in for the Photon client SDK (ExitGames.Client.Photon and .LoadBalancing): the byte and
// int codes of parameters, events, operations, errors and well-known properties, with Photon's
// documented numbers. The stand-in server (stubs/Server/Photon) uses the same numbers.
namespace ExitGames.Client.Photon
{
    /// <summary>Keys of operation and event parameters.</summary>
    public static class ParameterCode
    {
        public const byte FindFriendsRequestList = 1;
        public const byte FindFriendsResponseOnlineList = 1;
        public const byte FindFriendsResponseRoomIdList = 2;
        public const byte WebRpcReturnMessage = 206;
        public const byte WebRpcReturnCode = 207;
        public const byte WebRpcParameters = 208;
        public const byte UriPath = 209;
        public const byte Region = 210;
        public const byte LobbyStats = 211;
        public const byte LobbyType = 212;
        public const byte LobbyName = 213;
        public const byte JoinMode = 215;
        public const byte ClientAuthenticationParams = 216;
        public const byte ClientAuthenticationType = 217;
        /// <summary>The message of an ErrorInfo event.</summary>
        public const byte Info = 218;
        public const byte AppVersion = 220;
        public const byte Secret = 221;
        public const byte GameList = 222;
        public const byte MatchMakingType = 223;
        public const byte ApplicationId = 224;
        public const byte UserId = 225;
        public const byte MasterPeerCount = 227;
        public const byte RoomCount = 228;
        public const byte PeerCount = 229;
        public const byte Address = 230;
        public const byte CheckUserOnJoin = 232;
        public const byte IsInactive = 233;
        public const byte EventForward = 234;
        public const byte PlayerTTL = 235;
        public const byte EmptyRoomTTL = 236;
        public const byte SuppressRoomEvents = 237;
        public const byte Add = 238;
        public const byte PublishUserId = 239;
        public const byte CleanupCacheOnLeave = 241;
        public const byte Code = 244;
        public const byte Data = 245;
        public const byte ReceiverGroup = 246;
        public const byte Cache = 247;
        public const byte GameProperties = 248;
        public const byte PlayerProperties = 249;
        public const byte Broadcast = 250;
        public const byte Properties = 251;
        public const byte ActorList = 252;
        public const byte TargetActorNr = 253;
        public const byte ActorNr = 254;
        public const byte RoomName = 255;
    }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class EventCode
    {
        public const byte AppStats = 226;
        public const byte LobbyStats = 224;
        public const byte GameListUpdate = 229;
        public const byte GameList = 230;
        public const byte CacheSliceChanged = 250;
        public const byte ErrorInfo = 251;
        public const byte PropertiesChanged = 253;
        public const byte Leave = 254;
        public const byte Join = 255;
    }

    public static class OperationCode
    {
        public const byte WebRpc = 219;
        public const byte GetRegions = 220;
        public const byte GetLobbyStats = 221;
        public const byte FindFriends = 222;
        public const byte JoinRandomGame = 225;
        public const byte JoinGame = 226;
        public const byte CreateGame = 227;
        public const byte LeaveLobby = 228;
        public const byte JoinLobby = 229;
        public const byte Authenticate = 230;
        public const byte SetProperties = 252;
        public const byte RaiseEvent = 253;
        public const byte Leave = 254;
    }

    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = -3;
        public const int InvalidOperationCode = -2;
        public const int InternalServerError = -1;
        public const int InvalidAuthentication = 32767;
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int ServerFull = 32762;
        public const int UserBlocked = 32761;
        public const int NoRandomMatchFound = 32760;
        public const int GameDoesNotExist = 32758;
        public const int MaxCcuReached = 32757;
        public const int InvalidRegion = 32756;
        public const int CustomAuthenticationFailed = 32755;
        public const int PluginReportedError = 32752;
        public const int PluginMismatch = 32751;
        public const int JoinFailedPeerAlreadyJoined = 32750;
        public const int JoinFailedFoundInactiveJoiner = 32749;
        public const int JoinFailedWithRejoinerNotFound = 32748;
        public const int JoinFailedFoundExcludedUserId = 32747;
        public const int JoinFailedFoundActiveJoiner = 32746;
    }

    /// <summary>Keys of the well-known room properties.</summary>
    public static class GamePropertyKey
    {
        public const byte MaxPlayers = 255;
        public const byte IsVisible = 254;
        public const byte IsOpen = 253;
        public const byte PlayerCount = 252;
        public const byte Removed = 251;
    }

    /// <summary>Keys of the well-known player properties.</summary>
    public static class ActorProperties
    {
        public const byte PlayerName = 255;
        public const byte IsInactive = 254;
        public const byte UserId = 253;
    }
}
