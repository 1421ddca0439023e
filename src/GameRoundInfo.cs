/*
 * Represents one round of a two-player game: its creation time, the tiles that changed, the full
 * grid after those changes, and the moves of both players. A round is rebuilt from network data
 * held in either a Photon Hashtable or a generic dictionary. Round 0 carries the whole grid, and
 * each later round rebuilds its GridSnapshot from the previous round's snapshot, fetched through
 * GameInfo.GetRound, so rounds have to be built in order. ToHashtable and ToDictionary write the
 * same keys back out, and Moves is indexed by player number minus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

[Serializable]
public class GameRoundInfo : ObservableInfo
{
    public GameRoundInfo()
    {
    }

    /// <summary>
    /// Builds a round from a Photon Hashtable. The values are unboxed directly, so "r" must be a
    /// boxed byte. "gs" is expected to be a string array on round 0 and a Hashtable on later
    /// rounds.
    /// </summary>
    public GameRoundInfo(GameInfo gameInfo, Hashtable data)
    {
        // The player numbers are copied here so that PlayerMove and OpponentMove can index Moves.
        LocalPlayerNumber = gameInfo.LocalPlayerNumber;
        OpponentNumber = gameInfo.OpponentNumber;

        CreationTime = (data["ts"] as string).ToDateTime();
        // Round 0 is written without "r" (see ToHashtable).
        RoundNumber = data.ContainsKey("r") ? (byte)data["r"] : 0;

        // Every round's "gs" entry holds only the tiles that changed; round 0 carries the full
        // grid, as a string array, so there the same tiles also serve as the snapshot.
        ChangedTiles = RoundNumber == 0 ? (data["gs"] as string[]).ToTileInfoArray() : (data["gs"] as Hashtable).ToTileInfoArray();

        if (RoundNumber == 0)
        {
            GridSnapshot = (data["gs"] as string[]).ToTileInfoArray();
        }
        else
        {
            // Round RoundNumber - 1 must already be retrievable from gameInfo. For example, round
            // 3 starts from the grid of round 2.
            GameRoundInfo endedRound = gameInfo.GetRound(RoundNumber - 1);
            GridSnapshot = Utils.Copy(endedRound.GridSnapshot);
            // Each changed tile overwrites only Letter and ColorIndex at its FlatIndex in the
            // copied grid, so every other tile field carries over from the previous round.
            for (int i = 0; i < ChangedTiles.Length; i++)
            {
                int index = ChangedTiles[i].FlatIndex;
                GridSnapshot[index].Letter = ChangedTiles[i].Letter;
                GridSnapshot[index].ColorIndex = ChangedTiles[i].ColorIndex;
            }
        }
    }

    /// <summary>
    /// Performs the same rebuild as the Hashtable constructor, but for dictionary data, and numbers
    /// go through Convert.ToInt32 so any numeric type works. Each detected problem is logged and
    /// ends construction early, and any exception is caught and logged. A caller can therefore get
    /// back a partly filled round instead of an error.
    /// </summary>
    public GameRoundInfo(GameInfo gameInfo, IDictionary<string, object> data)
    {
        try
        {
            if (gameInfo.IsNull() || data.IsNullOrEmpty())
            {
                Debug.LogErrorFormat("argument is null. game={0},data={1}",
                                     gameInfo.Stringify(),
                                     data.Stringify(true));
                return;
            }
            LocalPlayerNumber = gameInfo.LocalPlayerNumber;
            OpponentNumber = gameInfo.OpponentNumber;
            string tsString = data["ts"] as string;
            if (tsString.IsNullOrEmpty())
            {
                Debug.LogErrorFormat("timestamp is missing. game={0},data={1}",
                                     gameInfo.Stringify(),
                                     data.Stringify(true));
                return;
            }
            CreationTime = tsString.ToDateTime();
            RoundNumber = Convert.ToInt32(data["r"]);

            // Unlike the Hashtable path, "gs" is read as a string-keyed map for every round,
            // including round 0.
            var gs = data["gs"] as IDictionary<string, object>;
            if (gs.IsNullOrEmpty())
            {
                Debug.LogErrorFormat("gridSnapshot issue. game={0},data={1}",
                                     gameInfo.Stringify(),
                                     data.Stringify(true));
                return;
            }

            ChangedTiles = gs.ToTileInfoArray();
            if (RoundNumber == 0)
            {
                GridSnapshot = gs.ToTileInfoArray();
            }
            else
            {
                GameRoundInfo endedRound = gameInfo.GetRound(RoundNumber - 1);
                if (endedRound.IsNull())
                {
                    Debug.LogErrorFormat("endedRound issue. game={0},data={1}",
                                         gameInfo.Stringify(),
                                         data.Stringify(true));

                    return;
                }

                // An empty previous grid would put every FlatIndex below out of range, so
                // construction stops here.
                if (endedRound.GridSnapshot.IsNullOrEmpty())
                {
                    Debug.LogErrorFormat("endedRound.GridSnapshot issue. game={0},data={1},endedRound={2}",
                                         gameInfo.Stringify(),
                                         data.Stringify(true),
                                         endedRound.Stringify());
                    return;
                }

                GridSnapshot = Utils.Copy(endedRound.GridSnapshot);

                for (int i = 0; i < ChangedTiles.Length; i++)
                {
                    TileInfo changedTile = ChangedTiles[i];
                    if (changedTile.IsNull())
                    {
                        Debug.LogErrorFormat("changedTile {3} is null. game={0},data={1},endedRound={2}",
                                             gameInfo.Stringify(),
                                             data.Stringify(true),
                                             endedRound.Stringify(),
                                             i);
                        return;
                    }
                    // FlatIndex addresses the one-dimensional grid array. An index outside that
                    // array throws, and the exception is caught below.
                    int index = changedTile.FlatIndex;

                    TileInfo gridTile = GridSnapshot[index];
                    if (gridTile.IsNull())
                    {
                        Debug.LogErrorFormat("gridTile {3} is null. game={0},data={1},endedRound={2}",
                                             gameInfo.Stringify(),
                                             data.Stringify(true),
                                             endedRound.Stringify(),
                                             index);
                        return;
                    }
                    gridTile.Letter = changedTile.Letter;
                    gridTile.ColorIndex = changedTile.ColorIndex;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Exception={0},game={1},data={2}",
                                 e.Message,
                                 gameInfo.Stringify(),
                                 data.Stringify(true));

            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Runs only in the editor, because calls are compiled away unless UNITY_EDITOR is defined.
    /// Warns when the new tiles of roundNumber differ, in count or in position, from the move
    /// coordinates of the round before. Only the first unmatched tile triggers a warning.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void CheckGeneratedTiles(TileInfo[] tiles, int[] coordinates, int roundNumber)
    {
        if (tiles.IsNull())
        {
            Debug.LogWarningFormat("Changed tiles of round {0} are null", roundNumber);
            return;
        }

        if (coordinates.IsNull())
        {
            Debug.LogWarningFormat("MoveCoordinates of round {0} are null", roundNumber-1);
            return;
        }

        if (tiles.Length != coordinates.Length)
        {
            Debug.LogWarningFormat("L,(r°{0},newTiles:{1})!=(r°{2},umc={3})",
                                   roundNumber, tiles.Stringify(),
                                   roundNumber - 1, coordinates.Stringify());
        }
        else
        {
            // Order does not matter because Contains is used. For example, tiles at 4 and 9 pass
            // against the coordinates {9, 4}.
            for (int i = 0; i < tiles.Length; i++)
            {
                if (!coordinates.Contains(tiles[i].FlatIndex))
                {
                    Debug.LogWarningFormat("I,(r°{0},newTiles:{1})!=(r°{2},umc={3})",
                                           roundNumber, tiles.Stringify(),
                                           roundNumber - 1, coordinates.Stringify());
                    break;
                }
            }
        }
    }

    #region Public Fields
    public DateTime CreationTime { get; set; }
    public int LocalPlayerNumber { get; set; }
    public int OpponentNumber { get; set; }
    public int RoundNumber { get; set; }
    /// <summary>
    /// Player numbers are 1 or 2 (see GetMove), so they map to slots 0 and 1 of Moves.
    /// </summary>
    public MoveInfo PlayerMove
    {
        get
        {
            return Moves[LocalPlayerNumber - 1];
        }
        set
        {
            Moves[LocalPlayerNumber - 1] = value;
        }
    }
    public MoveInfo OpponentMove
    {
        get
        {
            return Moves[OpponentNumber - 1];
        }
        set
        {
            Moves[OpponentNumber - 1] = value;
        }
    }

    /// <summary>
    /// Created lazily with two empty slots. There is no setter, so moves are stored through the
    /// slots or through PlayerMove and OpponentMove.
    /// </summary>
    public MoveInfo[] Moves
    {
        get {
            if (moves == null)
            {
                moves = new MoveInfo[2];
            }
            return moves;
        }
    }

    public TileInfo[] GridSnapshot { get; set; }

    /// <summary>
    /// Returns null until both moves are set, then builds the union of their OriginalCoordinates
    /// once. After that first build the result is cached, so moves assigned later are not
    /// reflected.
    /// </summary>
    public int[] MovesCoordinates
    {
        get
        {
            if (movesCoordinates == null && PlayerMove != null && OpponentMove != null)
            {
                movesCoordinates = Utils.ArraysUnion(PlayerMove.OriginalCoordinates,
                                                     OpponentMove.OriginalCoordinates);
            }
            return movesCoordinates;
        }
    }

    public TileInfo[] ChangedTiles { get; set; }
    #endregion Public Fields

    /// <summary>
    /// Accepts only 1 or 2. Any other value logs a warning and returns null rather than throwing.
    /// </summary>
    public MoveInfo GetMove(int actorNr)
    {
        if (actorNr > 0 && actorNr < 3)
        {
            return Moves[actorNr - 1];
        }
        else
        {
            Debug.LogWarningFormat("Move null, actorNr={0} roundNr={1}", actorNr, RoundNumber);
            return null;
        }
    }

    /// <summary>
    /// Round 0 is written with "ts" and "gs" only, and "gs" is a string array; the Hashtable
    /// constructor reads a map without "r" as round 0.
    /// </summary>
    public Hashtable ToHashtable()
    {
        bool isFirstRound = RoundNumber == 0;
        // The capacity matches the two or three keys written below.
        Hashtable values = new Hashtable(isFirstRound ? 2 : 3);
        values.Add("ts", CreationTime.ToIsoString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        if (isFirstRound)
        {
            values.Add("gs", ChangedTiles.ToStringArray());
            return values;
        }
        values.Add("gs", ChangedTiles.ToHashtable());
        // The round number is stored as a byte, so RoundNumber must stay within 0 to 255 to read
        // back unchanged.
        values.Add("r", (byte)RoundNumber);
        return values;
    }

    /// <summary>
    /// Writes the same keys and value types as ToHashtable, but into a generic dictionary.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        bool isFirstRound = RoundNumber == 0;
        Dictionary<string, object> values = new Dictionary<string, object>(isFirstRound ? 2 : 3);
        values.Add("ts", CreationTime.ToIsoString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        if (isFirstRound)
        {
            values.Add("gs", ChangedTiles.ToStringArray());
            return values;
        }
        values.Add("gs", ChangedTiles.ToHashtable());
        values.Add("r", (byte)RoundNumber);
        return values;
    }

    public override string ToString()
    {
        return string.Format("Round {0} ({1}) Grid {2} ChangedTiles {3} Moves {4}",
                             RoundNumber,
                             CreationTime,
                             GridSnapshot.Stringify(),
                             ChangedTiles.Stringify(),
                             Moves.Stringify());
    }

    #region Private Fields
    private MoveInfo[] moves;
    private int[] movesCoordinates;
    #endregion Private Fields
}
