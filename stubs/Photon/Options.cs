// Stand-in for the Photon client SDK (ExitGames.Client.Photon.LoadBalancing): lobbies, room and
// event options, authentication values and friend information, as the game fills and reads them.
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class TypedLobby
    {
        /// <summary>The default lobby: no name, type Default.</summary>
        public static readonly TypedLobby Default = new TypedLobby();

        public string Name;
        public LobbyType Type;

        public TypedLobby()
        {
            this.Name = string.Empty;
            this.Type = LobbyType.Default;
        }

        public TypedLobby(string name, LobbyType type)
        {
            this.Name = name;
            this.Type = type;
        }

        public bool IsDefault
        {
            get { return string.IsNullOrEmpty(this.Name) && this.Type == LobbyType.Default; }
        }

        public override string ToString()
        {
            return string.Format("lobby '{0}'[{1}]", this.Name, this.Type);
        }
    }

    public class TypedLobbyInfo : TypedLobby
    {
        public int PlayerCount;
        public int RoomCount;

        public override string ToString()
        {
            return string.Format("TypedLobbyInfo '{0}'[{1}] rooms: {2} players: {3}", this.Name, this.Type, this.RoomCount, this.PlayerCount);
        }
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        /// <summary>Milliseconds an actor stays inactive in the room after leaving; -1 forever, 0 none.</summary>
        public int PlayerTtl;
        /// <summary>Milliseconds the room stays after its last active actor left.</summary>
        public int EmptyRoomTtl;
        public bool CleanupCacheOnLeave = true;
        public bool CheckUserOnJoin;
        public bool PublishUserId;
        public bool SuppressRoomEvents;
    }

    public class RaiseEventOptions
    {
        /// <summary>One shared instance, as in Photon: whoever changes it changes it for every later user.</summary>
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public EventCaching CachingOption;
        public ReceiverGroup Receivers;
        /// <summary>Actor numbers to send to (instead of Receivers); with RemoveFromRoomCache, the senders whose events go.</summary>
        public int[] TargetActors;
        public WebFlags Flags;
    }

    /// <summary>How a raised event or WebRPC is forwarded to the web service.</summary>
    public class WebFlags
    {
        public const byte HttpForwardConst = 0x01;
        public const byte SendStateConst = 0x08;

        public byte WebhookFlags;

        public WebFlags(byte webhookFlags)
        {
            this.WebhookFlags = webhookFlags;
        }

        public bool HttpForward
        {
            get { return this.Get(HttpForwardConst); }
            set { this.Set(HttpForwardConst, value); }
        }

        public bool SendState
        {
            get { return this.Get(SendStateConst); }
            set { this.Set(SendStateConst, value); }
        }

        private bool Get(byte flag)
        {
            return (this.WebhookFlags & flag) != 0;
        }

        private void Set(byte flag, bool value)
        {
            this.WebhookFlags = value ? (byte)(this.WebhookFlags | flag) : (byte)(this.WebhookFlags & ~flag);
        }
    }

    public class AuthenticationValues
    {
        public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
        /// <summary>The custom authentication's parameters as a query string ("username=...&amp;token=...").</summary>
        public string AuthGetParameters;
        public object AuthPostData;
        /// <summary>The secret the name server answered, sent to the master and game servers instead of the parameters.</summary>
        public string Token;
        public string UserId;

        public void AddAuthParameter(string key, string value)
        {
            string separator = string.IsNullOrEmpty(this.AuthGetParameters) ? string.Empty : "&";
            this.AuthGetParameters = string.Format("{0}{1}{2}={3}", this.AuthGetParameters, separator, Uri.EscapeDataString(key), Uri.EscapeDataString(value ?? string.Empty));
        }

        public override string ToString()
        {
            return string.Format("AuthenticationValues UserId: {0}, GetParameters: {1} Token available: {2}", this.UserId, this.AuthGetParameters, this.Token != null);
        }
    }

    public class FriendInfo
    {
        public string Name;
        public bool IsOnline;
        public string Room;

        public override string ToString()
        {
            return string.Format("{0} online: {1} room: {2}", this.Name, this.IsOnline, this.Room);
        }
    }
}
