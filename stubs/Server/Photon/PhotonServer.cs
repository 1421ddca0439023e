// Stand-in for Photon's LoadBalancing servers (name server, master server and game server) as the
// game's Photon client stand-in (stubs/Photon) talks to them: one WebSocket endpoint, /photon,
// whose query names the phase (?server=name|master|game). Custom authentication asks the PlayFab
// part whether the token is the player's; the name server answers a secret that the master and
// game servers take. Lobbies, rooms with their actors (inactive ones kept for the player TTL),
// the event cache, matchmaking, statistics and WebRPC are kept in memory; rooms with actors are
// saved to photon-rooms.json in the data folder and come back closed after a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace StandInServer;

public static class PhotonServer
{
    /// <summary>Serves the Photon WebSocket endpoint /photon of the app, keeping rooms in dataDir.</summary>
    public static PhotonApp Map(WebApplication app, string dataDir)
    {
        PhotonApp photon = new PhotonApp(dataDir);
        app.Map("/photon", photon.Accept);
        app.Lifetime.ApplicationStopping.Register(photon.Stop);
        return photon;
    }
}

/// <summary>What a WebRPC answers: the web service's ResultCode, Message and Data.</summary>
public class PhotonWebRpcResult
{
    public int ResultCode;
    public string Message;
    public Dictionary<string, object> Data = new Dictionary<string, object>();
}

internal class PhotonLobby
{
    public string Name;
    public byte Type;
}

internal class PhotonSession
{
    public readonly WebSocket Socket;
    /// <summary>"name", "master" or "game".</summary>
    public readonly string Phase;
    public readonly string Host;
    public readonly Channel<string> Outgoing = Channel.CreateUnbounded<string>();
    public bool Authenticated;
    public string UserId;
    public string Secret;
    public bool WantsLobbyStats;
    public PhotonLobby Lobby;
    public PhotonRoom Room;
    public PhotonActor Actor;

    public PhotonSession(WebSocket socket, string phase, string host)
    {
        this.Socket = socket;
        this.Phase = phase;
        this.Host = host;
    }

    public void Respond(byte operationCode, int returnCode, string debugMessage, Dictionary<byte, object> parameters)
    {
        this.Outgoing.Writer.TryWrite(PhotonWire.WriteMessage(false, operationCode, (short)returnCode, debugMessage, parameters));
    }

    public void SendEvent(byte code, Dictionary<byte, object> parameters)
    {
        this.Outgoing.Writer.TryWrite(PhotonWire.WriteMessage(true, code, 0, null, parameters));
    }

