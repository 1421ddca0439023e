/*
 * Lets a button start a challenge against the opponent player. A click opens the challenge dialog
 * only for an opponent who is neither a bot nor the default. StartChallenge works out from the
 * current screen state whether a game is under way and, if so, asks the game manager to quit it.
 * It then records the challenge state, opponent and game type, and opens the selector panel itself
 * only when nothing was quit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChallengeScript : MonoBehaviour
{
    [SerializeField]
    private PlayerScript opponentPlayer;

    private UIManager uiManager;
    private GameManager gameManager;

    public void Awake()
    {
        uiManager = Singleton<UIManager>.Instance;
        gameManager = Singleton<GameManager>.Instance;

        var button = GetComponent<Button>();
        button.SetOnClick(() =>
        {
            if (!opponentPlayer.IsBot && !opponentPlayer.IsDefaultOpponent)     // only non-bot and non-default players can be challenged
                uiManager.OpenChallengeDialog(this, opponentPlayer.ItemInfo);
            else
                Debug.LogWarning("No player to challenge!");
        });
    }

    public void StartChallenge()
    {
        var isExistingGameInProgress = false;

        // Menu-like states count as a game in progress only while a current game id is still
        // recorded; every match state counts outright.
        switch (gameManager.CurrentScreenState)
        {
            case GameScreenStates.MainMenu:
            case GameScreenStates.SelectingWorduken:
            case GameScreenStates.GameOver:
            case GameScreenStates.Quitting:
                isExistingGameInProgress = !GamesListManager.CurrentGameId.IsNullOrEmpty();
                break;
            case GameScreenStates.Generating:
            case GameScreenStates.Playing:
            case GameScreenStates.Paused:
            case GameScreenStates.Clearing:
            case GameScreenStates.Replay:
            case GameScreenStates.WaitingForOpponent:
                isExistingGameInProgress = true;
                break;
            default:
                // Any state not listed throws, so a new screen state must be placed in one group
                // here.
                throw new System.ArgumentOutOfRangeException(string.Format("CurrentScreenState={0}", gameManager.CurrentScreenState.Stringify()));
        }

        if (isExistingGameInProgress)
        {
            gameManager.OnQuitGameRequested();     // this will start a new challenge on quit
        }

        // These three fields are written in both branches, after any quit request has returned.
        gameManager.CurrentScreenState = GameScreenStates.SelectingWorduken;
        gameManager.CurrentGameOpponent = opponentPlayer.ItemInfo.Id;
        gameManager.CurrentGameType = GameTypes.Challenge;

        // When a game was quit, the panel is not opened here and the quit path is left to
        // continue.
        if (!isExistingGameInProgress)
            uiManager.OpenWordukensSelectorPanel(true);
    }
}
