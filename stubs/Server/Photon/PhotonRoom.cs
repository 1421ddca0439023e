// Stand-in for Photon's game server rooms: a room of a lobby with its actors (inactive ones kept
// for the player TTL), its properties and its event cache; saved as JSON with tagged values.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace StandInServer;

public class PhotonActor
{
    public int Nr;
    public string UserId;
    public PhotonHashtable Properties = new PhotonHashtable();
    public bool Inactive;
    public DateTime InactiveSince;
    internal PhotonSession Session;
}

public class PhotonCachedEvent
{
    public byte Code;
    /// <summary>The sender; 0 for an event cached for the room (AddToRoomCacheGlobal).</summary>
    public int ActorNr;
    public object Data;
}

public class PhotonRoom
{
    // Keys of the well-known room and actor properties.
    public const byte MaxPlayersKey = 255;
    public const byte IsVisibleKey = 254;
    public const byte IsOpenKey = 253;
    public const byte PlayerCountKey = 252;
    public const byte RemovedKey = 251;
    public const byte ExpectedUsersKey = 247;
    public const byte ActorIsInactiveKey = 254;
    public const byte ActorUserIdKey = 253;

    public string Name;
    public string LobbyName = string.Empty;
    public byte LobbyType;
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    /// <summary>The custom properties (the well-known ones are fields).</summary>
    public PhotonHashtable Properties = new PhotonHashtable();
    public string[] ExpectedUsers;
    /// <summary>Milliseconds an actor stays inactive; -1 forever, 0 not at all.</summary>
    public int PlayerTtl;
    /// <summary>Milliseconds the room stays live once no actor is active.</summary>
    public int EmptyRoomTtl;
    public bool CheckUserOnJoin;
    public bool CleanupCacheOnLeave = true;
    public bool SuppressRoomEvents;
    public bool PublishUserId;
    public int NextActorNr = 1;
    public List<PhotonActor> Actors = new List<PhotonActor>();
    public List<PhotonCachedEvent> Cache = new List<PhotonCachedEvent>();
    /// <summary>False once it was closed after EmptyRoomTtl and only kept for its inactive actors.</summary>
    public bool Live = true;
    /// <summary>When the last active actor left; null while an actor is active.</summary>
    public DateTime? EmptySince;

    public IEnumerable<PhotonActor> ActiveActors
    {
        get { return this.Actors.Where(a => !a.Inactive); }
    }

    public PhotonActor FindActor(int actorNr)
    {
        return this.Actors.FirstOrDefault(a => a.Nr == actorNr);
    }

    public PhotonActor FindUser(string userId)
    {
        return this.Actors.FirstOrDefault(a => a.UserId == userId);
    }

    public int[] ActorNumbers()
    {
        return this.Actors.Select(a => a.Nr).ToArray();
    }

    /// <summary>The properties as a joining actor gets them.</summary>
    public PhotonHashtable GameProperties()
    {
        PhotonHashtable properties = new PhotonHashtable();
        properties[MaxPlayersKey] = this.MaxPlayers;
        properties[IsOpenKey] = this.IsOpen;
        properties[IsVisibleKey] = this.IsVisible;
        if (this.ExpectedUsers != null)
        {
            properties[ExpectedUsersKey] = this.ExpectedUsers;
        }
        foreach (KeyValuePair<object, object> pair in this.Properties)
        {
            properties[pair.Key] = pair.Value;
        }
        return properties;
    }

    /// <summary>The properties as the lobby lists them.</summary>
    public PhotonHashtable ListedProperties()
    {
        // Only the max players, the open flag and the actor count are listed here; Photon's lobby
        // listing also carries the custom properties a room names for the lobby, which this stub
        // neither keeps nor lists.
        PhotonHashtable properties = new PhotonHashtable();
        properties[MaxPlayersKey] = this.MaxPlayers;
        properties[IsOpenKey] = this.IsOpen;
        properties[PlayerCountKey] = (byte)this.Actors.Count;
        return properties;
    }

