/*
 * Keeps one panel as the current top panel and moves between full-screen panels and a single
 * dialog overlay, tracking this in static state: `topPanel`, `destinationPanel` and
 * `IsTransitioning`. `TransitionToPanel` handles forward navigation and `OpenDialogPanel` places
 * the shared dialog over the current panel. `BackToPreviousPanel` walks back through each panel's
 * `Previous` link and is also driven by Escape in `Update`. Startup runs `WaitForSplashScreen` →
 * `initApplicationChrome` → `OpenSplashScreenPanel`, which sets the first `topPanel`, then
 * activates the child panels, waits and routes to auth, menu or tutorial.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
	/// <summary>
	/// Signature for `CloseBeforeRedirect` subscribers, which handle the close when a redirect
	/// dismisses a dialog.
	/// </summary>
	public delegate void OnCloseBeforeRedirect();

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private GameObject movingBackground;

	[SerializeField]
	private PanelScript authPanel;

	[SerializeField]
	private PanelScript mainMenuPanel;

	[SerializeField]
	private TutorialPanel tutorialPanel;

	[SerializeField]
	private PanelScript mailSignInPanel;

	[SerializeField]
	private PanelScript mailSignUpPanel;

	[SerializeField]
	private PanelScript passwordResetPanel;

	[SerializeField]
	private WordukensSelectorPanel wordukensSelectorPanel;

	[SerializeField]
	private PanelScript inGamePanel;

	[SerializeField]
	private PanelScript gameOverPanel;

	[SerializeField]
	private PanelScript friendsPanel;

	[SerializeField]
	private ProfilePanel profilePanel;

	[SerializeField]
	private PanelScript profileEditPanel;

	[SerializeField]
	private PanelScript LoginEditPanel;

	[SerializeField]
	private PanelScript displayNameEditPanel;

	[SerializeField]
	private PanelScript storePanel;

	[SerializeField]
	private PanelScript settingsPanel;

	[SerializeField]
	private GenericDialogPanel genericDialogPanel;

	[SerializeField]
	private UserStatsPanel userPanel;

	[SerializeField]
	private PanelScript splashScreenPanel;

	[SerializeField]
	private OverlayScript overlayLoader;

	[SerializeField]
	private Button startGameButton;

	/// <summary>
	/// Minimum splash time in seconds, counted from when child panels begin activating, so the
	/// frames spent activating them count against it.
	/// </summary>
	[SerializeField]
	private float defaultSplashScreenDelay = 2f;

	/// <summary>
	/// Cached in `AwakeSingleton`, so the static `EnableEvents` and `DisableEvents` need this
	/// singleton to have woken first.
	/// </summary>
	private static EventSystem eventSystem;

	private WordukensManager wordukensManager;

	/// <summary>
	/// Set true whenever a transition or dialog opens. While it is true, `TransitionToPanel` and
	/// `OpenDialogPanel` refuse to run and `setReceiveInput` keeps events off. This class never
	/// sets it back to false.
	/// </summary>
	public static bool IsTransitioning;

	/// <summary>
	/// `TransitionToPanel` and `OpenDialogPanel` dereference it without a null check, so
	/// `OpenSplashScreenPanel` must have set it before either runs.
	/// </summary>
	public static PanelScript topPanel { get; private set; }

	public static PanelScript destinationPanel { get; private set; }

	/// <summary>
	/// Escape is ignored while a dialog is on top, a transition is running or the loading overlay
	/// is deployed.
	/// </summary>
	private bool holdNativeBackInputs
	{
		get
		{
			return topPanel != null && topPanel.isOverlay || IsTransitioning || overlayLoader.Deployed;
		}
	}

	public static event OnCloseBeforeRedirect CloseBeforeRedirect;

	protected override void AwakeSingleton()
	{
		Input.multiTouchEnabled = false;
		eventSystem = EventSystem.current;
		wordukensManager = Singleton<WordukensManager>.Instance;
		// `GameManager`'s singleton must already exist when this one wakes, because the start
		// button is bound to its handler here.
		startGameButton.SetOnClick(Singleton<GameManager>.Instance.OnClickProceed);
	}

	private void initBackground()
	{
		background.SetActiveSafe(true);
		movingBackground.SetActiveSafe(true);
	}

	private IEnumerator initApplicationChrome()
	{
		int framesToWait = 3;
		// Three frames pass after the system bar states change before the background is shown.
		ApplicationChrome.setBarStates(ApplicationChrome.States.Hidden, ApplicationChrome.States.Visible);
		while (framesToWait > 0)
		{
			framesToWait--;
			yield return null;
		}
		initBackground();
		yield return null;
		OpenSplashScreenPanel();
	}

	public void StartGame(int type)
	{
		// The integer is cast directly to `GameTypes`, so callers pass the enum's numeric value.
		Singleton<GameManager>.Instance.CurrentGameType = (GameTypes)type;
		Singleton<GameManager>.Instance.CurrentScreenState = GameScreenStates.SelectingWorduken;
		OpenWordukensSelectorPanel();
	}

	public static void EnableEvents()
	{
		eventSystem.enabled = true;
	}

	public static void DisableEvents()
	{
		eventSystem.enabled = false;
	}

	public static void setReceiveInput(bool receive)
	{
		// Asking for input while a transition runs still disables events.
		if (receive && !IsTransitioning)
		{
			EnableEvents();
		}
		else
		{
			DisableEvents();
		}
	}

	/// <summary>
	/// Refused while another transition runs or when the target is already on top. If a dialog is
	/// on top and not being dismissed, the dialog stays in front: the panel beneath it closes, the
	/// target opens beneath it and becomes the dialog's `Previous`. Otherwise the top panel closes,
	/// or `CloseBeforeRedirect` fires, and the target becomes `topPanel`.
	/// </summary>
	private void TransitionToPanel(PanelScript panel, PanelScript previous, bool dimissDialog = false)
	{
		if (IsTransitioning)
		{
			Debug.LogWarningFormat("Can't open panel. Other panels are still transitioning. panel:{0} | previous:{1} | toppanel:{2} | toppanel's previous:{3}",
				panel.Stringify(),
				previous.Stringify(),
				topPanel.Stringify(),
				topPanel.Previous.Stringify());
			return;
		}
		if (topPanel == panel)
		{
			Debug.LogWarningFormat("Panel already open. panel:{0} | previous:{1} | toppanel:{2} | toppanel's previous:{3}",
				panel.Stringify(),
				previous.Stringify(),
				topPanel.Stringify(),
				topPanel.Previous.Stringify());
			return;
		}
		// Dismissal needs all three: it was requested, a dialog is on top, and the target is not
		// the panel already under it. For example, `OpenMainMenuPanel(true)` over a dialog whose
		// `Previous` is the main menu takes the overlay branch instead.
		bool dismissTopDialog = dimissDialog && topPanel.isOverlay && topPanel.Previous != panel;
		if (!dismissTopDialog && topPanel.isOverlay)
		{
			IsTransitioning = true;
			destinationPanel = panel;
			panel.Previous = previous;
			// Closes the panel under the dialog, not the dialog, and `topPanel` stays the dialog.
			topPanel.Previous.Close(false);
			topPanel.Previous = panel;
			panel.Open();
			return;
		}
		IsTransitioning = true;
		destinationPanel = panel;
		panel.Previous = previous;
		// When subscribers exist, they alone handle closing and `topPanel.Close` is not called.
		if (dismissTopDialog && UIManager.CloseBeforeRedirect != null)
		{
			UIManager.CloseBeforeRedirect();
		}
		else
		{
			topPanel.Close(false);
		}
		panel.Open();
		topPanel = panel;
	}

	public void OpenInGamePanel()
	{
		TransitionToPanel(inGamePanel, mainMenuPanel);
	}

	public void OpenGameOverPanel()
	{
		TransitionToPanel(gameOverPanel, mainMenuPanel);
	}

	public void OpenMainMenuPanel(bool dismissDialog = false)
	{
		Singleton<GameManager>.Instance.CurrentScreenState = GameScreenStates.MainMenu;
		// Opened with no previous, so Back from the main menu opens the Quit dialog.
		TransitionToPanel(mainMenuPanel, null, dismissDialog);
	}

	public void OpenSettingsPanel()
	{
		// The current top becomes `Previous`, so Back returns to whichever panel opened settings.
		TransitionToPanel(settingsPanel, topPanel);
	}

	public void OpenProfileEditPanel()
	{
		TransitionToPanel(profileEditPanel, topPanel);
	}

	public void OpenLoginEditPanel()
	{
		TransitionToPanel(LoginEditPanel, topPanel);
	}

	public void OpenDisplayNameEditPanel()
	{
		TransitionToPanel(displayNameEditPanel, topPanel);
	}

	public void OpenMailSignInPanel()
	{
		TransitionToPanel(mailSignInPanel, topPanel);
	}

	public void OpenMailSignUpPanel()
	{
		TransitionToPanel(mailSignUpPanel, topPanel);
	}

	public void OpenPasswordResetPanel()
	{
		TransitionToPanel(passwordResetPanel, topPanel);
	}

	public void OpenAuthPanel(bool dismissDialog = false)
	{
		TransitionToPanel(authPanel, null, dismissDialog);
	}

	/// <summary>
	/// Bypasses `TransitionToPanel`: there is no transition check, no panel is closed and
	/// `IsTransitioning` is not set. It seeds `topPanel` for every later transition.
	/// </summary>
	public void OpenSplashScreenPanel()
	{
		PanelScript.CalculateAnimatorTriggers();
		splashScreenPanel.gameObject.SetActiveSafe(true);
		destinationPanel = splashScreenPanel;
		splashScreenPanel.Open();
		topPanel = splashScreenPanel;
	}

	public void OpenWordukensSelectorPanel(bool dismissDialog = false)
	{
		// The rack is cleared even if the transition that follows is refused.
		wordukensManager.ClearWordukensRack();
		TransitionToPanel(wordukensSelectorPanel, mainMenuPanel, dismissDialog);
	}

	public void OpenTutorialPanel()
	{
		// A top panel at `Level` 0 gives the tutorial no previous, so Back from it opens the Quit
		// dialog. Otherwise Back leads to the main menu.
		PanelScript previous = ((topPanel.Level != 0) ? mainMenuPanel : null);
		TransitionToPanel(tutorialPanel, previous);
	}

	public void OpenUserProfilePanel(bool dismissDialog = false)
	{
		TransitionToPanel(profilePanel, mainMenuPanel, dismissDialog);
	}

	public void OpenStoreScreen()
	{
		TransitionToPanel(storePanel, topPanel);
	}

	public void OpenFriendsPanel()
	{
		TransitionToPanel(friendsPanel, topPanel);
	}

	public void OpenUserPanel(SoldaRoProfile profileInfo)
	{
		// The user is assigned before the transition and stays assigned even if the transition is
		// refused.
		userPanel.setUser(profileInfo);
		TransitionToPanel(userPanel, topPanel);
	}

	/// <summary>
	/// Only one dialog can be open. The same `genericDialogPanel` serves every `DialogTypes` value,
	/// and `script` and `data` are untyped, so each type relies on the pairing its `Open*Dialog`
	/// wrapper passes.
	/// </summary>
	private void OpenDialogPanel(DialogTypes type, object script = null, object data = null)
	{
		if (IsTransitioning)
		{
			Debug.LogWarningFormat("Can't open dialogPanel ({0}). Other panels are still transitioning. toppanel:{1} | toppanel's previous:{2}",
				type.Stringify(),
				topPanel.Stringify(),
				topPanel.Previous.Stringify());
			return;
		}
		if (topPanel.isOverlay)
		{
			Debug.LogWarningFormat("Can't open dialogPanel ({0}). Another dialog panel is already open. toppanel:{1} | toppanel's previous:{2}",
				type.Stringify(),
				topPanel.Stringify(),
				topPanel.Previous.Stringify());
			return;
		}
		IsTransitioning = true;
		destinationPanel = genericDialogPanel;
		genericDialogPanel.Previous = topPanel;
		genericDialogPanel.Open();
		topPanel = genericDialogPanel;
		// Properties are applied after `Open` and after `topPanel` points at the dialog.
		genericDialogPanel.AssignDialogProperties(type, script, data);
	}

	public void OpenChallengeDialog(ChallengeScript script, SoldaRoProfile challenged)
	{
		OpenDialogPanel(DialogTypes.ChallengeOpponent, script, challenged);
	}

	public void OpenGameDeletionDialog(EndedGameScript script)
	{
		OpenDialogPanel(DialogTypes.GameDeletion, script);
	}

	public void OpenGameResignationDialog(GameScript script)
	{
		OpenDialogPanel(DialogTypes.GameResignation, script);
	}

	public void OpenCancelRandomGameDialog(GameScript gameScript)
	{
		OpenDialogPanel(DialogTypes.CancelRandom, gameScript);
	}

	public void OpenInternetAccessLostDialog()
	{
		OpenDialogPanel(DialogTypes.InternetAccessLost, null, null);
	}

	public void OpenLogOutDialog()
	{
		OpenDialogPanel(DialogTypes.LogOut, null, null);
	}

	public void OpenCancelInvitationDialog(GameScript gameScript, SoldaRoProfile opponent)
	{
		OpenDialogPanel(DialogTypes.CancelInvitation, gameScript, opponent);
	}

	public void OpenPlayerInvitationDialog(InvitationScript invitationScript, SoldaRoProfile opponent)
	{
		OpenDialogPanel(DialogTypes.PlayerInvitation, invitationScript, opponent);
	}

	public void OpenLoseWordukenOnQuitDialog(GameManager gameManager, WordukenInfo wordukenInUse)
	{
		OpenDialogPanel(DialogTypes.LoseWordukenOnQuit, gameManager, wordukenInUse);
	}

	public void OpenGameLimitReachedDialog()
	{
		OpenDialogPanel(DialogTypes.GameLimitReached, null, null);
	}

	public void OpenLoseWordukenOnJumpDialog(TileScript tile, WordukenInfo wordukenInUse)
	{
		OpenDialogPanel(DialogTypes.LoseWordukenOnJump, tile, wordukenInUse);
	}

	public void OpenValidationConfirmationDialog(SelectionManager selectionManager, string selectedWord)
	{
		OpenDialogPanel(DialogTypes.ValidationConfirmation, selectionManager, selectedWord);
	}

	public void OpenLoseWordukenOnClearAllDialog(SelectionManager selectionManager, WordukenInfo wordukenInUse)
	{
		OpenDialogPanel(DialogTypes.LoseWordukenOnClearAll, selectionManager, wordukenInUse);
	}

	public void OpenLoseWordukenOnClearLastDialog(SelectionManager selectionManager, WordukenInfo wordukenInUse)
	{
		OpenDialogPanel(DialogTypes.LoseWordukenOnClearLast, selectionManager, wordukenInUse);
	}

	public void OpenPurchaseConfirmationDialog(StorePackUI storePackUi)
	{
		OpenDialogPanel(DialogTypes.PurchaseConfirmation, storePackUi);
	}

	public void OpenUseWordukenDialog(GenericWorduken slot)
	{
		OpenDialogPanel(DialogTypes.UseWorduken, slot);
	}

	public void DisplayErrorMessage(string errorMsg, bool dismissOverlay = true)
	{
		if (dismissOverlay)
		{
			// Dismissing the loader first clears one of the `holdNativeBackInputs` conditions. The
			// error is still dropped if a dialog is already on top or a transition is running.
			DismissOverlayLoader();
		}
		OpenDialogPanel(DialogTypes.Errors, null, errorMsg);
	}

	public void DisplayOverlayLoader(string message)
	{
		overlayLoader.Display(message, 50f);
	}

	public void DismissOverlayLoader()
	{
		overlayLoader.Dismiss();
	}

	public void WaitForSplashScreen(SplashScreenDestination destination)
	{
		StartCoroutine(SplashScreenDelay(destination));
	}

	private IEnumerator SplashScreenDelay(SplashScreenDestination destination)
	{
		// The chrome setup, including opening the splash panel, finishes before any child panel is
		// activated.
		yield return initApplicationChrome();
		// The `true` argument includes inactive children. They are activated one per frame, which
		// spreads the cost.
		PanelScript[] panelsToOpen = GetComponentsInChildren<PanelScript>(true);
		// Example: with the default of 2 seconds and ten panels at about 0.016 seconds per frame,
		// activation uses about 0.16 seconds and the wait loop covers the remaining 1.84 seconds.
		float timer = defaultSplashScreenDelay;
		for (int j = 0; j < panelsToOpen.Length; j++)
		{
			yield return null;
			panelsToOpen[j].gameObject.SetActiveSafe(true);
			timer -= Time.deltaTime;
		}
		while (timer > 0f)
		{
			yield return null;
			timer -= Time.deltaTime;
		}
		// Three more frames pass before routing.
		for (int i = 3; i > 0; i--)
		{
			yield return null;
		}
		switch (destination)
		{
		case SplashScreenDestination.Auth:
			OpenAuthPanel();
			break;
		case SplashScreenDestination.Menu:
			// Online but not logged in falls back to auth. Offline, or logged in, goes to the menu
			// and starts polling.
			if (InternetWatchdog.IsConnectedToInternet && !PlayFabLogic.IsLoggedIn)
			{
				Debug.LogErrorFormat("Internet=true isLoggedIn=false cachedPlayerId={0}", PlayFabLogic.CachedPlayFabId);
				OpenAuthPanel();
			}
			else
			{
				OpenMainMenuPanel();
				Singleton<DataManager>.Instance.StartPolling();
			}
			break;
		case SplashScreenDestination.Tutorial:
			OpenTutorialPanel();
			break;
		}
	}

	private void Update()
	{
		NativeBackButtonInputs();
	}

	private void NativeBackButtonInputs()
	{
		if (!holdNativeBackInputs && Input.GetKeyDown(KeyCode.Escape))
		{
			BackToPreviousPanel();
		}
	}

	public void BackToPreviousPanel()
	{
		// Returns early if there is no top panel.
		if (topPanel.IsNull())
		{
			Debug.LogWarning("topPanel is null");
			return;
		}
		// A panel with no `Previous` is a root, so Back asks to quit instead of navigating.
		if (topPanel.Previous == null)
		{
			OpenDialogPanel(DialogTypes.Quit);
			return;
		}
		destinationPanel = topPanel.Previous;
		if (topPanel.isOverlay)
		{
			// Only the dialog closes. The panel under it is still open, so nothing is reopened.
			topPanel.Close(false);
		}
		else
		{
			if (topPanel == inGamePanel)
			{
				// In-game Back is handed to `GameManager`, and `topPanel` is left unchanged.
				Singleton<GameManager>.Instance.OnQuitGameRequested();
				return;
			}
			if (topPanel == wordukensSelectorPanel)
			{
				Singleton<GameManager>.Instance.ResetValues();
			}
			// Sets the screen state to main menu before the main menu is reopened.
			if (topPanel.Previous == mainMenuPanel)
			{
				Singleton<GameManager>.Instance.CurrentScreenState = GameScreenStates.MainMenu;
			}
			topPanel.Close(false);
			topPanel.Previous.Open();
		}
		// The closed panel's `Previous` becomes the top panel.
		topPanel = topPanel.Previous;
	}
}
