/*
 * Shows the end-of-game panel and lets the player share a screenshot of it. SetUpGameOverScreen
 * stores the ended game, sets up the opponent card and challenge button, switches the win, loss
 * and draw tags, fills both players' stat texts and then opens the panel. The share button starts
 * a coroutine that captures the screen, waits up to five seconds for the file to appear and then
 * asks for storage write permission. Only when permission is granted does it build a result
 * message from the stored game and pass the image and text to the share plugin. The screenshot
 * path is kept in a field so the permission callback can read what the coroutine wrote.
 */
using Photon;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameOverPanel : PanelScript {
    [SerializeField]
    private GameObject playerWinnerTag;
    [SerializeField]
    private GameObject opponnetWinnerTag;
    [SerializeField]
    private GameObject drawTag;
    [SerializeField]
    private MovesListManager movesListManager;

    [SerializeField]
    private Transform overviewSubscreen;
    [SerializeField]
    private Text bestWordText;
    [SerializeField]
    private Text longestWordText;
    [SerializeField]
    private Text averageWordScoreText;
    [SerializeField]
    private Text averageWordLengthText;
    [SerializeField]
    private Text finalScoreText;
    [SerializeField]
    private Text finalMultiplierText;

    [SerializeField]
    private Text opponentBestWordText;
    [SerializeField]
    private Text opponentLongestWordText;
    [SerializeField]
    private Text opponentAverageWordScoreText;
    [SerializeField]
    private Text opponentAverageWordLengthText;
    [SerializeField]
    private Text opponentFinalScoreText;
    [SerializeField]
    private Text opponentFinalMultiplierText;

    [SerializeField]
    private PlayerScript opponentScript;

    [SerializeField]
    private Button shareButton;

    public const int shareScreenshotPermissionsRequestCode = 1003;
    /// <summary>
    /// Goes last in the screenshot file name, after the player id, game id and timestamp.
    /// </summary>
    private string screenshotFileNameSuffix = "GameOverScreenShot.jpg";

    /// <summary>
    /// Written by the capture coroutine before the permission request and read in the
    /// permission-granted callback.
    /// </summary>
    private string filePath;
    private const float screenShotTimeOut = 5f;
    /// <summary>
    /// Runtime only and set by SetUpGameOverScreen, which must run before sharing because
    /// ShareScreenShot and the file name both read it.
    /// </summary>
    [NonSerialized]
    private GameInfo currentEndedGame;

    [SerializeField]
    private GameObject challengeButtonGameObject;

    [SerializeField]
    private AndroidPermissionsPlugin androidPermissionsPlugin;
    [SerializeField]
    private AndroidSharePlugin androidSharePlugin;

    protected override void Awake() {
        base.Awake();
        shareButton.SetOnClick(TakeGameOverScreenShot);
    }

    public void SetUpGameOverScreen(GameInfo gameInfo) {
        currentEndedGame = gameInfo;

        opponentScript.IsBot = gameInfo.IsSinglePlayerGame;
        // A placeholder opponent is used for a multiplayer random game that the second player
        // never joined.
        opponentScript.IsDefaultOpponent = gameInfo.IsMultiPlayerGame && gameInfo.GameType == GameTypes.Random && !gameInfo.BothPlayersJoined;

        // Only a real human opponent gets a profile lookup and the challenge button, so bots and
        // placeholders cannot be challenged.
        if (!opponentScript.IsBot && !opponentScript.IsDefaultOpponent) {
            opponentScript.ItemInfo = Singleton<ProfileManager>.Instance.GetProfile(gameInfo.OpponentId, "OPPONENT", true);
            challengeButtonGameObject.SetActiveSafe(true);
        }
        else {
            challengeButtonGameObject.SetActiveSafe(false);
        }

        playerWinnerTag.SetActiveSafe(gameInfo.Won);
        opponnetWinnerTag.SetActiveSafe(gameInfo.Lost);
        drawTag.SetActiveSafe(gameInfo.Draw);
        // The overview cards are hidden when no turn was played, which is when TurnNumber is 0.
        overviewSubscreen.gameObject.SetActiveSafe(gameInfo.TurnNumber > 0);

        FillCards(gameInfo);
        movesListManager.OnGameOver(gameInfo);

        // Opening comes last so the panel appears already filled.
        Singleton<UIManager>.Instance.OpenGameOverPanel();
    }

    void FillCards(GameInfo gameInfo) {
        averageWordScoreText.SetText(gameInfo.LocalPlayerAverageScore);
        opponentAverageWordScoreText.SetText(gameInfo.OpponentAverageScore);

        bestWordText.SetText(gameInfo.LocalPlayerBestWord);
        opponentBestWordText.SetText(gameInfo.OpponentBestWord);
        longestWordText.SetText(gameInfo.LocalPlayerLongestWord);
        opponentLongestWordText.SetText(gameInfo.OpponentLongestWord);

        averageWordLengthText.SetText(gameInfo.LocalPlayerAverageLength);
        opponentAverageWordLengthText.SetText(gameInfo.OpponentAverageLength);
        finalMultiplierText.SetText(gameInfo.LocalPlayerMultiplier);
        opponentFinalMultiplierText.SetText(gameInfo.OpponentMultiplier);
        finalScoreText.SetText(gameInfo.LocalPlayerScore);
        opponentFinalScoreText.SetText(gameInfo.OpponentScore);
    }
    
    private void GetScreenShotSharingPermssions() {
        // On grant, the path stored by the coroutine is shared; on denial an error is shown and
        // nothing is shared.
        androidPermissionsPlugin.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE", permission => {
            ShareScreenShot(filePath);
        }, permissions => {
            Singleton<UIManager>.Instance.DisplayErrorMessage("Permission Denied!", true);
        }
        );
    }

    private void TakeGameOverScreenShot() {
        // The coroutine is started by its name, so this string must match the method name exactly.
        StartCoroutine("TakeGameOverScreenShotCoroutine");
    }

    private void ShareScreenShot(string path) {
        string text = string.Empty;

        // The outcome flags are checked in the order won, lost, draw; if none is set, an error is
        // logged and sharing goes ahead with empty text.
        if(currentEndedGame.Won)
            text = string.Format("I've just beat {0} in a SOLDARO game! Play now. {1}", currentEndedGame.OpponentName, DynamicLinksHandler.AppLink);
        else if (currentEndedGame.Lost)
            text = string.Format("I've just lost a SOLDARO game against {0}! Play now. {1}", currentEndedGame.OpponentName, DynamicLinksHandler.AppLink);
        else if (currentEndedGame.Draw)
            text = string.Format("I've just tied a SOLDARO game against {0}! Play now. {1}", currentEndedGame.OpponentName, DynamicLinksHandler.AppLink);
        else
            Debug.LogErrorFormat("Unexpected State on GameOver for Game:{0}", currentEndedGame);

        androidSharePlugin.ShareImageAndText(path, text);
    }

    private IEnumerator TakeGameOverScreenShotCoroutine() {
        // The millisecond timestamp gives repeated shares of the same game distinct file names.
        var fileName = string.Format("{0}_{1}_{2}_{3}", ProfileManager.LocalPlayFabId, currentEndedGame.Id, DateTime.Now.ToString("yyyyMMddHHmmssfff"), screenshotFileNameSuffix);
        // The full path is used for the existence check, while the capture call receives only the
        // bare file name.
        filePath = System.IO.Path.Combine(Application.persistentDataPath, fileName);

        // The capture is not on disk right after this call, which is why the loop below polls for
        // the file.
        Application.CaptureScreenshot(fileName);

        // The file is polled once per frame; after 5 seconds of game time the coroutine logs and
        // stops without asking for permission.
        float startTime = Time.time;
        while (!System.IO.File.Exists(filePath)) {
            if (Time.time - startTime >= screenShotTimeOut) {
                Debug.LogErrorFormat("TakeGameOverScreenShotCoroutine File {0} NotFound TimeOut ({1}s).", filePath, screenShotTimeOut);
                yield break;
            }

            yield return null;
        }

        GetScreenShotSharingPermssions();
    }

}
