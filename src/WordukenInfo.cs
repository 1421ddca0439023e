/*
 * Observable record of one worduken owned by player OwnerNr, holding its Index, Type, the Turn it
 * was used on, and a UsedInMove flag. It round-trips through Photon Hashtables and plain
 * dictionaries using keys "t", "wi", "wt" and "v". Used becomes true once Turn is set to zero or
 * above.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

[Serializable]
public class WordukenInfo : ObservableInfo
{
    public bool UsedInMove;

    public WordukenInfo()
    {
    }

    /// <summary>
    /// Expects the exact boxed types written by ToHashtable: byte for "wi" and "wt", int for "t",
    /// bool for "v". Any other boxed type throws InvalidCastException on unboxing.
    /// </summary>
    public WordukenInfo(int actorNr, Hashtable parameters)
    {
        OwnerNr = actorNr;
        Index = (byte)parameters["wi"];
        UsedInMove = (bool)parameters["v"];
        Turn = (int)parameters["t"];
        Type = (WordukenType)(byte)parameters["wt"];
    }

    public WordukenInfo(int actorNr, int index, WordukenType type, int turn = -1, bool usedInMove = false)
    {
        OwnerNr = actorNr;
        Index = index;
        Type = type;
        Turn = turn;
        UsedInMove = usedInMove;
    }

    /// <summary>
    /// The caller supplies Index, so "wi" is not read here.
    /// </summary>
    public WordukenInfo(int actorNr, int index, IDictionary<string, object> parameters)
    {
        OwnerNr = actorNr;
        Index = index;
        // A number may arrive boxed as any integer type (ToDictionary writes the type as a byte).
        Turn = Convert.ToInt32(parameters["t"]);
        Type = (WordukenType)Convert.ToInt32(parameters["wt"]);
        UsedInMove = (bool)parameters["v"];
    }
    public int Index { get; set; }

    public int OwnerNr { get; set; }

    public bool Used
    {
        get
        {
            return Turn > -1;
        }
    }

    private WordukenType type;
    public WordukenType Type
    {
        get
        {
            return type;
        }

        // Raises TYPE on every assignment, even when the value is the same, unlike Turn.
        set
        {
            type = value;
            OnPropertyChanged(TYPE);
        }
    }

    public const string TYPE = "TYPE";

    private int turn = -1;

    public int Turn
    {
        get
        {
            return turn;
        }

        set
        {
            if (turn == value)
            {
                return;
            }

            turn = value;
            OnPropertyChanged(TURN);
        }
    }

    public const string TURN = "TURN";


    public Hashtable ToHashtable()
    {
        Hashtable parameters = new Hashtable(4);
        parameters.Add("t", Turn);
        // Index and Type are narrowed to byte, so they must stay within 0 to 255; Index 300 would
        // be sent as 44.
        parameters.Add("wi", (byte)Index);
        parameters.Add("wt", (byte)Type);
        parameters.Add("v", UsedInMove);
        return parameters;
    }

    public Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>(4)
        {
            {"t", Turn},
            {"wi", (byte)Index},
            {"wt", (byte)Type},
            {"v", UsedInMove}
        };
    }
}
