/*
 * Holds the local and opponent scores, multipliers and the next-multiplier threshold, and each
 * property setter writes its value straight to a UI Text. When a game starts or restarts, the
 * values are restored from the game info, using before-move values when a move is still to be
 * replayed. During play the class tracks the score of the current letter selection and shows it as
 * a stripes mask filled toward the threshold. A validated move animates the score text counting up
 * in a coroutine, then clears the selection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : Singleton<ScoreManager>
{
    #region Opponent
    [SerializeField]
    private Text
        OpponentScoreText;

    private int
        opponentMultiplier;

    public int OpponentMultiplier
    {
        get
        {
            return opponentMultiplier;
        }
        set
        {
            opponentMultiplier = value;
            OpponentMultiplierText.SetText("x{0}", opponentMultiplier);
        }
    }

    [SerializeField]
    private Text
        OpponentMultiplierText;

    private int
        opponentScore;

    public int OpponentScore
    {
        get
        {
            return opponentScore;
        }
        set
        {
            opponentScore = value;
            OpponentScoreText.SetText(opponentScore);
        }
    }
    #endregion

    [SerializeField]
    private Image stripesMask;

    [SerializeField]
    private Animator stripesAnimator;
    /// <summary>
    /// The last fill ratio, between 0 and 1. LerpMaskFill eases from this value toward each new
    /// target, so it carries over between selections.
    /// </summary>
    private float maskFill;

    [SerializeField]
    private Text
        ScoreText;

    private int
        score;

    public int Score
    {
        get { return score; }
        // Writing the field instead of this property, as ValidateMove does, leaves ScoreText to
        // the counting coroutine.
        private set { score = value; ScoreText.SetText(score); }
    }

    public int SelectionScore
    {
        // Letter points plus length bonus for the selection in progress; UpdateStripesMask
        // compares it against Peak.
        get { return LettersValue + LengthBonus; }
    }

    private int
        lengthBonus;
    public int LengthBonus
    {
        get { return lengthBonus; }
        set { lengthBonus = value; }
    }

    private int
        lettersValue;
    public int LettersValue
    {
        get { return lettersValue; }
        set { lettersValue = value; }
    }

    [SerializeField]
    private Text
        MultiplierText;

    private int
        multiplier;

    public int Multiplier
    {
        get { return multiplier; }
        set
        {
            multiplier = value;
            MultiplierText.SetText("x{0}", multiplier);
        }
    }

    [SerializeField]
    private Text
        PeakText;

    private int
        peak;

    public int Peak
    {
        get { return peak; }
        set
        {
            peak = value;
            PeakText.SetText("NEXT MULTIPLIER AT {0} PTS", peak);
        }
    }
    #region Initialize

    /// <summary>
    /// Init all scoring data to <paramref name="gameInfo"/>'s local player's last known states
    /// </summary>
    private void OnNewGameStarted(GameInfo gameInfo)
    {
        // The fields are zeroed directly, so no text is written until the properties below set the
        // real values. If the early return is taken, the displayed texts stay as they were.
        score = 0;
        opponentScore = 0;

        ResetSelectionScore();
        // While waiting for the opponent, the local display restarts from the values before the
        // player's own last move, and the opponent shows its current totals.
        if (gameInfo.WaitingForOpponent)
        {
            MoveInfo lastPlayerMove = gameInfo.CurrentRound.PlayerMove;
            if (lastPlayerMove == null)
            {
                Debug.LogWarningFormat("Last player move is missing, t#={0}", gameInfo.TurnNumber);
                return;
            }
            Multiplier = lastPlayerMove.MultiplierBeforeMove;
            Peak = lastPlayerMove.PeakBeforeMove;
            Score = lastPlayerMove.ScoreBeforeMove;
            OpponentMultiplier = gameInfo.OpponentMultiplier;
            OpponentScore = gameInfo.Opponent.Score;
        }
        else
        {
            Multiplier = gameInfo.LocalPlayerMultiplier;
            Peak = gameInfo.LocalPlayerPeak;
            Score = gameInfo.LocalPlayerScore;

            if (gameInfo.RoundNumber > 0)
            {
                // For round numbers above zero, the current round is checked when the game is
                // finished and the previous round otherwise. For example, an unfinished game in
                // round 3 checks round 2.
                GameRoundInfo previousRound = gameInfo.Finished
                    ? gameInfo.GetRound(gameInfo.RoundNumber)
                    : gameInfo.GetRound(gameInfo.RoundNumber - 1);
                MoveInfo previousOpponentMove = previousRound.OpponentMove;
                // An opponent move flagged for replay shows its pre-move values and skips the
                // current-round check below.
                if (previousOpponentMove != null && previousOpponentMove.MoveNeedsReplay)
                {
                    OpponentMultiplier = previousOpponentMove.MultiplierBeforeMove;
                    OpponentScore = previousOpponentMove.ScoreBeforeMove;
                    return;
                }
            }

            // Otherwise the current round's opponent move, if there is one, supplies pre-move
            // values; without one, the game info's opponent totals are used.
            MoveInfo lastOpponentMove = gameInfo.CurrentRound.OpponentMove;
            if (lastOpponentMove != null)
            {
                OpponentMultiplier = lastOpponentMove.MultiplierBeforeMove;
                OpponentScore = lastOpponentMove.ScoreBeforeMove;
            }
            else
            {
                OpponentMultiplier = gameInfo.OpponentMultiplier;
                OpponentScore = gameInfo.Opponent.Score;
            }
        }

    }

    private void OnEnable()
    {
        // Both events reset the display the same way. Unsubscribing in OnDisable stops the static
        // events from calling a disabled instance.
        GameManager.GameStarted += OnNewGameStarted;
        GameManager.GameRestarted += OnNewGameStarted;
    }

    private void OnDisable()
    {
        GameManager.GameStarted -= OnNewGameStarted;
        GameManager.GameRestarted -= OnNewGameStarted;
    }

    #endregion

    #region helpers

    /// <summary>
    /// Computes the score for the supplied word 
    /// </summary>
    /// <returns>Score for <paramref name="word"/></returns>
    public static int WordToScore(string[] word)
    {
        int score = 0;
        // Each array element scores as one letter, even when it has several characters; an empty
        // array scores 0.
        for (int i = 0; i < word.Length; i++)
        {
            score += LetterToPoints(word[i]);
        }
        return score;
    }

    /// <summary>
    /// Computes the bonus for a word's <paramref name="length"/>
    /// </summary>
    /// <returns>The bonus corresponding to supplied <paramref name="length"/></returns>
    public static int GetLengthBonus(int length)
    {
        // Each threshold passed (4, 8 and 12) adds the letters beyond it, so the bonus grows
        // faster with length. For example, 6 letters give 2, 10 give 6+2=8, 13 give 9+5+1=15, and
        // 4 or fewer give 0.
        int score = 0;

        if (length > 4)
            score += length - 4;
        if (length > 8)
            score += length - 8;
        if (length > 12)
            score += length - 12;

        return score;
    }

    /// <summary>
    /// Computes the score for a single letter
    /// </summary>
    /// <returns>The score for the supplied <paramref name="letter"/></returns>
    public static int LetterToPoints(string letter)
    {
        // A letter's points depend on the language currently in use.
        return LanguageInfo.CurrentlyInUse.GetLetterScore(letter);
    }
    #endregion

    public void SetSelectionScore(SelectionInfo selectionInfo)
    {
        // Replaces the selection score from a whole selection, whereas IncrementLettersValue adds
        // one letter at a time.
        LettersValue = selectionInfo.LettersValue;
        LengthBonus = GetLengthBonus(selectionInfo.Length);

        UpdateStripesMask(selectionInfo.IsValid);
    }

    public int IncrementLettersValue(SelectionInfo selectionInfo)
    {
        // Only the newest letter's points are added; the length bonus is recomputed from the full
        // length rather than added.
        LettersValue += LetterToPoints(selectionInfo.Letter);
        LengthBonus = GetLengthBonus(selectionInfo.Length);
        UpdateStripesMask(selectionInfo.IsValid);
        return LettersValue;
    }

    /// <summary>
    /// Updates score for a selection for which we know the <paramref name="length"/> and <paramref name="isWord"/>
    /// </summary>
    public int IncrementLettersValue(int length, bool isWord)
    {
        // LettersValue is left as it is; only the bonus and the stripes change.
        LengthBonus = GetLengthBonus(length);
        UpdateStripesMask(isWord);
        return LettersValue;
    }

    /// <summary>
    /// Resets the score for the current selection to 0
    /// </summary>
    public void ResetSelectionScore()
    {
        LettersValue = 0;
        LengthBonus = 0;

        ResetStripesMask();
    }

    private IEnumerator IncrementScore(Text text, float start, float end, float step)
    {
        // Shows values from start toward end, advancing t by step once per frame. Mathf.Lerp
        // clamps t at 1, so the last frame shows end. A step of 1/20 takes about 20 frames. A
        // total score of 0 makes the step infinite, so end is shown after a single frame.
        float i = 0f;
        while (i <= 1f)
        {
            i += step;
            var scoreToShow = Mathf.Lerp(start, end, i);
            text.SetText(Mathf.Round(scoreToShow));
            yield return null;
        }
    }

    /// <summary>
    /// Validates a move for the local player
    /// </summary>
    public void ValidateMove(MoveInfo playerMove, PlayerInGameInfo playerInfo)
    {
        var score = playerMove.TotalScore;
        // The step is 1/TotalScore, so a 40-point move counts up over about 40 frames.
        StartCoroutine(IncrementScore(ScoreText, Score, playerInfo.Score, 1f / score));
        // The field is set instead of Score so the setter does not overwrite the text the
        // coroutine is animating.
        this.score = playerInfo.Score;
        Peak = playerInfo.Peak;
        Multiplier = playerInfo.Multiplier;
        ResetSelectionScore();
    }

    /// <summary>
    /// Validates a move for <paramref name="opponentMove"/>
    /// </summary>
    public void ValidateOpponentMove(MoveInfo opponentMove)
    {
        var score = opponentMove.TotalScore;
        // Counts from the move's stored before-score to its after-score, not from the displayed
        // value.
        StartCoroutine(IncrementScore(OpponentScoreText, opponentMove.ScoreBeforeMove, opponentMove.ScoreAfterMove, 1f / score));
        // The field is set for the same reason as in ValidateMove: the coroutine owns the text.
        this.opponentScore = opponentMove.ScoreAfterMove;

        OpponentMultiplier = opponentMove.MultiplierAfterMove;
        ResetSelectionScore();
    }

    #region Stripes Mask
    public void UpdateStripesMask(bool isWord)
    {
        // Outside the Playing state, the mask and the animation are left untouched.
        if (Singleton<GameManager>.Instance.CurrentScreenState != GameScreenStates.Playing)
        {
            return;
        }
        // A zero Peak would make the ratio infinite or NaN, so the fill is skipped. For example, a
        // selection of 30 with Peak 120 targets 0.25.
        if (peak != 0 )
        {
            // The string forms are used because StopCoroutine with a name only stops coroutines
            // started by that name; stopping first keeps a single fill animation running.
            StopCoroutine("LerpMaskFill");
            StartCoroutine("LerpMaskFill", SelectionScore / (float)Peak);
        }
        // The stripes animate once the selection reaches the threshold and forms a valid word.
        stripesAnimator.SetBool(GameConstants.Anim_Animate, SelectionScore >= Peak && isWord);
        
    }


    private IEnumerator LerpMaskFill(float target)
    {
        float overTime = 1.0F;
        float startTime = Time.time;
        while ((Time.time < startTime + overTime))
        {
            // Each frame lerps from the current fill toward target while t rises from 0 to 1 over
            // one second, so the motion eases. The clamp keeps an over-threshold ratio such as 1.5
            // at a full mask.
            maskFill = Mathf.Clamp(Mathf.Lerp(maskFill, target, (Time.time - startTime) / overTime), 0f, 1f);
            stripesMask.fillAmount = maskFill;
            yield return null;
        }
    }

    public void ResetStripesMask()
    {
        // Unlike UpdateStripesMask, this runs in any screen state.
        StopCoroutine("LerpMaskFill");
        stripesMask.fillAmount = 0f;
        stripesAnimator.SetBool(GameConstants.Anim_Animate, false);
    }
    #endregion 
}