    public async Task WriteAsync()
    {
        try
        {
            while (await this.Outgoing.Reader.WaitToReadAsync())
            {
                string text;
                while (this.Outgoing.Reader.TryRead(out text))
                {
                    // Each message goes out as one JSON text frame built by PhotonWire; Photon's
                    // servers send operations and events over WebSocket as binary frames in
                    // Photon's own serialization.
                    await this.Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
        }
        catch (Exception)
        {
            // The connection is gone; the receive side ends the session.
        }
    }
}

public class PhotonApp
{
    // Operation codes.
    private const byte OpWebRpc = 219, OpGetRegions = 220, OpGetLobbyStats = 221, OpFindFriends = 222, OpJoinRandomGame = 225,
        OpJoinGame = 226, OpCreateGame = 227, OpLeaveLobby = 228, OpJoinLobby = 229, OpAuthenticate = 230,
        OpSetProperties = 252, OpRaiseEvent = 253, OpLeave = 254;
    // Event codes.
    private const byte EvLobbyStats = 224, EvAppStats = 226, EvGameListUpdate = 229, EvGameList = 230,
        EvPropertiesChanged = 253, EvLeave = 254, EvJoin = 255;
    // Parameter codes.
    private const byte PFriendsList = 1, PFriendsRooms = 2, PWebRpcReturnMessage = 206, PWebRpcReturnCode = 207,
        PWebRpcParameters = 208, PUriPath = 209, PRegion = 210, PLobbyStats = 211, PLobbyType = 212, PLobbyName = 213,
        PJoinMode = 215, PAuthParams = 216, PAuthType = 217, PMasterJoinInfo = 219, PSecret = 221, PGameList = 222,
        PMatchMakingType = 223, PUserId = 225, PMasterPeerCount = 227, PRoomCount = 228, PPeerCount = 229, PAddress = 230,
        PCheckUserOnJoin = 232, PIsInactive = 233, PPlayerTtl = 235, PEmptyRoomTtl = 236, PSuppressRoomEvents = 237,
        PExpectedUsers = 238, PPublishUserId = 239, PCleanupCacheOnLeave = 241, PCode = 244, PData = 245,
        PReceiverGroup = 246, PCache = 247, PGameProperties = 248, PPlayerProperties = 249, PProperties = 251,
        PActorList = 252, PTargetActorNr = 253, PActorNr = 254, PRoomName = 255;
    // Error codes.
    private const int ErrNotAllowed = -3, ErrInvalidOperation = -2, ErrInternal = -1, ErrInvalidAuthentication = 32767,
        ErrGameIdAlreadyExists = 32766, ErrGameFull = 32765, ErrGameClosed = 32764, ErrNoRandomMatchFound = 32760,
        ErrGameDoesNotExist = 32758, ErrCustomAuthenticationFailed = 32755, ErrFoundInactiveJoiner = 32749,
        ErrRejoinerNotFound = 32748, ErrFoundActiveJoiner = 32746;
    // Values of the options.
    private const byte JoinModeJoinOrRejoin = 2, JoinModeRejoinOnly = 3, AsyncRandomLobby = 3, RandomMatching = 2,
        CacheAdd = 4, CacheAddGlobal = 5, CacheRemove = 6, ReceiversAll = 1, ReceiversMasterClient = 2;

    private readonly object gate = new object();
    private readonly List<PhotonSession> sessions = new List<PhotonSession>();
    private readonly Dictionary<string, string> secrets = new Dictionary<string, string>();
    private readonly List<PhotonLobby> lobbies = new List<PhotonLobby>();
    private readonly List<PhotonRoom> rooms = new List<PhotonRoom>();
    private readonly Random random = new Random();
    private readonly string roomsFile;
    private readonly Timer timer;
    private bool dirty;
    private string lastAppStats;
    private string lastLobbyStats;

    public PhotonApp(string dataDir)
    {
        this.roomsFile = Path.Combine(dataDir, "photon-rooms.json");
        this.FindLobby(string.Empty, 0);
        this.Load();
        this.timer = new Timer(state => this.Tick(), null, 1000, 1000);
    }

    /// <summary>The game server's WebRPC functions: (user id, uri path, parameters) to result.
    /// Null answers each uri with ResultCode 0 and empty Data. Called under the Photon lock.</summary>
    public Func<string, string, object, PhotonWebRpcResult> WebRpcHandler;

    /// <summary>The game server's view of the events raised in rooms (room, sender, code, data). Called under the Photon lock.</summary>
    public Action<PhotonRoom, PhotonActor, byte, object> EventRaised;

    public async Task Accept(HttpContext context)
    {
        string phase = context.Request.Query["server"];
        if (!context.WebSockets.IsWebSocketRequest || (phase != "name" && phase != "master" && phase != "game"))
        {
            context.Response.StatusCode = 400;
            return;
        }
        WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        PhotonSession session = new PhotonSession(socket, phase, context.Request.Host.ToString());
        lock (this.gate)
        {
            this.sessions.Add(session);
        }
        Task writer = session.WriteAsync();
        try
        {
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    this.Receive(session, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                    message.SetLength(0);
                }
            }
        }
        catch (Exception)
        {
            // The client went away without closing.
        }
        lock (this.gate)
        {
            this.sessions.Remove(session);
            if (session.Room != null)
            {
                this.LeaveRoom(session, true);
            }
            this.UpdateStats(null);
        }
        session.Outgoing.Writer.TryComplete();
        await writer;
        try
        {
            if (socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>On the app's stopping: ends the connections (so that the app need not wait for them) and saves the rooms.</summary>
    public void Stop()
    {
        this.timer.Dispose();
        lock (this.gate)
        {
            foreach (PhotonSession session in this.sessions)
            {
                session.Socket.Abort();
            }
            try
            {
                this.Save();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Photon rooms not saved: {0}", e.Message);
            }
        }
    }

    private void Receive(PhotonSession session, string text)
    {
        JObject request = (JObject)PhotonWire.Parse(text);
        byte operationCode = (byte)request["op"];
        lock (this.gate)
        {
            try
            {
                this.Handle(session, operationCode, PhotonWire.ReadParameters(request["params"]));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Photon operation {0} failed: {1}", operationCode, e);
                session.Respond(operationCode, ErrInternal, e.Message, null);
            }
            this.UpdateStats(null);
        }
    }

    private void Handle(PhotonSession session, byte op, Dictionary<byte, object> p)
    {
        if (op == OpAuthenticate)
        {
            this.Authenticate(session, p);
            return;
        }
        if (session.Phase == "name" && op == OpGetRegions)
        {
            Dictionary<byte, object> regions = new Dictionary<byte, object>();
            // The answer lists one region, "eu", whose address is the host the client connected
            // to. Photon's name server lists the regions set up for the application, and each
            // region has its own master server address.
            regions[PRegion] = new string[] { "eu" };
            regions[PAddress] = new string[] { session.Host };
            session.Respond(op, 0, null, regions);
            return;
        }
        if (!session.Authenticated)
        {
            session.Respond(op, ErrNotAllowed, "Authenticate first.", null);
            return;
        }
        bool master = session.Phase == "master";
        bool inRoom = session.Phase == "game" && session.Room != null;
        switch (op)
        {
            case OpJoinLobby:
                if (master)
                {
                    session.Lobby = this.LobbyOf(p);
                    session.Respond(op, 0, null, null);
                    Dictionary<byte, object> list = new Dictionary<byte, object>();
                    list[PGameList] = this.GameList(session.Lobby);
                    session.SendEvent(EvGameList, list);
                    return;
                }
                break;
            case OpLeaveLobby:
                if (master)
                {
                    session.Lobby = null;
                    session.Respond(op, 0, null, null);
                    return;
                }
                break;
            case OpGetLobbyStats:
                if (master)
                {
                    session.Respond(op, 0, null, this.LobbyStats(this.AskedLobbies(p)));
                    return;
                }
                break;
            case OpFindFriends:
                if (master)
                {
                    this.FindFriends(session, p);
                    return;
                }
                break;
            case OpJoinRandomGame:
                if (master)
                {
                    this.JoinRandomGame(session, p);
                    return;
                }
                break;
            case OpCreateGame:
                if (master || (session.Phase == "game" && session.Room == null))
                {
                    this.CreateGame(session, p);
                    return;
                }
                break;
            case OpJoinGame:
                if (master || (session.Phase == "game" && session.Room == null))
                {
                    this.JoinGame(session, p);
                    return;
                }
                break;
            case OpLeave:
                if (inRoom)
                {
                    this.LeaveRoom(session, true.Equals(Get(p, PIsInactive)));
                    session.Respond(op, 0, null, null);
                    return;
                }
                break;
            case OpRaiseEvent:
                if (inRoom)
                {
                    this.RaiseEvent(session, p);
                    return;
                }
                break;
            case OpSetProperties:
                if (inRoom)
                {
                    this.SetProperties(session, p);
                    return;
                }
                break;
            case OpWebRpc:
                if (session.Phase != "name")
                {
                    this.WebRpc(session, p);
                    return;
                }
                break;
            default:
                session.Respond(op, ErrInvalidOperation, string.Format("Unknown operation {0}.", op), null);
                return;
        }
        session.Respond(op, ErrNotAllowed, string.Format("Operation {0} is not allowed on the {1} server now.", op, session.Phase), null);
    }

    private static object Get(Dictionary<byte, object> parameters, byte key)
    {
        object value;
        parameters.TryGetValue(key, out value);
        return value;
    }

    private static T Get<T>(Dictionary<byte, object> parameters, byte key, T fallback)
    {
        object value = Get(parameters, key);
        return value is T ? (T)value : fallback;
    }

    private void Authenticate(PhotonSession session, Dictionary<byte, object> p)
    {
        string secret = Get<string>(p, PSecret, null);
        string userId;
        if (secret != null)
        {
            if (!this.secrets.TryGetValue(secret, out userId))
            {
                session.Respond(OpAuthenticate, ErrInvalidAuthentication, "Unknown secret.", null);
                return;
            }
        }
        else
        {
            // Only custom authentication (type 0) is accepted here, and the token is checked in
            // process through PlayFabApi. Photon's custom authentication calls the HTTP provider
            // configured for the application. An application there may also allow other
            // authentication types or anonymous users.
            if (Get<byte>(p, PAuthType, byte.MaxValue) != 0)
            {
                session.Respond(OpAuthenticate, ErrInvalidAuthentication, "This application takes custom authentication only.", null);
                return;
            }
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string part in Get<string>(p, PAuthParams, string.Empty).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                if (equals > 0)
                {
                    query[Uri.UnescapeDataString(part.Substring(0, equals))] = Uri.UnescapeDataString(part.Substring(equals + 1));
                }
            }
            string username, token;
            query.TryGetValue("username", out username);
            query.TryGetValue("token", out token);
            if (username == null || token == null || !PlayFabApi.IsValidPhotonToken(username, token))
            {
                session.Respond(OpAuthenticate, ErrCustomAuthenticationFailed, "Custom authentication failed.", null);
                return;
            }
            userId = Get<string>(p, PUserId, username);
            secret = Guid.NewGuid().ToString("N");
            this.secrets[secret] = userId;
        }
        session.Authenticated = true;
        session.UserId = userId;
        session.Secret = secret;
        session.WantsLobbyStats = true.Equals(Get(p, PLobbyStats));
        Dictionary<byte, object> answer = new Dictionary<byte, object>();
        answer[PSecret] = secret;
        answer[PUserId] = userId;
        if (session.Phase == "name")
        {
            answer[PAddress] = session.Host;
        }
        session.Respond(OpAuthenticate, 0, null, answer);
        if (session.Phase == "master")
        {
            this.UpdateStats(session);
        }
    }

    private PhotonLobby FindLobby(string name, byte type)
    {
        PhotonLobby lobby = this.lobbies.FirstOrDefault(l => l.Name == name && l.Type == type);
        if (lobby == null)
        {
            lobby = new PhotonLobby();
            lobby.Name = name;
            lobby.Type = type;
            this.lobbies.Add(lobby);
        }
        return lobby;
    }

    private PhotonLobby LobbyOf(Dictionary<byte, object> p)
    {
        return this.FindLobby(Get<string>(p, PLobbyName, string.Empty), Get<byte>(p, PLobbyType, 0));
    }

    private PhotonLobby LobbyOf(PhotonRoom room)
    {
        return this.FindLobby(room.LobbyName, room.LobbyType);
    }

    private PhotonRoom FindRoom(string name)
    {
        return this.rooms.FirstOrDefault(r => r.Name == name);
    }

    /// <summary>Whether the room is in its lobby's list: live, or kept in an asynchronous random lobby.</summary>
    private bool Listed(PhotonRoom room)
    {
        return this.rooms.Contains(room) && room.IsVisible && (room.Live || room.LobbyType == AsyncRandomLobby);
    }

    private PhotonHashtable GameList(PhotonLobby lobby)
    {
        PhotonHashtable list = new PhotonHashtable();
        foreach (PhotonRoom room in this.rooms)
        {
            if (this.LobbyOf(room) == lobby && this.Listed(room))
            {
                list[room.Name] = room.ListedProperties();
            }
        }
        return list;
    }

    private List<PhotonLobby> AskedLobbies(Dictionary<byte, object> p)
    {
        string[] names = Get(p, PLobbyName) as string[];
        byte[] types = Get(p, PLobbyType) as byte[];
        if (names == null)
        {
            return this.lobbies.ToList();
        }
        List<PhotonLobby> asked = new List<PhotonLobby>();
        for (int i = 0; i < names.Length; i++)
        {
            asked.Add(this.FindLobby(names[i] ?? string.Empty, types != null && i < types.Length ? types[i] : (byte)0));
        }
        return asked;
    }

    private Dictionary<byte, object> LobbyStats(List<PhotonLobby> asked)
    {
        Dictionary<byte, object> stats = new Dictionary<byte, object>();
        stats[PLobbyName] = asked.Select(l => l.Name).ToArray();
        stats[PLobbyType] = asked.Select(l => l.Type).ToArray();
        stats[PPeerCount] = asked.Select(l => this.rooms.Where(r => this.LobbyOf(r) == l).Sum(r => r.ActiveActors.Count())
            + this.sessions.Count(s => s.Phase == "master" && s.Lobby == l)).ToArray();
        stats[PRoomCount] = asked.Select(l => this.rooms.Count(r => this.LobbyOf(r) == l && this.Listed(r))).ToArray();
        return stats;
    }

    private Dictionary<byte, object> AppStats()
    {
        Dictionary<byte, object> stats = new Dictionary<byte, object>();
        stats[PRoomCount] = this.rooms.Count(r => r.Live);
        stats[PPeerCount] = this.rooms.Sum(r => r.ActiveActors.Count());
        stats[PMasterPeerCount] = this.sessions.Count(s => s.Phase == "master" && s.Authenticated);
        return stats;
    }

    /// <summary>Sends the app (and asked lobby) statistics to the master clients when they changed, and to the newcomer.</summary>
    private void UpdateStats(PhotonSession newcomer)
    {
        Dictionary<byte, object> app = this.AppStats();
        Dictionary<byte, object> lobby = this.LobbyStats(this.lobbies);
        string appText = PhotonWire.WriteParameters(app).ToString(Formatting.None);
        string lobbyText = PhotonWire.WriteParameters(lobby).ToString(Formatting.None);
        bool appChanged = appText != this.lastAppStats;
        bool lobbyChanged = lobbyText != this.lastLobbyStats;
        this.lastAppStats = appText;
        this.lastLobbyStats = lobbyText;
        foreach (PhotonSession session in this.sessions.Where(s => s.Phase == "master" && s.Authenticated))
        {
            if (appChanged || session == newcomer)
            {
                session.SendEvent(EvAppStats, app);
            }
            if (session.WantsLobbyStats && (lobbyChanged || session == newcomer))
            {
                session.SendEvent(EvLobbyStats, lobby);
            }
        }
    }

    /// <summary>Tells the clients in the room's lobby how the room is listed now, and marks the rooms for saving.</summary>
    private void RoomChanged(PhotonRoom room)
    {
        this.dirty = true;
        PhotonLobby lobby = this.LobbyOf(room);
        PhotonHashtable entry = new PhotonHashtable();
        if (this.Listed(room))
        {
            entry[room.Name] = room.ListedProperties();
        }
        else
        {
            PhotonHashtable removed = new PhotonHashtable();
            removed[PhotonRoom.RemovedKey] = true;
            entry[room.Name] = removed;
        }
        Dictionary<byte, object> update = new Dictionary<byte, object>();
        update[PGameList] = entry;
        foreach (PhotonSession session in this.sessions.Where(s => s.Phase == "master" && s.Lobby == lobby))
        {
            session.SendEvent(EvGameListUpdate, update);
        }
    }

    private void FindFriends(PhotonSession session, Dictionary<byte, object> p)
    {
        string[] users = Get(p, PFriendsList) as string[] ?? new string[0];
        Dictionary<byte, object> answer = new Dictionary<byte, object>();
        answer[PFriendsList] = users.Select(u => this.sessions.Any(s => s.Authenticated && s.UserId == u)).ToArray();
        answer[PFriendsRooms] = users.Select(u => this.rooms.Where(r => r.ActiveActors.Any(a => a.UserId == u)).Select(r => r.Name).FirstOrDefault() ?? string.Empty).ToArray();
        session.Respond(OpFindFriends, 0, null, answer);
    }

    /// <summary>0 when the user may enter the room (existing is then the inactive actor to return as), else the error code.</summary>
    private int CheckJoin(PhotonRoom room, string userId, byte joinMode, out PhotonActor existing)
    {
        existing = room.FindUser(userId);
        if (existing != null)
        {
            if (!existing.Inactive)
            {
                return ErrFoundActiveJoiner;
            }
            return joinMode == JoinModeRejoinOnly || joinMode == JoinModeJoinOrRejoin ? 0 : ErrFoundInactiveJoiner;
        }
        if (joinMode == JoinModeRejoinOnly)
        {
            return ErrRejoinerNotFound;
        }
        if (!room.IsOpen)
        {
            return ErrGameClosed;
        }
        int reserved = room.ExpectedUsers == null ? 0 : room.ExpectedUsers.Count(u => u != userId && room.FindUser(u) == null);
        if (room.MaxPlayers > 0 && room.Actors.Count + reserved >= room.MaxPlayers)
        {
            return ErrGameFull;
        }
        return 0;
    }

    private static string ErrorText(int code)
    {
        switch (code)
        {
            case ErrFoundActiveJoiner: return "The user is active in the room.";
            case ErrFoundInactiveJoiner: return "The user is inactive in the room: rejoin.";
            case ErrRejoinerNotFound: return "The user is not in the room.";
            case ErrGameClosed: return "Game closed.";
            case ErrGameFull: return "Game full.";
        }
        return null;
    }

    /// <summary>The master server's answer to entering a room: go to the game server with the secret.</summary>
    private void SendToGameServer(PhotonSession session, byte op, string roomName)
    {
        Dictionary<byte, object> answer = new Dictionary<byte, object>();
        answer[PRoomName] = roomName;
        answer[PAddress] = session.Host;
        answer[PSecret] = session.Secret;
        answer[PMasterJoinInfo] = (byte)0;
        session.Respond(op, 0, null, answer);
    }

    private void CreateGame(PhotonSession session, Dictionary<byte, object> p)
    {
        string name = Get<string>(p, PRoomName, null) ?? Guid.NewGuid().ToString();
        if (this.FindRoom(name) != null)
        {
            session.Respond(OpCreateGame, ErrGameIdAlreadyExists, "A game with this name exists.", null);
            return;
        }
        if (session.Phase == "master")
        {
            this.SendToGameServer(session, OpCreateGame, name);
            return;
        }
        PhotonLobby lobby = this.LobbyOf(p);
        PhotonRoom room = new PhotonRoom();
        room.Name = name;
        room.LobbyName = lobby.Name;
        room.LobbyType = lobby.Type;
        PhotonHashtable properties = Get(p, PGameProperties) as PhotonHashtable;
        if (properties != null)
        {
            room.SetProperties(properties);
        }
        room.ExpectedUsers = Get(p, PExpectedUsers) as string[];
        room.PlayerTtl = Get<int>(p, PPlayerTtl, 0);
        room.EmptyRoomTtl = Get<int>(p, PEmptyRoomTtl, 0);
        room.CheckUserOnJoin = Get<bool>(p, PCheckUserOnJoin, false);
        room.CleanupCacheOnLeave = Get<bool>(p, PCleanupCacheOnLeave, true);
        room.SuppressRoomEvents = Get<bool>(p, PSuppressRoomEvents, false);
        room.PublishUserId = Get<bool>(p, PPublishUserId, false);
        this.rooms.Add(room);
        this.EnterRoom(session, room, null, p, OpCreateGame);
    }

    private void JoinGame(PhotonSession session, Dictionary<byte, object> p)
    {
        string name = Get<string>(p, PRoomName, null);
        PhotonRoom room = this.FindRoom(name);
        if (room == null)
        {
            session.Respond(OpJoinGame, ErrGameDoesNotExist, "Game does not exist.", null);
            return;
        }
        PhotonActor existing;
        int error = this.CheckJoin(room, session.UserId, Get<byte>(p, PJoinMode, 0), out existing);
        if (error != 0)
        {
            session.Respond(OpJoinGame, error, ErrorText(error), null);
            return;
        }
        if (session.Phase == "master")
        {
            this.SendToGameServer(session, OpJoinGame, name);
            return;
        }
        this.EnterRoom(session, room, existing, p, OpJoinGame);
    }

    private void JoinRandomGame(PhotonSession session, Dictionary<byte, object> p)
    {
        PhotonLobby lobby = this.LobbyOf(p);
        PhotonHashtable expected = Get(p, PGameProperties) as PhotonHashtable ?? new PhotonHashtable();
        PhotonActor existing;
        // Matching compares only the expected game properties for equality. A SQL filter sent for
        // a SQL lobby is not read, whereas Photon applies that filter to rooms in lobbies of the
        // SqlLobby type.
        List<PhotonRoom> candidates = this.rooms.Where(r => this.LobbyOf(r) == lobby && this.Listed(r) && r.IsOpen
            && this.CheckJoin(r, session.UserId, 0, out existing) == 0
            && expected.All(e => r.GameProperties().ContainsKey(e.Key) && PhotonWire.Same(r.GameProperties()[e.Key], e.Value))).ToList();
        if (candidates.Count == 0)
        {
            session.Respond(OpJoinRandomGame, ErrNoRandomMatchFound, "No match found.", null);
            return;
        }
        // Every matchmaking mode other than RandomMatching takes the first candidate in room
        // order. SerialMatching therefore acts like FillRoom here, while Photon's SerialMatching
        // hands joiners to the candidate rooms in turn.
        PhotonRoom room = Get<byte>(p, PMatchMakingType, 0) == RandomMatching ? candidates[this.random.Next(candidates.Count)] : candidates[0];
        this.SendToGameServer(session, OpJoinRandomGame, room.Name);
    }

    /// <summary>Puts the session's user in the room (as a new actor, or back as the inactive one), answers, tells the others and sends the cached events.</summary>
    private void EnterRoom(PhotonSession session, PhotonRoom room, PhotonActor actor, Dictionary<byte, object> p, byte op)
    {
        if (actor == null)
        {
            actor = new PhotonActor();
            actor.Nr = room.NextActorNr++;
            actor.UserId = session.UserId;
            if (room.PublishUserId)
            {
                actor.Properties[PhotonRoom.ActorUserIdKey] = session.UserId;
            }
            room.Actors.Add(actor);
        }
        PhotonHashtable playerProperties = Get(p, PPlayerProperties) as PhotonHashtable;
        if (playerProperties != null)
        {
            foreach (KeyValuePair<object, object> pair in playerProperties)
            {
                actor.Properties[pair.Key] = pair.Value;
            }
        }
        actor.Inactive = false;
        actor.Session = session;
        session.Room = room;
        session.Actor = actor;
        room.Live = true;
        room.EmptySince = null;
        Dictionary<byte, object> answer = new Dictionary<byte, object>();
        answer[PActorNr] = actor.Nr;
        answer[PGameProperties] = room.GameProperties();
        answer[PPlayerProperties] = room.ActorProperties();
        answer[PActorList] = room.ActorNumbers();
        session.Respond(op, 0, null, answer);
        if (!room.SuppressRoomEvents)
        {
            Dictionary<byte, object> join = new Dictionary<byte, object>();
            join[PActorNr] = actor.Nr;
            join[PActorList] = room.ActorNumbers();
            join[PPlayerProperties] = actor.Properties;
            foreach (PhotonActor other in room.ActiveActors)
            {
                other.Session.SendEvent(EvJoin, join);
            }
        }
        foreach (PhotonCachedEvent cached in room.Cache)
        {
            session.SendEvent(cached.Code, EventParameters(cached.ActorNr, cached.Data));
        }
        this.RoomChanged(room);
    }

    private static Dictionary<byte, object> EventParameters(int actorNr, object data)
    {
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        if (actorNr != 0)
        {
            parameters[PActorNr] = actorNr;
        }
        if (data != null)
        {
            parameters[PData] = data;
        }
        return parameters;
    }

    private void LeaveRoom(PhotonSession session, bool becomeInactive)
    {
        PhotonRoom room = session.Room;
        PhotonActor actor = session.Actor;
        session.Room = null;
        session.Actor = null;
        actor.Session = null;
        bool inactive = becomeInactive && room.PlayerTtl != 0;
        if (inactive)
        {
            actor.Inactive = true;
            actor.InactiveSince = DateTime.UtcNow;
        }
        else
        {
            this.RemoveActor(room, actor);
        }
        this.SendLeave(room, actor, inactive);
        if (!room.ActiveActors.Any())
        {
            room.EmptySince = DateTime.UtcNow;
        }
        this.RoomChanged(room);
    }

    private void RemoveActor(PhotonRoom room, PhotonActor actor)
    {
        room.Actors.Remove(actor);
        if (room.CleanupCacheOnLeave)
        {
            room.Cache.RemoveAll(e => e.ActorNr == actor.Nr);
        }
    }

    private void SendLeave(PhotonRoom room, PhotonActor actor, bool inactive)
    {
        if (room.SuppressRoomEvents)
        {
            return;
        }
        Dictionary<byte, object> leave = new Dictionary<byte, object>();
        leave[PActorNr] = actor.Nr;
        leave[PIsInactive] = inactive;
        leave[PActorList] = room.ActorNumbers();
        foreach (PhotonActor other in room.ActiveActors)
        {
            other.Session.SendEvent(EvLeave, leave);
        }
    }

    private void RaiseEvent(PhotonSession session, Dictionary<byte, object> p)
    {
        PhotonRoom room = session.Room;
        byte code = Get<byte>(p, PCode, 0);
        object data = Get(p, PData);
        byte cache = Get<byte>(p, PCache, 0);
        int[] targets = Get(p, PActorList) as int[];
        if (cache == CacheRemove)
        {
            room.Cache.RemoveAll(e => (code == 0 || e.Code == code) && (targets == null || targets.Contains(e.ActorNr)) && (data == null || Contains(e.Data, data)));
            this.dirty = true;
            return;
        }
        if (this.EventRaised != null)
        {
            this.EventRaised(room, session.Actor, code, data);
        }
        if (cache == CacheAdd || cache == CacheAddGlobal)
        {
            PhotonCachedEvent cached = new PhotonCachedEvent();
            cached.Code = code;
            cached.ActorNr = cache == CacheAdd ? session.Actor.Nr : 0;
            cached.Data = data;
            room.Cache.Add(cached);
            this.dirty = true;
        }
        IEnumerable<PhotonActor> receivers;
        if (targets != null)
        {
            receivers = room.ActiveActors.Where(a => targets.Contains(a.Nr));
        }
        else
        {
            switch (Get<byte>(p, PReceiverGroup, 0))
            {
                case ReceiversAll:
                    receivers = room.ActiveActors;
                    break;
                case ReceiversMasterClient:
                    // The master client here is the active actor with the lowest number, whatever
                    // the room's properties hold. Photon keeps the master client as room state,
                    // and a client can change it by setting the room's properties, so the two can
                    // differ.
                    receivers = room.ActiveActors.OrderBy(a => a.Nr).Take(1);
                    break;
                default:
                    receivers = room.ActiveActors.Where(a => a != session.Actor);
                    break;
            }
        }
        Dictionary<byte, object> parameters = EventParameters(session.Actor.Nr, data);
        foreach (PhotonActor receiver in receivers.ToList())
        {
            receiver.Session.SendEvent(code, parameters);
        }
    }

    /// <summary>Whether cached content matches a removal filter: a Hashtable filter matches content having each of its entries.</summary>
    private static bool Contains(object content, object filter)
    {
        PhotonHashtable table = content as PhotonHashtable;
        PhotonHashtable wanted = filter as PhotonHashtable;
        if (table == null || wanted == null)
        {
            return PhotonWire.Same(content, filter);
        }
        object value;
        return wanted.All(e => table.TryGetValue(e.Key, out value) && PhotonWire.Same(value, e.Value));
    }

    private void SetProperties(PhotonSession session, Dictionary<byte, object> p)
    {
        PhotonRoom room = session.Room;
        // Properties are applied without any expected-value (check-and-swap) condition and without
        // the broadcast or web-forward options Photon's SetProperties accepts. The change is
        // always taken and sent to the other active actors.
        PhotonHashtable properties = Get(p, PProperties) as PhotonHashtable ?? new PhotonHashtable();
        int target = Get<int>(p, PActorNr, 0);
        if (target > 0)
        {
            PhotonActor actor = room.FindActor(target);
            if (actor == null)
            {
                session.Respond(OpSetProperties, ErrNotAllowed, "No such actor.", null);
                return;
            }
            foreach (KeyValuePair<object, object> pair in properties)
            {
                actor.Properties[pair.Key] = pair.Value;
            }
        }
        else
        {
            room.SetProperties(properties);
        }
        session.Respond(OpSetProperties, 0, null, null);
        Dictionary<byte, object> changed = new Dictionary<byte, object>();
        changed[PTargetActorNr] = target;
        changed[PProperties] = properties;
        changed[PActorNr] = session.Actor.Nr;
        foreach (PhotonActor other in room.ActiveActors.Where(a => a != session.Actor))
        {
            other.Session.SendEvent(EvPropertiesChanged, changed);
        }
        this.RoomChanged(room);
    }

    private void WebRpc(PhotonSession session, Dictionary<byte, object> p)
    {
        string uriPath = Get<string>(p, PUriPath, null);
        // The in-process WebRpcHandler answers the call, or a default result with ResultCode 0
        // when no handler is set. Photon instead forwards a WebRPC as an HTTP request to the base
        // URL configured for the application and relays that service's answer.
        PhotonWebRpcResult result = this.WebRpcHandler != null ? this.WebRpcHandler(session.UserId, uriPath, Get(p, PWebRpcParameters)) : new PhotonWebRpcResult();
        Dictionary<byte, object> answer = new Dictionary<byte, object>();
        answer[PUriPath] = uriPath;
        answer[PWebRpcReturnCode] = (byte)result.ResultCode;
        answer[PWebRpcParameters] = result.Data ?? new Dictionary<string, object>();
        if (result.Message != null)
        {
            answer[PWebRpcReturnMessage] = result.Message;
        }
        session.Respond(OpWebRpc, 0, null, answer);
    }

    /// <summary>Each second: inactive actors past the player TTL leave; rooms without an active actor past EmptyRoomTtl close (kept for their inactive actors) or go.</summary>
    private void Tick()
    {
        lock (this.gate)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                foreach (PhotonRoom room in this.rooms.ToList())
                {
                    foreach (PhotonActor actor in room.Actors.Where(a => a.Inactive && room.PlayerTtl > 0 && (now - a.InactiveSince).TotalMilliseconds > room.PlayerTtl).ToList())
                    {
                        this.RemoveActor(room, actor);
                        this.SendLeave(room, actor, false);
                        this.RoomChanged(room);
                    }
                    if (room.ActiveActors.Any())
                    {
                        continue;
                    }
                    if (room.Live && room.EmptySince.HasValue && (now - room.EmptySince.Value).TotalMilliseconds >= room.EmptyRoomTtl)
                    {
                        room.Live = false;
                        this.RoomChanged(room);
                    }
                    if (!room.Live && room.Actors.Count == 0)
                    {
                        this.rooms.Remove(room);
                        this.RoomChanged(room);
                    }
                }
                this.UpdateStats(null);
                if (this.dirty)
                {
                    this.Save();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Photon tick failed: {0}", e);
            }
        }
    }

    private void Save()
    {
        JArray saved = new JArray();
        foreach (PhotonRoom room in this.rooms.Where(r => r.Actors.Count > 0))
        {
            saved.Add(room.ToJson());
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.roomsFile)));
        File.WriteAllText(this.roomsFile + ".tmp", saved.ToString(Formatting.Indented));
        File.Move(this.roomsFile + ".tmp", this.roomsFile, true);
        this.dirty = false;
    }

    private void Load()
    {
        if (!File.Exists(this.roomsFile))
        {
            return;
        }
        foreach (JObject item in (JArray)PhotonWire.Parse(File.ReadAllText(this.roomsFile)))
        {
            PhotonRoom room = PhotonRoom.FromJson(item, DateTime.UtcNow);
            this.rooms.Add(room);
            this.LobbyOf(room);
        }
    }
}
