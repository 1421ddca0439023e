// Stand-in for the Photon client SDK (ExitGames.Client.Photon.LoadBalancing): rooms as a lobby
// lists them (RoomInfo), the room the client is in (Room) and its players (Player).
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomInfo
    {
        protected bool isOpen = true;
        protected bool isVisible = true;

        protected internal RoomInfo(string roomName, Hashtable roomProperties)
        {
            this.Name = roomName;
            this.CustomProperties = new Hashtable();
            this.InternalCacheProperties(roomProperties);
        }

        public string Name { get; private set; }

        public bool RemovedFromList { get; private set; }

        public byte MaxPlayers { get; protected set; }

        public int PlayerCount { get; protected set; }

        public bool IsOpen
        {
            get { return this.isOpen; }
        }

        public bool IsVisible
        {
            get { return this.isVisible; }
        }

        /// <summary>The properties with string keys (the well-known byte keys go to the fields).</summary>
        public Hashtable CustomProperties { get; private set; }

        /// <summary>Merges changed properties in; a null value removes a custom property.</summary>
        protected internal virtual void InternalCacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> pair in properties)
            {
                if (pair.Key is byte)
                {
                    switch ((byte)pair.Key)
                    {
                        case GamePropertyKey.Removed:
                            this.RemovedFromList = (bool)pair.Value;
                            break;
                        case GamePropertyKey.MaxPlayers:
                            this.MaxPlayers = (byte)pair.Value;
                            break;
                        case GamePropertyKey.IsOpen:
                            this.isOpen = (bool)pair.Value;
                            break;
                        case GamePropertyKey.IsVisible:
                            this.isVisible = (bool)pair.Value;
                            break;
                        case GamePropertyKey.PlayerCount:
                            this.PlayerCount = (byte)pair.Value;
                            break;
                    }
                }
                else if (pair.Value == null)
                {
                    this.CustomProperties.Remove(pair.Key);
                }
                else
                {
                    // Any key that is not a byte ends up here, an int key included. The Photon SDK
                    // merges only string keys into a room's custom properties and drops the rest.
                    this.CustomProperties[pair.Key] = pair.Value;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Room: '{0}' visible: {1} open: {2} max: {3} count: {4}", this.Name, this.isVisible, this.isOpen, this.MaxPlayers, this.PlayerCount);
        }
    }

    public class Room : RoomInfo
    {
        private readonly LoadBalancingClient client;

        protected internal Room(string roomName, Hashtable roomProperties, LoadBalancingClient client) : base(roomName, roomProperties)
        {
            this.client = client;
            this.Players = new Dictionary<int, Player>();
        }

        /// <summary>The players by actor number, inactive ones included.</summary>
        public Dictionary<int, Player> Players { get; private set; }

        /// <summary>Setting it changes it here and on the server (other actors get a properties event).</summary>
        public new bool IsOpen
        {
            get { return this.isOpen; }
            set { this.SetProperty(GamePropertyKey.IsOpen, value); }
        }

        public new bool IsVisible
        {
            get { return this.isVisible; }
            set { this.SetProperty(GamePropertyKey.IsVisible, value); }
        }

        public Player GetPlayer(int id)
        {
            Player player;
            this.Players.TryGetValue(id, out player);
            return player;
        }

        protected internal void StorePlayer(Player player)
        {
            this.Players[player.ID] = player;
            this.PlayerCount = this.Players.Count;
        }

        protected internal void RemovePlayer(int id)
        {
            this.Players.Remove(id);
            this.PlayerCount = this.Players.Count;
        }

        private void SetProperty(byte key, bool value)
        {
            Hashtable properties = new Hashtable();
            properties[key] = value;
            this.InternalCacheProperties(properties);
            this.client.OpSetPropertiesOfRoom(properties);
        }
    }

    public class Player
    {
        protected internal Player(int actorId, bool isLocal, Hashtable properties)
        {
            this.ID = actorId;
            this.IsLocal = isLocal;
            this.CustomProperties = new Hashtable();
            this.InternalCacheProperties(properties);
        }

        /// <summary>The actor number in the current room; -1 outside a room.</summary>
        public int ID { get; protected internal set; }

        public bool IsLocal { get; private set; }

        public bool IsInactive { get; protected internal set; }

        public string NickName { get; protected internal set; }

        public string UserId { get; protected internal set; }

        public Hashtable CustomProperties { get; private set; }

        protected internal void InternalCacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> pair in properties)
            {
                if (pair.Key is byte)
                {
                    switch ((byte)pair.Key)
                    {
                        case ActorProperties.PlayerName:
                            this.NickName = (string)pair.Value;
                            break;
                        case ActorProperties.UserId:
                            this.UserId = (string)pair.Value;
                            break;
                        case ActorProperties.IsInactive:
                            this.IsInactive = (bool)pair.Value;
                            break;
                    }
                }
                else if (pair.Value == null)
                {
                    this.CustomProperties.Remove(pair.Key);
                }
                else
                {
                    // As in RoomInfo, every key that is not a byte is kept here, whatever its
                    // type. The Photon SDK keeps only string keys among a player's custom
                    // properties.
                    this.CustomProperties[pair.Key] = pair.Value;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("#{0:00} '{1}'{2}", this.ID, this.NickName, this.IsInactive ? " (inactive)" : string.Empty);
        }
    }
}
