using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Class <c>InvitationScript</c> holds and
/// displays all information about invitations/pending games
/// </summary>
public class InvitationScript : GameButton<GameInfo> {

    /// <summary>The flag of the language of the game</summary>
    [SerializeField]
    protected Image languageFlag;

    /// <summary>The text displaying how long this invitation has been sent</summary>
    [SerializeField]
    private Text invitationTime;

    #region SET UI ######################################################
    /// <summary>
    /// Sets the default UI for this button
    /// </summary>
    protected override void SetDefaultUI() {
        base.SetDefaultUI();
        if (ItemInfo.IsNull()) {
            Debug.LogWarningFormat("ItemInfo is null!");
            return;
        }
        // Refreshes the invitation age at once and then every 60 seconds until the info or text is
        // gone.
        InvokeRepeating("UpdateTime", 0f, 60f);
        opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(ItemInfo.OpponentId, "OPPONENT", true);
        // This first value uses the creation time, as the repeated refreshes in UpdateTime do.
        invitationTime.SetText(ItemInfo.CreationTime.Ago());
        languageFlag.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Language-{0}", ItemInfo.Language.Stringify(false)), true);
    }
    #endregion SET UI


    #region EVENT HANDLING ######################################################
    public override void OnPointerUp(PointerEventData eventData) {
        base.OnPointerUp(eventData);
        // Long press is switched off after every release and every enable, so invitations respond
        // only to a plain tap.
        allowLongpress = false;
    }
    protected override void OnEnable() {
        base.OnEnable();
        allowLongpress = false;
    }
    protected override void Awake() {
        // Replaces the base Awake entirely, so only these three references are set up here.
        gamesListManager = Singleton<GamesListManager>.Instance;
        buttonAnimator = GetComponent<Animator>();
        buttonImage = GetComponent<Image>();
    }

    /// <summary>
    /// Update the object if it gets modified
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void UpdateUI(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
        switch (args.PropertyName) {
            case GameInfo.GAME_STATE:
                switch (ItemInfo.State) {
                    case GameStates.Playing:
                    case GameStates.P1Waiting:
                        // Playing or P1Waiting means the invitation was accepted; the button stops
                        // listening because the game is now shown as an ongoing game.
                        gamesListManager.OnInvitationAccepted(this, ItemInfo);
                        UnsubscribeToChanges();
                        break;
                    case GameStates.MatchmakingTimedOut:
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                    case GameStates.P1Canceled:
                    case GameStates.P2Rejected:
                        // Every ending state removes the invitation; unsubscribing keeps later
                        // changes from reaching this button.
                        gamesListManager.OnInvitationEnded(this, ItemInfo);
                        UnsubscribeToChanges();
                        break;
                    default:
                        Debug.LogWarningFormat(this, "Invitation state unexpected: {0}, Game={1}", ItemInfo.State, ItemInfo);
                        break;

                }
                break;
            case GameInfo.CACHED_EVENTS:
                // Cached events are expected for invitations but show nothing here, so they are
                // ignored without a warning.
                break;
            default:
                Debug.LogWarningFormat(this, "Invitation update not handled: {0}, Game={1}", args.PropertyName, ItemInfo);
                break;
        }
    }
    #endregion EVENT HANDLING    


    #region UI UPDATERS ######################################################
    /// <summary>
    /// Updates the time of this button
    /// </summary>
    private void UpdateTime() {
        if (ItemInfo != null && invitationTime != null) {
            invitationTime.SetText(ItemInfo.CreationTime.Ago());
        } else {
            CancelInvoke("UpdateTime");
        }
    }
    #endregion UI UPDATERS


    #region Button Events ######################################################
    /// <summary>
    /// Opens the invitation confirmation dialog.
    /// </summary>
    public void OpenInvitationDialog() {
        Singleton<UIManager>.Instance.OpenPlayerInvitationDialog(this, opponentScript.ItemInfo);
    }
    #endregion Button Events


    #region YES/NO ANSWERS ######################################################
    /// <summary>
    /// Defined userflow for when an incoming invitation is declined
    /// </summary>
    internal void DeclineInvitation() {        
        Singleton<DataManager>.Instance.Resign(ItemInfo);
    }

    /// <summary>
    /// Defined userflow for when an incoming invitation is accepted
    /// </summary>
    internal void AcceptInvitation() {
        // The game id, type, screen state and language are all set before the selector panel
        // opens, so the panel starts from the accepted game.
        GamesListManager.CurrentGameId = ItemInfo.Id;
        Singleton<GameManager>.Instance.CurrentGameType = GameTypes.Challenge;
        Singleton<GameManager>.Instance.CurrentScreenState = GameScreenStates.SelectingWorduken;
        Singleton<GameManager>.Instance.CurrentGameLanguage = ItemInfo.Language;
        Singleton<UIManager>.Instance.OpenWordukensSelectorPanel(true);
    }
    #endregion YES/NO ANSWERS
}
