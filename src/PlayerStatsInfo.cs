/*
 * Observable container for a player's game statistics. Each setter stores a new value and raises
 * OnPropertyChanged with the matching string constant, and does neither when the value is
 * unchanged, so listeners hear only real changes. SoldaRoProfile also uses these constants as the
 * names under which it reads statistics and user data from PlayFab, so renaming one changes which
 * server entry fills the property. The two word properties start as "N/A" until a value arrives.
 */
using System;

[Serializable]
public class PlayerStatsInfo : ObservableInfo
{
    public PlayerStatsInfo()
    {
    }

    private int hiScoreGame;
    public const string HI_SCORE_GAME = "HiScoreGame";
    public int HiScoreGame
    {
        get
        {
            return this.hiScoreGame;
        }

        set
        {
            if (value != this.hiScoreGame)
            {
                this.hiScoreGame = value;
                this.OnPropertyChanged(PlayerStatsInfo.HI_SCORE_GAME);
            }
        }
    }

    private int hiScoreMove;
    public const string HI_SCORE_MOVE = "HiScoreMove";
    /// <summary>
    /// Declared next to HiScoreMove but used as the change key for HiScoreMoveWord, and as the
    /// user-data key that SoldaRoProfile loads that word from.
    /// </summary>
    public const string HI_SCORE_WORD = "HiScoreMoveWord";
    public int HiScoreMove
    {
        get
        {
            return this.hiScoreMove;
        }

        set
        {
            if (value != this.hiScoreMove)
            {
                this.hiScoreMove = value;
                this.OnPropertyChanged(PlayerStatsInfo.HI_SCORE_MOVE);
            }
        }
    }

    /// <summary>
    /// The "N/A" default means a profile with no recorded word shows a placeholder, and assigning
    /// "N/A" again raises no event.
    /// </summary>
    private string hiScoreMoveWord = "N/A";
    public string HiScoreMoveWord
    {
        get
        {
            return this.hiScoreMoveWord;
        }

        set
        {
            if (value == this.hiScoreMoveWord)
            {
                return;
            }

            this.hiScoreMoveWord = value;
            this.OnPropertyChanged(PlayerStatsInfo.HI_SCORE_WORD);
        }
    }

    private int maxLengthMove;
    public const string MAX_LENGTH_MOVE = "MaxLengthMove";
    /// <summary>
    /// LONGEST_WORD belongs to LongestWord, not to MaxLengthMove: MaxLengthMove arrives as a
    /// PlayFab statistic, while LongestWord arrives as user data.
    /// </summary>
    public const string LONGEST_WORD = "LongestWord";
    public int MaxLengthMove
    {
        get
        {
            return this.maxLengthMove;
        }

        set
        {
            if (value != this.maxLengthMove)
            {
                this.maxLengthMove = value;
                this.OnPropertyChanged(PlayerStatsInfo.MAX_LENGTH_MOVE);
            }
        }
    }

    private string longestWord = "N/A";
    public string LongestWord
    {
        get
        {
            return this.longestWord;
        }

        set
        {
            if (this.longestWord == value)
            {
                return;
            }

            this.longestWord = value;
            this.OnPropertyChanged(PlayerStatsInfo.LONGEST_WORD);
        }
    }

    /// <summary>
    /// Held as an int, as delivered in StatisticValue.Value, so an average arrives already as a
    /// whole number.
    /// </summary>
    private int avgScoreMove;
    public const string AVG_SCORE_MOVE = "AvgScoreMove";
    public int AvgScoreMove
    {
        get
        {
            return this.avgScoreMove;
        }

        set
        {
            if (value != this.avgScoreMove)
            {
                this.avgScoreMove = value;
                this.OnPropertyChanged(PlayerStatsInfo.AVG_SCORE_MOVE);
            }
        }
    }

    private int avgLengthMove;
    public const string AVG_LENGTH_MOVE = "AvgLengthMove";
    public int AvgLengthMove
    {
        get
        {
            return this.avgLengthMove;
        }

        set
        {
            if (value != this.avgLengthMove)
            {
                this.avgLengthMove = value;
                this.OnPropertyChanged(PlayerStatsInfo.AVG_LENGTH_MOVE);
            }
        }
    }

    /// <summary>
    /// Filled from the statistic named "HiMultiplier"; like the other setters, it fires only when
    /// the value actually changes.
    /// </summary>
    private int hiMultiplier;
    public const string HI_MULTIPLIER = "HiMultiplier";
    public int HiMultiplier
    {
        get
        {
            return this.hiMultiplier;
        }

        set
        {
            if (value != this.hiMultiplier)
            {
                this.hiMultiplier = value;
                this.OnPropertyChanged(PlayerStatsInfo.HI_MULTIPLIER);
            }
        }
    }
}
