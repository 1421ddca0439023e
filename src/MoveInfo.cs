/*
 * Describes one player's move: the tiles played, any worduken used, and the score arithmetic
 * around the move. Most derived values are computed on their first read and cached in a private
 * field, with 0 or -1 marking a value not yet computed. Inputs such as ScoreBeforeMove,
 * PeakBeforeMove or GridSnapshot must therefore be set before those values are first read. Moves
 * are read from and written to Photon Hashtables or generic dictionaries using the same short
 * keys, plus extra keys for each worduken type.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using ExitGames.Client.Photon;
using UnityEngine;

[Serializable]
public class MoveInfo : IEquatable<MoveInfo>
{
    #region Public Fields
    public DateTime TimeStamp { get; set; }
    /// <summary>
    /// A null read logs a warning but still returns null.
    /// </summary>
    public TileInfo[] GridSnapshot
    {
        get
        {
            if (gridSnapshot == null)
            {
                Debug.LogWarningFormat("Grid snapshot is null move {0}", this);
            }
            return this.gridSnapshot;
        }
        set
        {
            this.gridSnapshot = value;
        }
    }
    public int[] Coordinates { get; set; }
    public WordukenType WordukenUsed { get; set; }
    /// <summary>
    /// Built on first read from the letters at OriginalCoordinates, and a wild card inserts '*' at
    /// WildCardIndex. For example, letters C and T with WildCardIndex 1 give "C*T". A non-empty
    /// value, whether built here or assigned, is returned as it is.
    /// </summary>
    public string Word
    {
        get
        {
            if (string.IsNullOrEmpty(word))
            {
                // The field is read, as the property's warning formats this move, which reads Word.
                if (gridSnapshot == null || OriginalCoordinates == null)
                {
                    Debug.LogError("MoveInfo.GridSnapshot or MoveInfo.OriginalCoordinates is null");
                    return null;
                }
                StringBuilder wordEmbryo = new StringBuilder();
                int tileIndex;
                for (int i = 0; i < OriginalCoordinates.Length; i++)
                {
                    tileIndex = OriginalCoordinates[i];
                    wordEmbryo.Append(GridSnapshot[tileIndex].Letter);
                }

                if (WordukenUsed == WordukenType.WildCard)
                {
                    wordEmbryo.Insert(WildCardIndex, '*');
                }
                word = wordEmbryo.ToString();
            }
            return this.word;
        }
        set
        {
            this.word = value;
        }
    }
    /// <summary>
    /// Scores the played letters through ScoreManager.WordToScore. Because 0 means not computed, a
    /// word that scores 0 is recomputed on every read.
    /// </summary>
    public int LettersValue
    {
        get
        {
            if (lettersValue == 0)
            {
                if (GridSnapshot == null || OriginalCoordinates == null)
                {
                    Debug.LogError("MoveInfo.GridSnapshot or MoveInfo.OriginalCoordinates is null");
                    return 0;
                }
                string[] lettersString = new string[OriginalCoordinates.Length];
                for (int i = 0; i < OriginalCoordinates.Length; i++)
                {
                    // The snapshot is the grid as shown when played (a Shuffler move keeps the
                    // shuffled one), so it is read at the tiles played, not at their original places.
                    lettersString[i] = GridSnapshot[Coordinates[i]].Letter;
                }
                lettersValue = ScoreManager.WordToScore(lettersString);
            }
            return this.lettersValue;
        }
        set
        {
            this.lettersValue = value;
        }
    }
    /// <summary>
    /// Counts one tile per original coordinate plus one for a wild card. For example, 4 tiles with
    /// WildCard give 5.
    /// </summary>
    public int MoveLength
    {
        get
        {
            if (this.moveLength == 0)
            {
                if (OriginalCoordinates != null)
                {
                    this.moveLength = OriginalCoordinates.Length;
                    if (WordukenUsed == WordukenType.WildCard)
                    {
                        this.moveLength++;
                    }
                }
                else
                {
                    Debug.LogError("Could not get move length !");
                }
            }
            return this.moveLength;
        }
        set
        {
            this.moveLength = value;
        }
    }
    /// <summary>
    /// -1 marks a value not yet computed, so a bonus of 0 stays cached. The bonus is derived from
    /// MoveLength.
    /// </summary>
    public int LengthBonus
    {
        get
        {
            if (lengthBonus == -1)
            {
                lengthBonus = ScoreManager.GetLengthBonus(MoveLength);
            }
            return this.lengthBonus;
        }
        set
        {
            this.lengthBonus = value;
        }
    }
    public int MultiplierBeforeMove { get; set; }
    public int PeakBeforeMove { get; set; }
    public int ScoreBeforeMove { get; set; }
    /// <summary>
    /// Adds TotalScore to ScoreBeforeMove and caches the sum once it is nonzero, so ScoreBeforeMove
    /// must be set before the first read.
    /// </summary>
    public int ScoreAfterMove
    {
        get
        {
            if (this.scoreAfterMove == 0)
            {
                this.scoreAfterMove = this.ScoreBeforeMove + this.TotalScore;
            }
            return this.scoreAfterMove;
        }
    }
    /// <summary>
    /// Starts from MultiplierBeforeMove and adds one when LettersValue exceeds a nonzero peak. It
    /// adds one more for Incrementor. For example, a multiplier of 2 before the move, a peak of 10,
    /// letters worth 12 and Incrementor give 4.
    /// </summary>
    public int MultiplierAfterMove
    {
        get
        {
            if (this.multuplierAfterMove == 0)
            {
                this.multuplierAfterMove = MultiplierBeforeMove;
                if (this.PeakBeforeMove != 0 && this.PeakBeforeMove < this.LettersValue)
                {
                    this.multuplierAfterMove++;
                }
                if (this.WordukenUsed == WordukenType.Incrementor)
                {
                    this.multuplierAfterMove++;
                }
            }
            return this.multuplierAfterMove;
        }
        set
        {
            this.multuplierAfterMove = value;
        }
    }
    /// <summary>
    /// The letters value times the multiplier after the move, plus the length bonus. For example,
    /// 12 × 4 + 3 = 51.
    /// </summary>
    public int TotalScore
    {
        get
        {
            if (this.totalScore == 0)
            {
                this.totalScore = this.LettersValue * this.MultiplierAfterMove + this.LengthBonus;
            }
            return this.totalScore;
        }
    }
    /// <summary>
    /// Requires a positive peak, and is reached when LettersValue equals or exceeds it.
    /// </summary>
    public bool PeakReached
    {
        get
        {
            return this.PeakBeforeMove > 0 && this.PeakBeforeMove <= this.LettersValue;
        }
    }
    public int SingleColorIndex { get; set; }
    public int WildCardIndex { get; set; }
    public int WordukenIndex { get; set; }
    /// <summary>
    /// Only a Shuffler move keeps separate original coordinates, and every other type reads
    /// Coordinates here. The setter always writes the private field.
    /// </summary>
    public int[] OriginalCoordinates {
        get {
            if(WordukenUsed == WordukenType.Shuffler)
            {
                return this.originalCoordinates;
            }
            return this.Coordinates;
        }
        set
        {
            this.originalCoordinates = value;
        }
    }
    public int TurnNumber { get; set; }
    /// <summary>
    /// Derived from TurnNumber through Utils.TurnToRound unless it has been set. -1 marks it as
    /// unset.
    /// </summary>
    public int RoundNumber
    {
        get
        {
            if (roundNumber == -1)
            {
                roundNumber = Utils.TurnToRound(TurnNumber);
            }
            return this.roundNumber;
        }
        set
        {
            this.roundNumber = value;
        }
    }
    public int PlayerNumber { get; set; }
    public bool MoveNeedsReplay
    {
        get
        {
            return this.moveNeedsReplay;
        }
        set
        {
            this.moveNeedsReplay = value;
        }
    }

    #endregion Public Fields
    public MoveInfo()
    {
    }
    #region Private Fields
    private TileInfo[] gridSnapshot;
    private int lettersValue;
    private int moveLength;
    /// <summary>
    /// For lengthBonus and roundNumber, -1 marks not yet computed, which lets 0 be cached as a real
    /// value.
    /// </summary>
    private int lengthBonus = -1;
    private int scoreAfterMove;
    private int multuplierAfterMove;
    private int totalScore;
    private int[] originalCoordinates;
    private string word = string.Empty;
    private int roundNumber = -1;
    private bool moveNeedsReplay = true;
    #endregion Private Fields
    /// <summary>
    /// The casts need exact boxed types: int[] for "mc" and "oc", and byte for the small numbers.
    /// Only the keys of the worduken type in use are read.
    /// </summary>
    public MoveInfo(int actorNr, Hashtable parameters)
    {
        PlayerNumber = actorNr;
        Coordinates = (int[])parameters["mc"];
        WordukenUsed = (WordukenType)(byte)parameters["wt"];
        TurnNumber = (byte)parameters["t"];
        TimeStamp = (parameters["ts"] as string).ToDateTime();
        // A null "mw" leaves the field null, so Word is rebuilt from the grid on its first read.
        Word = parameters["mw"] as string;
        if (WordukenUsed != WordukenType.None)
        {
            WordukenIndex = (byte)parameters["wi"];
            switch (WordukenUsed)
            {
                case WordukenType.Shuffler:
                    // A Shuffler move carries its own grid and its original coordinates.
                    GridSnapshot = (parameters["gs"] as Hashtable).ToTileInfoArray();
                    OriginalCoordinates = (int[])parameters["oc"];
                    break;
                case WordukenType.SingleColor:
                    SingleColorIndex = (byte)parameters["sci"];
                    break;
                case WordukenType.WildCard:
                    WildCardIndex = (byte)parameters["wci"];
                    break;
            }
        }
    }

    /// <summary>
    /// In this dictionary variant, lists become int arrays and numbers pass through
    /// Convert.ToInt32, so the numeric type the serializer used does not matter. Null or empty
    /// parameters leave only PlayerNumber set.
    /// </summary>
    public MoveInfo(int actorNr, IDictionary<string, object> parameters)
    {
        PlayerNumber = actorNr;
        if (parameters.IsNull() || parameters.Count == 0)
        {
            return;
        }
        Coordinates = (parameters["mc"] as System.Collections.IList).ToIntArray();
        WordukenUsed = (WordukenType)Convert.ToInt32(parameters["wt"]);
        TurnNumber = Convert.ToInt32(parameters["t"]);
        TimeStamp = (parameters["ts"] as string).ToDateTime();
        Word = parameters["mw"] as string;
        if (WordukenUsed != WordukenType.None)
        {
            WordukenIndex = Convert.ToInt32(parameters["wi"]);
            switch (WordukenUsed)
            {
                case WordukenType.Shuffler:
                    GridSnapshot = (parameters["gs"] as IDictionary<string, object>).ToTileInfoArray();
                    OriginalCoordinates = (parameters["oc"] as System.Collections.IList).ToIntArray();
                    break;
                case WordukenType.SingleColor:
                    SingleColorIndex = Convert.ToInt32(parameters["sci"]);
                    break;
                case WordukenType.WildCard:
                    WildCardIndex = Convert.ToInt32(parameters["wci"]);
                    break;
            }
        }
    }

    public Hashtable ToHashtable()
    {
        Hashtable values = new Hashtable();
        values.Add("ts", this.TimeStamp.ToIsoString());
        values.Add("t", (byte)(this.TurnNumber));
        values.Add("mc", Coordinates);
        values.Add("wt", (byte)this.WordukenUsed);
        // Reading Word here may build it from the grid. If the grid or the coordinates are
        // missing, it logs an error.
        values.Add("mw", this.Word);
        // Reading RoundNumber may derive it from TurnNumber at this point.
        values.Add("r", (byte)this.RoundNumber);
        if (WordukenUsed != WordukenType.None)
        {
            values.Add("wi", (byte)WordukenIndex);
            switch (WordukenUsed)
            {
                case WordukenType.Shuffler:
                    values.Add("gs", GridSnapshot.ToHashtable());
                    values.Add("oc", OriginalCoordinates);
                    break;
                case WordukenType.SingleColor:
                    values.Add("sci", (byte)SingleColorIndex);
                    break;
                case WordukenType.WildCard:
                    values.Add("wci", (byte)WildCardIndex);
                    break;
            }
        }
        return values;
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        values.Add("ts", this.TimeStamp.ToIsoString());
        values.Add("t", (byte)(this.TurnNumber));
        values.Add("mc", Coordinates);
        values.Add("wt", (byte)this.WordukenUsed);
        values.Add("mw", this.Word);
        values.Add("r", (byte)this.RoundNumber);
        if (WordukenUsed != WordukenType.None)
        {
            values.Add("wi", (byte)WordukenIndex);
            switch (WordukenUsed)
            {
                case WordukenType.Shuffler:
                    values.Add("gs", GridSnapshot.ToHashtable());
                    values.Add("oc", OriginalCoordinates);
                    break;
                case WordukenType.SingleColor:
                    values.Add("sci", (byte)SingleColorIndex);
                    break;
                case WordukenType.WildCard:
                    values.Add("wci", (byte)WildCardIndex);
                    break;
            }
        }
        return values;
    }

    /// <summary>
    /// Two moves are equal when they share turn, player, worduken type, worduken index and word,
    /// where null and empty words count as the same. Scores and coordinates are not compared.
    /// </summary>
    public bool Equals(MoveInfo other)
    {
        return !other.IsNull() &&
               (TurnNumber == other.TurnNumber) &&
               (PlayerNumber == other.PlayerNumber) &&
               (Word.IsNullOrEmpty() == other.Word.IsNullOrEmpty()) &&
               (Word.IsNullOrEmpty() || Word.Equals(other.Word)) &&
               (WordukenUsed == other.WordukenUsed) &&
               (WordukenIndex == other.WordukenIndex);
    }

    public override string ToString()
    {
        return string.Format("w={0} t#={1} r#={2} p#={3} c={4} wu={5} wi={6}",
                             Word.Stringify(),
                             TurnNumber,
                             RoundNumber,
                             PlayerNumber,
                             Coordinates.Stringify(),
                             WordukenUsed.Stringify(),
                             WordukenIndex);
    }

}
