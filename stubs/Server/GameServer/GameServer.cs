// Stand-in for the game's own server functions (its CloudScript functions and Photon WebRPCs):
// pollData, onLogin, findMatch, resign, fixRound and deleteGames, answering in the shape that the
// game's DataManager reads. Each online game is kept as the events raised in its Photon room (or
// sent by a device through polling); a poll answers a device the games it lacks ("n"), the other
// player's events it has not seen ("u"), the acknowledgements of the events it sent ("a") and the
// games the server no longer has ("o"). Games are saved to games.json in the data folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace StandInServer;

public class GameServer
{
    // The game's event codes and game states, as its client numbers them.
    private const int InitGame = 1, JoinGame = 2, EndOfTurn = 3, EndOfRound = 4, NewRound = 5, EndOfGame = 6, WordukenUsed = 7, Resign = 8;
    private const int UnmatchedPlaying = 1, UnmatchedWaiting = 2, Playing = 3, P1Waiting = 4, P2Waiting = 5, Blocked = 6, P1Resigned = 7,
        P1Canceled = 9, P2Rejected = 10, EndedDraw = 12;
    // The game's web error codes.
    private const int UnknownError = 1, GameNotFound = 2;

    private static readonly Dictionary<PlayFabStore, GameServer> ByStore = new Dictionary<PlayFabStore, GameServer>();

    private readonly object gate = new object();
    private readonly PlayFabStore store;
    private readonly string file;
    private readonly Dictionary<string, Game> games = new Dictionary<string, Game>();

    private class GameEvent
    {
        public int Player;
        public int Code;
        public int Filter;
        [JsonIgnore]
        public Dictionary<string, object> Data;
    }

    private class Game
    {
        public string Id;
        public string Created;
        public int Language;
        public string[] Players = new string[2];
        public bool Joined;
        public List<GameEvent> Events = new List<GameEvent>();
        public HashSet<string> DeletedBy = new HashSet<string>();
        [JsonIgnore]
        public PhotonRoom Room;

        /// <summary>The game type's and language's names, the last parts of the id.</summary>
        public string IdPart(int fromEnd)
        {
            string[] parts = this.Id.Split('-');
            return parts.Length > fromEnd ? parts[parts.Length - 1 - fromEnd] : string.Empty;
        }
    }

    private GameServer(PlayFabStore store, string dataDir)
    {
        this.store = store;
        this.file = Path.Combine(dataDir, "games.json");
        if (File.Exists(this.file))
        {
            foreach (JObject item in JArray.Parse(File.ReadAllText(this.file)))
            {
                Game game = item.ToObject<Game>();
                for (int i = 0; i < game.Events.Count; i++)
                {
                    game.Events[i].Data = (Dictionary<string, object>)PhotonWire.Read(item["Events"][i]["Data"]);
                }
                this.games[game.Id] = game;
            }
        }
    }

    /// <summary>Serves the functions through the PlayFab part's CloudScript and the Photon part's WebRPC, and follows the rooms' events.</summary>
    public static GameServer Map(WebApplication app, PhotonApp photon, PlayFabApi playFab, string dataDir)
    {
        GameServer server = new GameServer(playFab.Store, dataDir);
        lock (ByStore)
        {
            ByStore[playFab.Store] = server;
            foreach (string name in new[] { "pollData", "onLogin", "findMatch", "resign", "fixRound", "deleteGames" })
            {
                string function = name;
                if (!PlayFabApi.CloudScriptFunctions.ContainsKey(function))
                {
                    PlayFabApi.CloudScriptFunctions.Add(function, (s, player, parameter) => CloudScript(s, player, function, parameter));
                }
            }
        }
        app.Lifetime.ApplicationStopped.Register(() =>
        {
            lock (ByStore)
            {
                ByStore.Remove(playFab.Store);
            }
        });
        photon.WebRpcHandler = server.WebRpc;
        photon.EventRaised = server.OnRoomEvent;
        return server;
    }

    private static JToken CloudScript(PlayFabStore store, PlayerRecord player, string function, JToken parameter)
    {
        GameServer server;
        lock (ByStore)
        {
            server = ByStore[store];
        }
        int code;
        string message;
        Dictionary<string, object> data = server.Call(player.PlayFabId, function, Plain(parameter) as IDictionary<string, object>, out code, out message);
        if (code != 0)
        {
            throw new InvalidOperationException(message);
        }
        return JToken.FromObject(new Dictionary<string, object> { { "Data", data } });
    }