    /// <summary>Merges changed properties; a null value removes a custom one.</summary>
    public void SetProperties(PhotonHashtable changes)
    {
        foreach (KeyValuePair<object, object> pair in changes)
        {
            if (pair.Key is byte)
            {
                switch ((byte)pair.Key)
                {
                    case MaxPlayersKey:
                        this.MaxPlayers = (byte)pair.Value;
                        break;
                    case IsOpenKey:
                        this.IsOpen = (bool)pair.Value;
                        break;
                    case IsVisibleKey:
                        this.IsVisible = (bool)pair.Value;
                        break;
                    case ExpectedUsersKey:
                        this.ExpectedUsers = pair.Value as string[];
                        break;
                }
            }
            else if (pair.Value == null)
            {
                this.Properties.Remove(pair.Key);
            }
            else
            {
                this.Properties[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>Each actor's properties by actor number, inactive ones marked.</summary>
    public PhotonHashtable ActorProperties()
    {
        PhotonHashtable result = new PhotonHashtable();
        foreach (PhotonActor actor in this.Actors)
        {
            PhotonHashtable properties = new PhotonHashtable();
            foreach (KeyValuePair<object, object> pair in actor.Properties)
            {
                properties[pair.Key] = pair.Value;
            }
            if (actor.Inactive)
            {
                properties[ActorIsInactiveKey] = true;
            }
            result[actor.Nr] = properties;
        }
        return result;
    }

    public JObject ToJson()
    {
        JObject json = new JObject();
        json["name"] = this.Name;
        json["lobbyName"] = this.LobbyName;
        json["lobbyType"] = this.LobbyType;
        json["gameProperties"] = PhotonWire.Write(this.GameProperties());
        json["playerTtl"] = this.PlayerTtl;
        json["emptyRoomTtl"] = this.EmptyRoomTtl;
        json["checkUserOnJoin"] = this.CheckUserOnJoin;
        json["cleanupCacheOnLeave"] = this.CleanupCacheOnLeave;
        json["suppressRoomEvents"] = this.SuppressRoomEvents;
        json["publishUserId"] = this.PublishUserId;
        json["nextActorNr"] = this.NextActorNr;
        JArray actors = new JArray();
        foreach (PhotonActor actor in this.Actors)
        {
            actors.Add(new JObject { ["nr"] = actor.Nr, ["userId"] = actor.UserId, ["properties"] = PhotonWire.Write(actor.Properties) });
        }
        json["actors"] = actors;
        JArray cache = new JArray();
        foreach (PhotonCachedEvent cached in this.Cache)
        {
            cache.Add(new JObject { ["code"] = cached.Code, ["actorNr"] = cached.ActorNr, ["data"] = PhotonWire.Write(cached.Data) });
        }
        json["cache"] = cache;
        return json;
    }

    /// <summary>A saved room, closed: its actors are inactive until they rejoin.</summary>
    public static PhotonRoom FromJson(JObject json, DateTime now)
    {
        PhotonRoom room = new PhotonRoom();
        room.Name = (string)json["name"];
        room.LobbyName = (string)json["lobbyName"];
        room.LobbyType = (byte)json["lobbyType"];
        room.SetProperties((PhotonHashtable)PhotonWire.Read(json["gameProperties"]));
        room.PlayerTtl = (int)json["playerTtl"];
        room.EmptyRoomTtl = (int)json["emptyRoomTtl"];
        room.CheckUserOnJoin = (bool)json["checkUserOnJoin"];
        room.CleanupCacheOnLeave = (bool)json["cleanupCacheOnLeave"];
        room.SuppressRoomEvents = (bool)json["suppressRoomEvents"];
        room.PublishUserId = (bool)json["publishUserId"];
        room.NextActorNr = (int)json["nextActorNr"];
        foreach (JObject item in (JArray)json["actors"])
        {
            PhotonActor actor = new PhotonActor();
            actor.Nr = (int)item["nr"];
            actor.UserId = (string)item["userId"];
            actor.Properties = (PhotonHashtable)PhotonWire.Read(item["properties"]);
            actor.Inactive = true;
            actor.InactiveSince = now;
            room.Actors.Add(actor);
        }
        foreach (JObject item in (JArray)json["cache"])
        {
            PhotonCachedEvent cached = new PhotonCachedEvent();
            cached.Code = (byte)item["code"];
            cached.ActorNr = (int)item["actorNr"];
            cached.Data = PhotonWire.Read(item["data"]);
            room.Cache.Add(cached);
        }
        room.Live = false;
        return room;
    }
}
