/*
 * Fills one reusable dialog with a title, an icon, body text and pooled buttons, chosen by a
 * DialogTypes value. AssignDialogProperties sets the text and shows or hides the opponent block,
 * then passes the same type and script object to InstantiateDialogButtons. That method spawns up
 * to two buttons through CreateButton, and each button's click action acts on the script object.
 * Start caches the icons and the PoolManager and UIManager singletons, so a dialog can only be
 * filled after Start has run. Spawned buttons stay under buttonsHolder until DespawnButtons
 * returns them to the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogUIScript : MonoBehaviour
{
    #region SerializedFields

    /// <summary>
    /// Prefab spawned from the pool for each dialog button; DespawnButtons uses the same prefab to
    /// return the children it spawned.
    /// </summary>
    [SerializeField]
    GameObject ButtonPrefab;

    /// <summary>
    /// Parent of the spawned buttons. CreateButton only adds to it, so filling the dialog again
    /// without DespawnButtons adds new buttons beside the old ones.
    /// </summary>
    [SerializeField]
    GameObject buttonsHolder;

    /// <summary>
    /// Each handled case in AssignDialogProperties sets this block's active state, either hiding it
    /// or showing it through SetOpponentUI. Without that, a reused panel would keep showing the
    /// opponent from an earlier dialog.
    /// </summary>
    [SerializeField]
    GameObject opponentProfile;

    [SerializeField]
    Text dialogTitle;

    [SerializeField]
    Text contentText;

    [SerializeField]
    Image opponentPic;

    [SerializeField]
    Image dialogIcon;

    #endregion

    #region Sprites
    /// <summary>
    /// Loaded once in Start and shared by every confirming button and by the OK buttons of
    /// DismissButton and GameLimitReached.
    /// </summary>
    private Sprite acceptIcon;
    private Sprite cancelIcon;
    #endregion

    /// <summary>
    /// Cached in Start; CreateButton and DespawnButtons need poolManager, and most button actions
    /// use uiManager to close the dialog.
    /// </summary>
    PoolManager poolManager;
    UIManager uiManager;

    /// <summary>
    /// Until this runs the icons and both manager references are unset, and AssignDialogProperties
    /// depends on all of them.
    /// </summary>
    void Start()
    {
        cancelIcon = SpriteDpiManager.GetSpriteByName("Icon-Cancel");
        acceptIcon = SpriteDpiManager.GetSpriteByName("Icon-Validate");

        poolManager = PoolManager.Instance;
        uiManager = UIManager.Instance;
    }

    /// <summary>
    /// Which argument holds what depends on the type. "script" is the object the buttons act on and
    /// "data" is what the text shows: a SoldaRoProfile for opponent dialogs, a WordukenInfo for
    /// worduken warnings, a message for Errors and the word for ValidationConfirmation.
    /// </summary>
    public void AssignDialogProperties(DialogTypes type, object script = null, object data = null)
    {
        // A type with no case here, such as Undefined, leaves the previous title, icon and text in
        // place, and InstantiateDialogButtons then adds no buttons for it either.
        switch (type)
        {
            case DialogTypes.GameDeletion:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "DELETE GAME";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Delete"));
                contentText.text = "ARE YOU SURE YOU WANT TO DELETE THIS GAME?";
                break;
            case DialogTypes.GameResignation:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "RESIGN GAME";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Resign"));
                contentText.text = "ARE YOU SURE YOU WANT TO RESIGN FROM THIS GAME?";
                break;
            case DialogTypes.CancelRandom:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "CANCEL GAME";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Resign"));
                contentText.text = "ARE YOU SURE YOU WANT TO ABANDON THIS UNMATCHED GAME?";
                break;
            case DialogTypes.PlayerInvitation:
                // Both the avatar and the name in the text come from this cast, so data must be a
                // SoldaRoProfile for this type.
                var opponent = data as SoldaRoProfile;
                SetOpponentUI(opponent);

                dialogTitle.text = "YOU RECEIVED A CHALLENGE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Challenge"));
                // ToUpperInvariant gives the same capitals on every device culture, which keeps
                // the name in line with the all-caps text around it.
                contentText.SetText("{0} \n WANT TO CHALLENGE YOU TO A GAME.\n ACCEPT?", opponent.PlayerName.ToUpperInvariant());
                break;
            case DialogTypes.InternetAccessLost:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "CONNECTION LOST";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-InternetError"));
                contentText.text = "YOUR INTERNET CONNECTION SEEMS TO BE DOWN, PLEASE CHECK IT AND TRY AGAIN.";
                break;
            case DialogTypes.LogOut:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "LOGGING OUT";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-SignOut"));
                contentText.text = "ARE YOU SURE YOU WANT TO LOG OUT?";
                break;
            case DialogTypes.ChallengeOpponent:
                // Reuses the opponent variable declared in the PlayerInvitation case, because all
                // switch sections share one scope.
                opponent = data as SoldaRoProfile;
                SetOpponentUI(opponent);

                dialogTitle.text = "CHALLENGE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Challenge"));
                contentText.SetText("DO YOU WANT TO CHALLENGE\n {0}\n TO A NEW GAME?", opponent.PlayerName.ToUpperInvariant());
                break;
            case DialogTypes.GameLimitReached:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "GAME LIMIT REACHED";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                contentText.text = "YOU HAVE REACHED THE MAXIMUM NUMBER OF SIMULTANEOUS GAMES ALLOWED.";
                break;
            case DialogTypes.CancelInvitation:
                // Shows the opponent's avatar, but unlike the two challenge types the body text
                // does not include the name.
                SetOpponentUI(data as SoldaRoProfile);

                dialogTitle.text = "CANCEL INVITATION";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Delete"));
                contentText.text = "ARE YOU SURE YOU WANT TO CANCEL THIS INVITATION?";

                break;
            case DialogTypes.Quit:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "QUIT GAME";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Delete"));
                contentText.text = "ARE YOU SURE YOU WANT TO QUIT?";
                break;
            case DialogTypes.Errors:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "OOOPS!";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // The message passed as data is turned into text with Stringify and upper-cased to
                // match the other dialogs.
                contentText.text = data.Stringify().ToUpperInvariant();
                break;
            case DialogTypes.LoseWordukenOnQuit:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "WORDUKEN IN USE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // The four LoseWorduken cases differ only in the action named in the sentence.
                // Each one reads the worduken type from a WordukenInfo passed as data, while the
                // matching buttons act on the object passed as script.
                var wordukenDataQuit = data as WordukenInfo;
                contentText.text = string.Format("IF YOU LEAVE THE GAME YOU WILL LOSE THE ACTIVE {0} WORDUKEN",
                    wordukenDataQuit.Type.Stringify().ToUpperInvariant());
                break;
            case DialogTypes.LoseWordukenOnClearAll:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "WORDUKEN IN USE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                var wordukenDataClearAll = data as WordukenInfo;
                contentText.text = string.Format("IF YOU CLEAR THE SELECTION YOU WILL LOSE THE ACTIVE {0} WORDUKEN",
                    wordukenDataClearAll.Type.Stringify().ToUpperInvariant());
                break;
            case DialogTypes.LoseWordukenOnClearLast:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "WORDUKEN IN USE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                var wordukenDataLast = data as WordukenInfo;
                contentText.text = string.Format("IF YOU CLEAR THE LAST TILE YOU WILL LOSE THE ACTIVE {0} WORDUKEN",
                    wordukenDataLast.Type.Stringify().ToUpperInvariant());
                break;
            case DialogTypes.LoseWordukenOnJump:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "WORDUKEN IN USE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                var wordukenDataJump = data as WordukenInfo;
                contentText.text = string.Format("IF YOU JUMP TO A PREVIOUS TILE YOU WILL LOSE THE ACTIVE {0} WORDUKEN",
                    wordukenDataJump.Type.Stringify().ToUpperInvariant());
                break;
            case DialogTypes.PurchaseConfirmation:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "CONFIRM PURCHASE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // The pack name comes from script, the same StorePackUI whose Purchase the YES
                // button calls. Line breaks are removed so the name reads as one run inside the
                // sentence: "GOLD\nPACK" becomes "GOLDPACK".
                var itemPackUi = script as StorePackUI;
                contentText.text = string.Format("DO YOU WANT TO PURCHASE {0}?", itemPackUi.DisplayName.Replace("\n", string.Empty));
                break;
            case DialogTypes.WordukenLimitReached:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "WORDUKEN LIMIT EXCEEDED";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // The clicked slot comes from script and its ItemInfo supplies the type. The count
                // is the literal 1, so the text always reads "ONLY 1" followed by the upper-cased
                // type.
                var clickedSlot = script as GenericWorduken;
                var slotWorduken = clickedSlot.ItemInfo;
                contentText.text = string.Format("ONLY {0} WORODUKEN OF TYPE {1} CAN BE EQUIPED!",
                    1, slotWorduken.Type.Stringify().ToUpperInvariant());
                break;
            case DialogTypes.UseWorduken:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "CONFIRM WORDUKEN USE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // Reuses clickedSlot and slotWorduken from the previous case; the same
                // GenericWorduken later receives Use from the YES button.
                clickedSlot = script as GenericWorduken;
                slotWorduken = clickedSlot.ItemInfo;
                contentText.text = string.Format("ARE YOU SURE YOU WANT TO USE {0} WORDUKEN?",
                    slotWorduken.Type.Stringify().ToUpperInvariant());

                break;
            case DialogTypes.ValidationConfirmation:
                opponentProfile.SetActiveSafe(false);

                dialogTitle.text = "VALIDATE MOVE";
                dialogIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Error"));
                // "as string" yields null for anything that is not a string, and string.Format
                // writes a null argument as empty text. The question then reads "ARE YOU SURE YOU
                // WANT TO PLAY ?".
                contentText.text = string.Format("ARE YOU SURE YOU WANT TO PLAY {0}?", data as string);
                break;
        }

        // Hands on the same script object. Each button case casts it to the type its actions call,
        // so callers must pass the matching object: an EndedGameScript for GameDeletion, a
        // GameScript for the resign and cancel types, and so on.
        InstantiateDialogButtons(type, script);
    }

    /// <summary>
    /// The caller supplies the profile, taken from data; the avatar is loaded into opponentPic with
    /// the "1x" argument.
    /// </summary>
    void SetOpponentUI(SoldaRoProfile opponent)
    {
        opponentProfile.SetActiveSafe(true);
        opponentPic.SetAvatar(opponent.PlayerAvatar, "1x");
    }

    /// <summary>
    /// Creates the confirming choice first and the cancelling one second. Each lambda captures the
    /// cast script, so a click acts on the object given when the dialog was filled, even though it
    /// runs later.
    /// </summary>
    void InstantiateDialogButtons(DialogTypes type, object script = null)
    {
        switch (type)
        {
            case DialogTypes.GameDeletion:
                // YES deletes the game and closes the dialog. NO resets the entry's animator and
                // closes the dialog. Both act on the game before closing.
                var endedGameScript = script as EndedGameScript;
                CreateButton(ButtonPrefab, "YES", acceptIcon, () => {
                    endedGameScript.DeleteGame();
                    uiManager.BackToPreviousPanel();
                });

                CreateButton(ButtonPrefab, "NO", cancelIcon, () => {
                    endedGameScript.SetAnimatorBackToNormal();
                    uiManager.BackToPreviousPanel();
                });
                break;
            // Both types share these buttons, so confirming either one calls Resign. Each choice
            // first resets the game entry's animator.
            case DialogTypes.GameResignation:
            case DialogTypes.CancelRandom:
                var gameScript = script as GameScript;
                CreateButton(ButtonPrefab, "YES", acceptIcon, () => {
                    gameScript.SetAnimatorBackToNormal();
                    gameScript.Resign();
                    uiManager.BackToPreviousPanel();
                });

                CreateButton(ButtonPrefab, "NO", cancelIcon, () => {
                    gameScript.SetAnimatorBackToNormal();
                    uiManager.BackToPreviousPanel();
                });
                break;
            case DialogTypes.CancelInvitation:
                // Like the resign buttons, except that YES calls CancelInvitation instead of
                // Resign.
                gameScript = script as GameScript;
                CreateButton(ButtonPrefab, "YES", acceptIcon, () => {
                    gameScript.SetAnimatorBackToNormal();
                    gameScript.CancelInvitation();
                    uiManager.BackToPreviousPanel();
                });

                CreateButton(ButtonPrefab, "NO", cancelIcon, () => {
                    gameScript.SetAnimatorBackToNormal();
                    uiManager.BackToPreviousPanel();
                });
                break;
            case DialogTypes.PlayerInvitation:
                AcceptDeclineButtons(script as InvitationScript);
                break;
            case DialogTypes.InternetAccessLost:
                DismissButton();
                break;
            case DialogTypes.LogOut:
                LogOutButtons();
                break;
            case DialogTypes.ChallengeOpponent:
                ChallengeButtons(script as ChallengeScript);
                break;
            case DialogTypes.GameLimitReached:
                // The only button here opens the main menu panel instead of returning to the
                // previous panel.
                CreateButton(ButtonPrefab, "OK", acceptIcon, () =>
                {
                    uiManager.OpenMainMenuPanel(true);
                });
                break;
            case DialogTypes.Quit:
                // Method groups are passed straight in. In the Unity editor Application.Quit has
                // no effect; in a built player it ends the application.
                CreateButton(ButtonPrefab, "YES", acceptIcon, Application.Quit);
                CreateButton(ButtonPrefab, "NO", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.Errors:
                CreateButton(ButtonPrefab, "DISMISS", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.LoseWordukenOnQuit:
                var gameManager = script as GameManager;
                // Here the dialog is closed first and the game is quit afterwards, the reverse of
                // the GameDeletion order.
                CreateButton(ButtonPrefab, "LEAVE", acceptIcon, ()=>
                {
                    uiManager.BackToPreviousPanel();
                    gameManager.QuitGame();
                });
                CreateButton(ButtonPrefab, "GO BACK", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.LoseWordukenOnClearLast:
                var selectionManager = script as SelectionManager;
                // Confirming first clears the worduken in use, then deselects the last tile with
                // true.
                CreateButton(ButtonPrefab, "CLEAR", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    Singleton<WordukensManager>.Instance.ResetWordukenInUse();
                    SelectionManager.Instance.DeselectLastTile(true);
                });
                CreateButton(ButtonPrefab, "KEEP", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.LoseWordukenOnClearAll:
                selectionManager = script as SelectionManager;
                // Same order as the clear-last case, but it clears the whole selection on the
                // SelectionManager passed as script.
                CreateButton(ButtonPrefab, "CLEAR", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    Singleton<WordukensManager>.Instance.ResetWordukenInUse();
                    selectionManager.ClearSelection(true);
                });
                CreateButton(ButtonPrefab, "KEEP", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.LoseWordukenOnJump:
                var tileScript = script as TileScript;
                // Script holds the target tile here, so the selection manager comes from its
                // singleton. The worduken in use is reset before JumpToTile, as in the other
                // LoseWorduken cases.
                selectionManager = SelectionManager.Instance;
                CreateButton(ButtonPrefab, "JUMP", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    Singleton<WordukensManager>.Instance.ResetWordukenInUse();
                    selectionManager.JumpToTile(tileScript, true);
                });
                CreateButton(ButtonPrefab, "KEEP", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.PurchaseConfirmation:
                var itemPackUi = script as StorePackUI;
                // The dialog closes before Purchase starts on the pack passed as script.
                CreateButton(ButtonPrefab, "YES", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    itemPackUi.Purchase();
                });
                CreateButton(ButtonPrefab, "NO", cancelIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                });
                break;
            case DialogTypes.WordukenLimitReached:
                CreateButton(ButtonPrefab, "OK", cancelIcon, uiManager.BackToPreviousPanel);
                break;
            case DialogTypes.UseWorduken:
                // YES closes the dialog and then calls Use on the slot passed as script; NO only
                // closes it.
                var clickedSlot = script as GenericWorduken;
                CreateButton(ButtonPrefab, "YES", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    clickedSlot.Use();
                });

                CreateButton(ButtonPrefab, "NO", cancelIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                });
                break;
            case DialogTypes.ValidationConfirmation:
                selectionManager = script as SelectionManager;
                // YES closes the dialog and then validates the selection on the SelectionManager
                // passed as script.
                CreateButton(ButtonPrefab, "YES", acceptIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                    selectionManager.ValidateSelection();
                });

                CreateButton(ButtonPrefab, "NO", cancelIcon, () =>
                {
                    uiManager.BackToPreviousPanel();
                });
                break;
        }
    }

    /// <summary>
    /// When the invitation script is missing, only a warning is logged and no buttons are made, so
    /// the dialog shows text with no way to answer it. ACCEPT calls AcceptInvitation and does not
    /// close the dialog itself. DECLINE declines and then closes.
    /// </summary>
    void AcceptDeclineButtons(InvitationScript invitationScript)
    {
        if (invitationScript)
        {
            CreateButton(ButtonPrefab, "ACCEPT", acceptIcon, invitationScript.AcceptInvitation);
            CreateButton(ButtonPrefab, "DECLINE", cancelIcon, () =>
            {
                invitationScript.DeclineInvitation();
                uiManager.BackToPreviousPanel();
            });
        }
        else
        {
            Debug.LogWarning("ScreenManager.multiplayerHubButton is null");
        }
    }

    /// <summary>
    /// Single button for the connection-lost notice; it only returns to the previous panel.
    /// </summary>
    void DismissButton()
    {
        CreateButton(ButtonPrefab, "OK", acceptIcon, uiManager.BackToPreviousPanel);
    }

    void LogOutButtons()
    {
        // Opens the auth panel before calling LogOut on PlayFabLogic; CANCEL only closes the
        // dialog.
        CreateButton(ButtonPrefab, "LOGOUT", acceptIcon, () =>
        {
            uiManager.OpenAuthPanel(true);
            PlayFabLogic.Instance.LogOut();
        });
        CreateButton(ButtonPrefab, "CANCEL", cancelIcon, uiManager.BackToPreviousPanel);
    }

    void ChallengeButtons(ChallengeScript challengeScript)
    {
        // YES starts the challenge and, unlike most confirmations, does not close the dialog
        // itself.
        CreateButton(ButtonPrefab, "YES", acceptIcon, challengeScript.StartChallenge);
        CreateButton(ButtonPrefab, "NO", cancelIcon, uiManager.BackToPreviousPanel);
    }



    /// <summary>
    /// Takes a button from the pool under buttonsHolder, sets its icon and label, and replaces its
    /// buttonAction. A recycled button therefore keeps no click action from an earlier dialog.
    /// </summary>
    void CreateButton(GameObject buttonPrefab, string buttonText, Sprite buttonIcon, UnityEngine.Events.UnityAction buttonAction)
    {
        var button = poolManager.SpawnObject(buttonPrefab, buttonsHolder.transform);
        var buttonScript = button.GetComponent<ButtonUIScript>();
        buttonScript.AssignButtonProperties(buttonIcon, buttonText);
        buttonScript.buttonAction = buttonAction;
    }

    /// <summary>
    /// GenericDialogPanel calls this from CleanUp, so the next fill starts without the previous
    /// dialog's buttons.
    /// </summary>
    public void DespawnButtons()
    {
        poolManager.DespawnChildren(ButtonPrefab, buttonsHolder.transform);
    }
}