    private PhotonWebRpcResult WebRpc(string userId, string uriPath, object parameters)
    {
        PhotonWebRpcResult result = new PhotonWebRpcResult();
        lock (this.store)
        {
            result.Data = this.Call(userId, uriPath, Plain(parameters) as IDictionary<string, object>, out result.ResultCode, out result.Message);
        }
        return result;
    }

    /// <summary>Photon Hashtables and JSON become Dictionary&lt;string, object&gt;, JSON arrays object[]; other values stay.</summary>
    private static object Plain(object value)
    {
        JToken token = value as JToken;
        if (token != null)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    return token.Select(t => Plain(t)).ToArray();
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
        IDictionary dictionary = value as IDictionary;
        if (dictionary != null)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in dictionary)
            {
                result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Plain(entry.Value);
            }
            return result;
        }
        object[] array = value as object[];
        return array != null ? array.Select(Plain).ToArray() : value;
    }

    private static object Get(IDictionary<string, object> data, string key)
    {
        object value = null;
        if (data != null)
        {
            data.TryGetValue(key, out value);
        }
        return value;
    }

    private static int Int(object value)
    {
        return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private Dictionary<string, object> Call(string userId, string function, IDictionary<string, object> p, out int code, out string message)
    {
        code = 0;
        message = null;
        Dictionary<string, object> data = new Dictionary<string, object>();
        lock (this.gate)
        {
            Game game = this.Find(Get(p, "GameId") as string);
            int player = game == null ? 0 : Array.IndexOf(game.Players, userId) + 1;
            switch (function)
            {
                case "pollData":
                case "onLogin":
                    return this.Poll(userId, Get(p, "g") as IDictionary<string, object>);
                case "findMatch":
                    object language = Get(p, "l");
                    game = this.games.Values.FirstOrDefault(g => g.IdPart(0) == "Random" && !g.Joined && g.Players[0] != userId && State(g) < P1Resigned
                        && (language is string ? g.IdPart(1) == (string)language : g.Language == Int(language)) && g.Room != null && g.Room.IsOpen);
                    if (game != null)
                    {
                        data["GameId"] = game.Id;
                    }
                    return data;
                case "resign":
                case "fixRound":
                    if (player == 0)
                    {
                        code = GameNotFound;
                        message = "Game not found";
                        return data;
                    }
                    GameEvent recorded = this.Record(game, player, function == "resign" ? Resign : NewRound, Get(p, "Data"), userId);
                    data["GameId"] = game.Id;
                    if (function == "fixRound")
                    {
                        data["r"] = recorded.Filter;
                    }
                    return data;
                case "deleteGames":
                    foreach (string id in (Get(p, "g") as IEnumerable ?? new object[0]).OfType<string>())
                    {
                        game = this.Find(id);
                        if (game != null && game.Players.Contains(userId))
                        {
                            game.DeletedBy.Add(userId);
                            if (game.Players.All(u => u == null || game.DeletedBy.Contains(u)))
                            {
                                this.games.Remove(id);
                            }
                        }
                    }
                    this.Save();
                    return data;
            }
        }
        code = UnknownError;
        message = "Unknown function " + function;
        return data;
    }

    private Game Find(string gameId)
    {
        Game game;
        return gameId != null && this.games.TryGetValue(gameId, out game) ? game : null;
    }

    /// <summary>An event raised in a room: the game's own events are recorded with the sender's player number.</summary>
    private void OnRoomEvent(PhotonRoom room, PhotonActor actor, byte code, object data)
    {
        if (code < InitGame || code > Resign)
        {
            return;
        }
        lock (this.store)
        {
            lock (this.gate)
            {
                Game game = this.Find(room.Name);
                if (game == null && code == InitGame)
                {
                    game = new Game { Id = room.Name };
                    this.games[room.Name] = game;
                }
                if (game == null)
                {
                    return;
                }
                game.Room = room;
                int player = Array.IndexOf(game.Players, actor.UserId) + 1;
                this.Record(game, player > 0 ? player : (code == JoinGame ? 2 : actor.Nr), code, Plain(data), actor.UserId);
            }
        }
    }

    /// <summary>Adds an event to the game unless it has it already; the filter is the one the device acknowledges it by.</summary>
    private GameEvent Record(Game game, int player, int code, object value, string userId)
    {
        Dictionary<string, object> data = value as Dictionary<string, object> ?? new Dictionary<string, object>();
        int filter = 0;
        switch (code)
        {
            case InitGame:
                if (game.Created == null)
                {
                    game.Players[0] = userId;
                    game.Players[1] = Get(data, "OpponentId") as string;
                    game.Language = Int(Get(data, "l"));
                    game.Created = Get(data, "ts") as string;
                }
                break;
            case JoinGame:
                game.Players[1] = userId;
                game.Joined = true;
                // A join sent by polling carries only the wordukens.
                if (!data.ContainsKey("id"))
                {
                    data["id"] = userId;
                    data["ts"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                }
                PlayerRecord record = this.store.Get(userId);
                data["n"] = record == null || string.IsNullOrEmpty(record.DisplayName) ? "OPPONENT" : record.DisplayName;
                break;
            case EndOfTurn:
            case EndOfGame:
                filter = Int(Get(data, "t"));
                break;
            case EndOfRound:
                filter = Int(Get(Get(data, "r") as IDictionary<string, object>, "r"));
                break;
            case NewRound:
                filter = Int(Get(data, "r"));
                break;
            case WordukenUsed:
                filter = Int(Get(data, "wi"));
                break;
        }
        GameEvent known = game.Events.FirstOrDefault(e => e.Player == player && e.Code == code && e.Filter == filter);
        if (known != null)
        {
            return known;
        }
        GameEvent recorded = new GameEvent { Player = player, Code = code, Filter = filter, Data = data };
        game.Events.Add(recorded);
        this.Save();
        return recorded;
    }

    private Dictionary<string, object> Poll(string userId, IDictionary<string, object> known)
    {
        known = known ?? new Dictionary<string, object>();
        List<object> old = new List<object>();
        Dictionary<string, object> added = new Dictionary<string, object>();
        Dictionary<string, object> acks = new Dictionary<string, object>();
        Dictionary<string, object> updated = new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> entry in known)
        {
            Game game = this.Find(entry.Key);
            int player = game == null ? 0 : Array.IndexOf(game.Players, userId) + 1;
            if (player == 0 || game.DeletedBy.Contains(userId))
            {
                old.Add(entry.Key);
                continue;
            }
            IDictionary<string, object> device = entry.Value as IDictionary<string, object>;
            List<object> gameAcks = new List<object>();
            foreach (IDictionary<string, object> sent in (Get(device, "e") as IEnumerable ?? new object[0]).OfType<IDictionary<string, object>>())
            {
                GameEvent recorded = this.Record(game, player, Int(Get(sent, "EvCode")), Get(sent, "Data"), userId);
                gameAcks.Add(new object[] { true, recorded.Code, recorded.Filter });
            }
            if (gameAcks.Count > 0)
            {
                acks[game.Id] = gameAcks.ToArray();
            }
            int turn = Int(Get(device, "t")), state = Int(Get(device, "s"));
            object[] missing = game.Events.Where(e => e.Player != player && Missing(e, turn, state))
                .Select(e => (object)new object[] { e.Player, e.Code, e.Data }).ToArray();
            if (missing.Length > 0)
            {
                updated[game.Id] = new Dictionary<string, object> { { "e", missing } };
            }
        }
        foreach (Game game in this.games.Values)
        {
            int player = Array.IndexOf(game.Players, userId) + 1;
            if (player > 0 && !known.ContainsKey(game.Id) && !game.DeletedBy.Contains(userId) && State(game) < P1Resigned && game.Created != null)
            {
                added[game.Id] = this.Describe(game, player);
            }
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        if (old.Count > 0)
        {
            data["o"] = old.ToArray();
        }
        if (added.Count > 0)
        {
            data["n"] = added;
        }
        if (acks.Count > 0)
        {
            data["a"] = acks;
        }
        if (updated.Count > 0)
        {
            data["u"] = updated;
        }
        return data;
    }

    /// <summary>Whether a device at that turn and state has not seen the other player's event.</summary>
    private static bool Missing(GameEvent e, int turn, int state)
    {
        switch (e.Code)
        {
            case JoinGame:
                return state == UnmatchedPlaying || state == UnmatchedWaiting;
            case EndOfTurn:
            case EndOfGame:
                return e.Filter > turn;
            case EndOfRound:
                return Int(Get(Get(e.Data, "m") as IDictionary<string, object>, "t")) > turn;
            case NewRound:
                return state == Blocked && e.Filter * 3 == turn;
            case Resign:
                return state >= UnmatchedPlaying && state <= Blocked;
        }
        return false;
    }

    /// <summary>The moves of the game: (player, move) in the order they were made.</summary>
    private static IEnumerable<KeyValuePair<int, Dictionary<string, object>>> Moves(Game game)
    {
        foreach (GameEvent e in game.Events)
        {
            if (e.Code == EndOfTurn || e.Code == EndOfGame)
            {
                yield return new KeyValuePair<int, Dictionary<string, object>>(e.Player, e.Data);
            }
            else if (e.Code == EndOfRound)
            {
                yield return new KeyValuePair<int, Dictionary<string, object>>(e.Player, Get(e.Data, "m") as Dictionary<string, object>);
            }
        }
    }

    /// <summary>The rounds' data by round number: round 0 from the game's start, the others as a device sent them.</summary>
    private static SortedDictionary<int, Dictionary<string, object>> Rounds(Game game)
    {
        SortedDictionary<int, Dictionary<string, object>> rounds = new SortedDictionary<int, Dictionary<string, object>>();
        foreach (GameEvent e in game.Events)
        {
            Dictionary<string, object> round = e.Code == InitGame || e.Code == EndOfRound ? Get(e.Data, "r") as Dictionary<string, object>
                : e.Code == NewRound ? e.Data : null;
            if (round != null && !rounds.ContainsKey(e.Code == InitGame ? 0 : Int(Get(round, "r"))))
            {
                rounds[e.Code == InitGame ? 0 : Int(Get(round, "r"))] = round;
            }
        }
        return rounds;
    }

    /// <summary>The game's state from its events, as the devices work it out.</summary>
    private static int State(Game game)
    {
        GameEvent resign = game.Events.FirstOrDefault(e => e.Code == Resign);
        if (resign != null)
        {
            return (game.Joined ? P1Resigned : P1Canceled) - 1 + resign.Player;
        }
        List<KeyValuePair<int, Dictionary<string, object>>> moves = Moves(game).ToList();
        int turn = moves.Sum(m => m.Key);
        if (!game.Joined)
        {
            return turn == 0 ? UnmatchedPlaying : UnmatchedWaiting;
        }
        if (turn >= 15)
        {
            return EndedDraw;
        }
        int round = Rounds(game).Keys.Max();
        int[] moved = moves.Where(m => (Int(Get(m.Value, "t")) - 1) / 3 == round).Select(m => m.Key).ToArray();
        return moved.Length == 0 ? Playing : moved.Length == 2 ? Blocked : moved[0] == 1 ? P1Waiting : P2Waiting;
    }

    /// <summary>A game as a device that lacks it reads it (GameInfo's constructor from server data).</summary>
    private Dictionary<string, object> Describe(Game game, int player)
    {
        List<KeyValuePair<int, Dictionary<string, object>>> moves = Moves(game).ToList();
        List<object> rounds = new List<object>();
        foreach (KeyValuePair<int, Dictionary<string, object>> round in Rounds(game))
        {
            object tiles = Get(round.Value, "gs");
            Dictionary<string, object> grid = tiles as Dictionary<string, object>;
            if (grid == null)
            {
                // Round 0 is sent as "index:content" strings.
                grid = ((IEnumerable)tiles).OfType<string>().ToDictionary(t => t.Substring(0, t.IndexOf(':')), t => (object)t.Substring(t.IndexOf(':') + 1));
            }
            object[] roundMoves = new object[2];
            for (int p = 1; p <= 2; p++)
            {
                roundMoves[p - 1] = moves.Where(m => m.Key == p && (Int(Get(m.Value, "t")) - 1) / 3 == round.Key).Select(m => m.Value).FirstOrDefault()
                    ?? new Dictionary<string, object>();
            }
            rounds.Add(new Dictionary<string, object> { { "ts", Get(round.Value, "ts") }, { "r", round.Key }, { "gs", grid }, { "m", roundMoves } });
        }
        return new Dictionary<string, object>
        {
            { "gt", game.IdPart(0) == "Challenge" ? 3 : 2 },
            { "s", State(game) },
            { "pn", player },
            { "l", game.Language },
            { "ts", game.Created },
            { "rg", game.Id.Split('-')[0] },
            // The wordukens are not kept: each player's list is empty.
            { "a", game.Players.Select(u => (object)new Dictionary<string, object> { { "id", u ?? string.Empty }, { "w", new object[0] } }).ToArray() },
            { "r", rounds.ToArray() },
        };
    }

    private void Save()
    {
        JArray list = new JArray();
        foreach (Game game in this.games.Values)
        {
            JObject item = JObject.FromObject(new { game.Id, game.Created, game.Language, game.Players, game.Joined, game.DeletedBy, Events = new JArray() });
            foreach (GameEvent e in game.Events)
            {
                ((JArray)item["Events"]).Add(new JObject { ["Player"] = e.Player, ["Code"] = e.Code, ["Filter"] = e.Filter, ["Data"] = PhotonWire.Write(e.Data) });
            }
            list.Add(item);
        }
        File.WriteAllText(this.file, list.ToString(Formatting.None));
    }
}
