/*
 * Shows a player's stats in six text fields. SetDefaultUI fills all of them from ItemInfo, and
 * UpdateUI redraws only the field matching a changed property name.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

public class ObservableStats : ObservableBehaviour<PlayerStatsInfo>
{
    [SerializeField]
    private Text longestWord;

    [SerializeField]
    private Text hiScoreWord;

    [SerializeField]
    private Text hiScoreGame;

    [SerializeField]
    private Text bestAvgLength;

    [SerializeField]
    private Text bestAvgScore;

    [SerializeField]
    private Text hiMultiplier;

    protected override void SetDefaultUI()
    {
        base.SetDefaultUI();

        // Without stats, the fields keep whatever text they already had.
        if (ItemInfo.IsNull())
        {
            return;
        }
        longestWord.text = ItemInfo.LongestWord;
        hiScoreWord.SetText("{0} ({1})",ItemInfo.HiScoreMoveWord,ItemInfo.HiScoreMove);
        hiScoreGame.text = ItemInfo.HiScoreGame.ToString();
        bestAvgLength.text = ItemInfo.AvgLengthMove.ToString();
        bestAvgScore.text = ItemInfo.AvgScoreMove.ToString();
        hiMultiplier.text = ItemInfo.HiMultiplier.ToString();
    }

    protected override void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
        base.UpdateUI(sender, args);
        // Reads values from the sender, not from ItemInfo.
        var stats = sender as PlayerStatsInfo;
        switch (args.PropertyName)
        {
            // Both the move score and its word feed one combined "word (score)" field, so either
            // change rebuilds it.
            case PlayerStatsInfo.HI_SCORE_MOVE:
                hiScoreWord.SetText("{0} ({1})", stats.HiScoreMoveWord, stats.HiScoreMove);
                break;
            case PlayerStatsInfo.HI_SCORE_WORD:
                hiScoreWord.SetText("{0} ({1})", stats.HiScoreMoveWord, stats.HiScoreMove);
                break;
            case PlayerStatsInfo.AVG_LENGTH_MOVE:
                bestAvgLength.text = stats.AvgLengthMove.ToString();
                break;
            case PlayerStatsInfo.AVG_SCORE_MOVE:
                bestAvgScore.text = stats.AvgScoreMove.ToString();
                break;
            case PlayerStatsInfo.HI_MULTIPLIER:
                hiMultiplier.text = stats.HiMultiplier.ToString();
                break;
            case PlayerStatsInfo.LONGEST_WORD:
                longestWord.text = stats.LongestWord;
                break;
            case PlayerStatsInfo.HI_SCORE_GAME:
                hiScoreGame.text = stats.HiScoreGame.ToString();
                break;
        }
    }

}
