using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A finished game in the games list: its result, the final scores, its language and the
/// opponent. Opening it shows the game over screen (or the last move first); it can be deleted.
/// </summary>
public class EndedGameScript : GameButton<GameInfo>
{
    [SerializeField]
    private Image languageFlag;
    [SerializeField]
    private Text resultText;
    [SerializeField]
    private Text scoreText;

    protected override void SetDefaultUI()
    {
        base.SetDefaultUI();
        if (ItemInfo.IsNull())
        {
            return;
        }
        ChangeMaterialColors(playerColor, opponentColor);
        if (languageFlag != null)
        {
            languageFlag.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Language-{0}", ItemInfo.Language.Stringify(false)), true);
        }
        if (resultText != null)
        {
            resultText.SetText(ResultName(ItemInfo));
        }
        if (scoreText != null)
        {
            scoreText.SetText("{0} - {1}", ItemInfo.LocalPlayerScore, ItemInfo.OpponentScore);
        }
        int total = ItemInfo.LocalPlayerScore + ItemInfo.OpponentScore;
        SetDomination(total == 0 ? 0.5f : (float)ItemInfo.LocalPlayerScore / total);
        opponentScript.IsBot = ItemInfo.IsSinglePlayerGame;
        opponentScript.IsDefaultOpponent = !ItemInfo.IsSinglePlayerGame && ItemInfo.OpponentId.IsNullOrEmpty();
        if (!opponentScript.IsBot && !opponentScript.IsDefaultOpponent)
        {
            opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(ItemInfo.OpponentId, "OPPONENT", true);
        }
    }

    private static string ResultName(GameInfo game)
    {
        if (game.ChallengeDeclined)
        {
            return "DECLINED";
        }
        if (game.ChallengeCanceled)
        {
            return "CANCELED";
        }
        if (game.State == GameStates.MatchmakingTimedOut)
        {
            return "NO OPPONENT";
        }
        if (game.Won)
        {
            return "WON";
        }
        return game.Draw ? "DRAW" : "LOST";
    }

    /// <summary>
    /// Click handler: opens the game.
    /// </summary>
    public void OpenGame()
    {
        Singleton<GameManager>.Instance.OnEndedGameClicked(this, ItemInfo);
    }

    /// <summary>
    /// Long press handler: asks whether to delete the game.
    /// </summary>
    public void DeleteGameDialog()
    {
        Singleton<UIManager>.Instance.OpenGameDeletionDialog(this);
    }

    /// <summary>
    /// Removes the game from the list, and from the server for an online game.
    /// </summary>
    public void DeleteGame()
    {
        UnsubscribeToChanges();
        if (ItemInfo.IsMultiPlayerGame)
        {
            Singleton<DataManager>.Instance.SendGamesToDelete(new[] { ItemInfo.Id });
        }
        Singleton<GamesListManager>.Instance.DeleteGame(this, ItemInfo);
    }
}
