using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class <c>GameScript</c> holds and
/// displays all information about games that aren't finished
/// </summary>
public class GameScript : GameButton<GameInfo> {

    /// <summary>The flag of the language of the game</summary>
    [SerializeField]
    protected Image languageFlag;

    /// <summary>The current round of the game</summary>
    [SerializeField]
    protected Text currentRound;

    /// <summary>The time since the last move</summary>
    [SerializeField]
    protected Text timeSinceMove;

    /// <summary>The cached event warning icon</summary>
    [SerializeField]
    protected GameObject pendingEventsWarning;


    protected override void Awake() {
        // Keep observing changes to the game while this button is disabled
        base.Awake();
        // Set after base.Awake() so the base setup cannot overwrite it; the list keeps reacting to
        // state changes of hidden buttons.
        observeWhenDisabled = true;
    }

    /// <summary>
    /// Restores the player colors and resets the animator
    /// </summary>
    public override void SetAnimatorBackToNormal() {
        // Colors are restored before the base reset so the animator returns to the player's colors
        // rather than leftover animation colors.
        ChangeMaterialColors(playerColor, opponentColor);
        base.SetAnimatorBackToNormal();
    }



    /// <summary>
    /// Sets the default UI for this button
    /// </summary>
    protected override void SetDefaultUI() {
        base.SetDefaultUI();
        // Without game info nothing below can be filled in, so the button keeps only the base
        // default UI.
        if (ItemInfo.IsNull()) {
            Debug.LogWarningFormat("ItemInfo is null!");
            return;
        }
        ChangeMaterialColors(playerColor, opponentColor);
        // Refreshes the last-move text at once and then every 60 seconds; UpdateTime cancels the
        // repeat itself once the info or text is gone.
        InvokeRepeating("UpdateTime", 0f, 60f);
        // RoundNumber is zero-based, so the stored value 0 is shown as round 1.
        currentRound.SetText("ROUND {0},", ItemInfo.RoundNumber + 1);
        languageFlag.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Language-{0}", ItemInfo.Language.Stringify(false)), true);
        UpdateDomination();
        opponentScript.IsBot = ItemInfo.IsSinglePlayerGame;
        // A random multiplayer game whose opponent has not joined yet has no real opponent
        // profile, so a default opponent is shown instead.
        opponentScript.IsDefaultOpponent = ItemInfo.IsMultiPlayerGame && ItemInfo.GameType == GameTypes.Random && !ItemInfo.BothPlayersJoined;
        // Profiles are only fetched for real human opponents; bots and default opponents have
        // none.
        if (!opponentScript.IsBot && !opponentScript.IsDefaultOpponent)
            opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(ItemInfo.OpponentId, "OPPONENT", true);
        pendingEventsWarning.SetActiveSafe(ItemInfo.HasCachedEvents);
    }



    /// <summary>
    /// Updates the game button based on events from the Game object
    /// </summary>
    /// <param name="args">The event arguments.</param>
    protected override void UpdateUI(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
        // Only the listed property names change this button; any other name is ignored.
        switch (args.PropertyName) {
            case GameInfo.GAME_STATE:
                switch (ItemInfo.State) {
                    case GameStates.UnmatchedWaiting:
                    case GameStates.Playing:
                    case GameStates.P1Waiting:
                    case GameStates.P2Waiting:
                    case GameStates.Blocked:
                        // Every still-running state keeps the game in the ongoing list and only
                        // refreshes its position or content.
                        gamesListManager.OnGameUpdated(this, ItemInfo);
                        break;
                    case GameStates.MatchmakingTimedOut:
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                    case GameStates.TimedOutDraw:
                    case GameStates.TimedOutP1Won:
                    case GameStates.TimedOutP2Won:
                    case GameStates.EndedDraw:
                    case GameStates.EndedP1Won:
                    case GameStates.EndedP2Won:
                    case GameStates.P1Canceled:
                    case GameStates.P2Rejected:
                        // Every finished, canceled or rejected state hands the game to the list
                        // manager so it can leave the ongoing list.
                        gamesListManager.OnGameEnded(this, ItemInfo);
                        break;

                }
                break;
            case GameInfo.OPPONENT_ID:
                // The opponent can be assigned later, for example after random matchmaking, so the
                // profile is looked up again.
                opponentScript.IsDefaultOpponent = false;
                opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(ItemInfo.OpponentId, "OPPONENT", true);
                break;
            case GameInfo.ROUND_NUMBER:
                if(currentRound != null)
                currentRound.SetText("Round°{0},", ItemInfo.RoundNumber + 1);
                // A new round changes both scores and the last move time, so both are refreshed
                // together.
                UpdateDomination();
                UpdateTime();
                break;
            case GameInfo.CACHED_EVENTS:
                pendingEventsWarning.SetActiveSafe(ItemInfo.HasCachedEvents);
                break;
        }
    }

    /// <summary>
    /// Recalculates the score domination bar
    /// </summary>
    private void UpdateDomination() {
        // The bar gives the local share of the total, e.g. 30 and 10 points give 30 / 40 = 0.75.
        int total = ItemInfo.LocalPlayerScore + ItemInfo.OpponentScore;
        float domination;
        // Before any round is played, or while both scores are zero, the bar stays centered and a
        // division by zero is avoided.
        if (ItemInfo.RoundNumber == 0 || total == 0)
            domination = 0.5f;
        else
            domination = (float) ItemInfo.LocalPlayerScore / (float) total;
        SetDomination(domination);
    }

    /// <summary>
    /// Updates the time since the last move
    /// </summary>
    private void UpdateTime() {
        if (ItemInfo != null && timeSinceMove != null) {
            timeSinceMove.SetText(ItemInfo.LastRoundTimeStamp.Ago());
        } else {
            CancelInvoke("UpdateTime");
        }
    }

    /// <summary>
    /// Called when this object is disabled (currently when it's despawned)
    /// </summary>
    public void OnDespawn() {
        // Despawned buttons are reused, so they stop listening to the old game and stop the
        // repeating timer.
        UnsubscribeToChanges();
        CancelInvoke("UpdateTime");
    }



    #region Button Events ######################################################
    /// <summary>
    /// Open the dialog to ask to resign the game
    /// </summary>
    public void ResignGameDialog() {
        // Before both players have joined there is nothing to resign, so the pending random game
        // is canceled instead.
        if (ItemInfo.BothPlayersJoined)
            Singleton<UIManager>.Instance.OpenGameResignationDialog(this);
        else
            Singleton<UIManager>.Instance.OpenCancelRandomGameDialog(this);
    }

    /// <summary>
    /// When the ongoing game is clicked
    /// </summary>
    public void OpenGame() {
        Singleton<GameManager>.Instance.OnOngoingGameClicked(this, ItemInfo);
    }

    /// <summary>
    /// Open the dialog to confirm the cancellation of an invitation
    /// </summary>
    public void CancelInvitationDialog() {
        Singleton<UIManager>.Instance.OpenCancelInvitationDialog(this, opponentScript.ItemInfo);
    }

    /// <summary>
    /// Cancel this invitation
    /// </summary>
    internal void CancelInvitation() {
        Singleton<DataManager>.Instance.Resign(ItemInfo);
    }
    #endregion Button Events


    /// <summary>
    /// Resigns this game
    /// </summary>
    internal void Resign() {
        // Multiplayer resignations go through the data manager; single-player games against the
        // bot are resigned locally.
        if (ItemInfo.IsMultiPlayerGame)
            Singleton<DataManager>.Instance.Resign(ItemInfo);
        else
            ItemInfo.OnLocalPlayerResigned();
    }

}
