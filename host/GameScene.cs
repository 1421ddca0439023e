// The game's scene, built in code as Unity's scene file would hold it: the managers, the panels under
// UIManager with the objects their scripts name, the buttons that the scene wires to handlers, the
// 4x4 grid laid out so that a point hits a tile, and the prefabs that the pools spawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static SceneKit;

public static class GameScene
{
    public const float TileSize = 200f;
    private static readonly Vector2 GridOrigin = new Vector2(140f, 600f);
    private static readonly List<GameObject> roots = new List<GameObject>();
    private static GameObject scene, prefabs;

    /// <summary>The screen point at the centre of tile flatIndex (row by row from the top left).</summary>
    public static Vector2 TileCenter(int flatIndex)
    {
        if (flatIndex < 0 || flatIndex > 15)
        {
            throw new ArgumentException("a tile is 0 to 15");
        }
        return GridOrigin + new Vector2((flatIndex % 4 + 0.5f) * TileSize, (3 - flatIndex / 4 + 0.5f) * TileSize);
    }

    public static void Build()
    {
        roots.Clear();
        scene = Node("Scene", (Transform)null);
        scene.SetActive(false);
        prefabs = Root("Prefabs");
        prefabs.SetActive(false);

        GameObject events = Root("EventSystem", typeof(EventSystem));
        GameObject managers = Root("Managers");
        foreach (Type type in new[]
        {
            typeof(DeviceMetrics), typeof(PoolManager), typeof(DownloadManager), typeof(AssetBundleLoader), typeof(SettingsManager),
            typeof(ProfileManager), typeof(PlayFabLogic), typeof(PhotonManager), typeof(DataManager), typeof(GamesListManager),
            typeof(PurchaseManager), typeof(WCFriendsManager), typeof(GameManager), typeof(GridManager),
            typeof(SelectionManager), typeof(InputManager), typeof(ScoreManager), typeof(AnimationManager), typeof(WordukensManager),
            typeof(BestMoveFinder), typeof(AvatarManager), typeof(AndroidPermissionsPlugin), typeof(AndroidGalleryPlugin),
            typeof(AndroidCameraPlugin), typeof(AndroidSharePlugin), typeof(InternetWatchdog),
        })
        {
            Node(type.Name, managers, type);
        }

        GameObject ui = Root("UIManager", typeof(Canvas), typeof(UIManager));
        Node("Background", ui);
        Node("MovingBackground", ui);

        BuildSplash(ui);
        BuildAuth(ui);
        BuildMainMenu(ui);
        BuildTutorial(ui);
        BuildForms(ui);
        BuildWordukensSelector(ui);
        BuildInGame(ui);
        BuildGameOver(ui);
        BuildProfiles(ui);
        BuildStore(ui);
        BuildSettings(ui);
        BuildDialog(ui);
        BuildOverlays(ui);
        BuildPrefabs();

        Wire(roots);
        foreach (PanelScript panel in ui.GetComponentsInChildren<PanelScript>(true))
        {
            panel.GetComponent<Canvas>().enabled = false;
        }
        scene.SetActive(true);
    }

    /// <summary>
    /// A top object of the scene. The scene stays inactive until it is wired, then wakes at once,
    /// so that each Awake finds every other object, as when Unity loads a scene.
    /// </summary>
    private static GameObject Root(string name, params Type[] components)
    {
        GameObject go = Node(name, scene, components);
        roots.Add(go);
        return go;
    }

    private static GameObject Panel(GameObject ui, string name, Type script, int level, bool overlay = false)
    {
        GameObject panel = Node(name, ui, typeof(Canvas), typeof(Animator), script);
        PanelScript component = (PanelScript)panel.GetComponent(script);
        Set(component, "level", level);
        Set(component, "initialDirection", ScreenDirections.Right);
        component.isOverlay = overlay;
        return panel;
    }

    private static Text Label(string name, GameObject parent, string text = "")
    {
        Text label = Node(name, parent, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    private static Button Click(string name, GameObject parent, string label, UnityAction action = null)
    {
        GameObject go = Node(name, parent, typeof(Image), typeof(Button));
        if (label != null)
        {
            Label("Label", go, label);
        }
        Button button = go.GetComponent<Button>();
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    private static InputField Field(string name, GameObject parent)
    {
        GameObject go = Node(name, parent, typeof(Image), typeof(InputField));
        return go.GetComponent<InputField>();
    }

    private static T Manager<T>() where T : Component
    {
        return roots[2].transform.Find(typeof(T).Name).GetComponent<T>();
    }

    private static UIManager UI { get { return UIManager.Instance; } }

    private static void BuildSplash(GameObject ui)
    {
        GameObject splash = Panel(ui, "SplashScreenPanel", typeof(PanelScript), 0);
        Label("Title", splash, "WORD GAME");
    }

    private static void BuildAuth(GameObject ui)
    {
        GameObject auth = Panel(ui, "AuthPanel", typeof(PanelScript), 0);
        Click("SignIn", auth, "SIGN IN WITH EMAIL", () => UI.OpenMailSignInPanel());
        Click("SignUp", auth, "SIGN UP", () => UI.OpenMailSignUpPanel());
        Click("Tutorial", auth, "TUTORIAL", () => UI.OpenTutorialPanel());
    }

    private static void BuildMainMenu(GameObject ui)
    {
        GameObject menu = Panel(ui, "MainMenuPanel", typeof(PanelScript), 0);
        Click("Practice", menu, "PRACTICE", () => UI.StartGame((int)GameTypes.Practice));
        Click("Random", menu, "RANDOM OPPONENT", () => UI.StartGame((int)GameTypes.Random));
        Click("Friends", menu, "FRIENDS", () => UI.OpenFriendsPanel());
        Click("Profile", menu, "PROFILE", () => UI.OpenUserProfilePanel());
        Click("Store", menu, "STORE", () => UI.OpenStoreScreen());
        Click("Settings", menu, "SETTINGS", () => UI.OpenSettingsPanel());
        Click("Tutorial", menu, "TUTORIAL", () => UI.OpenTutorialPanel());
        Node("Coins", menu, typeof(CoinsCounterScript));
        Label("Count", menu.transform.Find("Coins").gameObject, "0");

        GameObject list = Node("GamesList", menu, typeof(ScrollRect), typeof(ListUpdateScript));
        GameObject loader = Node("Loader", list, typeof(Animator), typeof(LoaderScript));
        Set(list.GetComponent<ListUpdateScript>(), "loader", loader.GetComponent<LoaderScript>());
        Node("GameInvitationsContainer", list);
        Node("PlayerTurnGamesContainer", list);
        Node("OpponentTurnGamesContainer", list);
        Node("EndedGamesContainer", list);
        Label("NoGamesYet", list, "NO GAMES YET");
    }

    private static void BuildTutorial(GameObject ui)
    {
        GameObject tutorial = Panel(ui, "TutorialPanel", typeof(TutorialPanel), 1);
        GameObject animator = Node("TutorialAnimator", tutorial, typeof(Animator), typeof(TutorialAnimationEvents));
        Set(tutorial.GetComponent<TutorialPanel>(), "tutorialAnimator", animator.GetComponent<Animator>());
        GameObject bubble = Node("Bubble", tutorial, typeof(RectTransform), typeof(LayoutElement));
        Label("BubbleContent", bubble);
        Label("SelectionContent", tutorial);
        Node("GradientOverlay", tutorial, typeof(Image));
        Click("NextButton", tutorial, "NEXT", () => tutorial.GetComponent<TutorialPanel>().NextPhase());
        Click("SkipButton", tutorial, "SKIP");
        Click("ProceedButton", tutorial, "PROCEED");
    }

    private static void Form(GameObject panel, string submit, params string[] fields)
    {
        foreach (string field in fields)
        {
            Field(field, panel);
        }
        Click("SubmitButton", panel, submit);
        GameObject bubble = Node("Bubble", panel);
        Label("BubbleText", bubble);
    }

    private static void BuildForms(GameObject ui)
    {
        GameObject signIn = Panel(ui, "MailSignInPanel", typeof(EmailSignInPanel), 1);
        Form(signIn, "SIGN IN", "MailField", "PasswordField");
        Click("ForgotPassword", signIn, "FORGOT PASSWORD?", () => signIn.GetComponent<EmailSignInPanel>().OpenPasswordResetPanel());

        Form(Panel(ui, "MailSignUpPanel", typeof(SignUpPanel), 1), "SIGN UP", "UserNameField", "MailField", "PasswordField", "PasswordVerifyField");
        Form(Panel(ui, "PasswordResetPanel", typeof(PasswordResetPanel), 2), "SEND", "MailField");
        Form(Panel(ui, "LoginEditPanel", typeof(EditLoginPanel), 3), "SAVE", "UserNameField", "MailField", "PasswordField", "PasswordVerifyField");
        Form(Panel(ui, "DisplayNameEditPanel", typeof(EditDisplayedNamePanel), 3), "SAVE", "DisplayNameField");
    }

    private static void BuildWordukensSelector(GameObject ui)
    {
        GameObject selector = Panel(ui, "WordukensSelectorPanel", typeof(WordukensSelectorPanel), 1);
        GameObject languages = Node("LanguagesTogglesContainer", selector, typeof(ToggleGroup));
        foreach (string language in new[] { "En", "Fr" })
        {
            GameObject toggle = Node(language + "-PreGame", languages, typeof(Toggle), typeof(Animator), typeof(ToggleScript));
            toggle.GetComponent<Toggle>().group = languages.GetComponent<ToggleGroup>();
            Label("Label", toggle, language.ToUpperInvariant());
        }
        GameObject equip = Node("WordukenEquipButtonsStateHandler", selector);
        foreach (WordukenType type in new[] { WordukenType.BestMove, WordukenType.Incrementor, WordukenType.SingleColor, WordukenType.WildCard, WordukenType.Shuffler })
        {
            WordukenType equipped = type;
            Button button = Click("Equip-" + type, equip, type.ToString().ToUpperInvariant(), () => WordukensManager.Instance.EquipWorduken((int)equipped));
            button.gameObject.AddComponent<ButtonStateHandler>();
            WordukenItemCounter counter = Node("Count", button.gameObject, typeof(Text), typeof(WordukenItemCounter)).GetComponent<WordukenItemCounter>();
            Set(counter, "wordukenType", type);
            Set(counter, "wordukensSelectionScreen", true);
        }
        Node("TempWordukensRack", selector);
        Node("InternetDialog", selector, typeof(Button), typeof(InternetDialog));
        Click("StartGameButton", selector, "PLAY");
    }

    private static void BuildInGame(GameObject ui)
    {
        GameObject game = Panel(ui, "InGamePanel", typeof(PanelScript), 2);
        Label("RoundNumberText", game);
        Node("LanguageFlag", game, typeof(Image));
        foreach (string name in new[] { "ScoreText", "MultiplierText", "PeakText", "OpponentScoreText", "OpponentMultiplierText" })
        {
            Label(name, game);
        }
        Node("StripesMask", game, typeof(Image));
        Node("StripesAnimator", game, typeof(Animator));
        GameObject players = Node("ProfilesAnimator", game, typeof(Animator));
        Node("LocalPlayer", players, typeof(PlayerScript));
        Node("OpponentPlayer", players, typeof(PlayerScript));
        Node("LocalAvatarRenderer", players, typeof(CanvasRenderer));
        Node("OpponentAvatarRenderer", players, typeof(CanvasRenderer));

        GameObject selection = Label("SelectionText", game).gameObject;
        selection.AddComponent<Button>();
        Click("ValidationButton", game, "VALIDATE").gameObject.AddComponent<ButtonStateHandler>();
        Click("ClearButton", game, "CLEAR").gameObject.AddComponent<ButtonStateHandler>();
        Node("ValidateIcon", game, typeof(Image));
        Node("LoadingIcon", game, typeof(Image));

        GameObject grid = Node("TilesParentObject", game);
        var tiles = new TileScript[16];
        for (int i = 0; i < 16; i++)
        {
            GameObject cell = Node("Cell-" + i, grid);
            GameObject holder = Node("Holder", cell);
            GameObject tile = Tile("Tile-" + i, holder);
            RectTransform rect = (RectTransform)tile.transform;
            rect.sizeDelta = new Vector2(TileSize, TileSize);
            rect.position = TileCenter(i);
            tiles[i] = tile.GetComponent<TileScript>();
        }
        GridManager gridManager = Manager<GridManager>();
        gridManager.tiles = tiles;
        gridManager.TilePalette = new[] { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 0.9f), new Color(0.3f, 0.8f, 0.4f), new Color(0.9f, 0.7f, 0.2f) };
        gridManager.ValidColor = Color.green;
        gridManager.OutOfReachColor = Color.gray;

        Node("WordukensRack", game);
        Node("WordukensRackAnimator", game, typeof(Animator));
        Node("CheerAnimations", game, typeof(Animator), typeof(CheerScript));
        GameObject announcer = Node("AnnouncerAnimations", game, typeof(Animator), typeof(AnnouncerScript));
        Node("RoundNumbereHolder", announcer);
        Node("BubbleParent", game);

        GameManager gameManager = Manager<GameManager>();
        Set(gameManager, "opponentScript", game.transform.Find("ProfilesAnimator/OpponentPlayer").GetComponent<PlayerScript>());
    }

    private static GameObject Tile(string name, GameObject parent)
    {
        GameObject tile = Node(name, parent, typeof(Image), typeof(Animator), typeof(CanvasGroup), typeof(TileScript), typeof(TileSounds));
        Node("IndicatorImage", tile, typeof(Image)).GetComponent<Image>().raycastTarget = false;
        Node("TileBackground", tile, typeof(Image)).GetComponent<Image>().raycastTarget = false;
        Node("TileFace", tile, typeof(Image)).GetComponent<Image>().raycastTarget = false;
        Label("LetterText", tile).raycastTarget = false;
        Label("ScoreText", tile).raycastTarget = false;
        Node("AudioSource", tile, typeof(AudioSource));
        return tile;
    }

    private static void BuildGameOver(GameObject ui)
    {
        GameObject over = Panel(ui, "GameOverPanel", typeof(GameOverPanel), 2);
        Label("PlayerWinnerTag", over, "YOU WIN");
        Label("OpponnetWinnerTag", over, "OPPONENT WINS");
        Label("DrawTag", over, "DRAW");
        GameObject overview = Node("OverviewSubscreen", over);
        foreach (string side in new[] { "", "Opponent" })
        {
            foreach (string stat in new[] { "BestWordText", "LongestWordText", "AverageWordScoreText", "AverageWordLengthText", "FinalScoreText", "FinalMultiplierText" })
            {
                Label(side.Length == 0 ? stat : side + stat, overview);
            }
        }
        Node("OpponentScript", over, typeof(PlayerScript));
        GameObject moves = Node("MovesListManager", over, typeof(MovesListManager));
        Node("SelectedTurnCursor", moves, typeof(RectTransform));
        foreach (string side in new[] { "Right", "Left" })
        {
            MiniGrid(side.ToLowerInvariant() + "WordGrid", moves);
            foreach (string stat in new[] { "WordTotalScoreText", "WordLettersValueText", "WordLengthBonusText" })
            {
                Label(side + stat, moves);
            }
        }
        GameObject round = Node("RoundStats", over, typeof(RoundStatsManager));
        foreach (string side in new[] { "Right", "Left" })
        {
            MiniGrid(side + "WordGrid", round);
            foreach (string stat in new[] { "WordTotalScoreText", "MultiplierText", "WordLettersValueText", "WordLengthBonusText" })
            {
                Label(side + stat, round);
            }
        }
        Click("ShareButton", over, "SHARE");
        Node("ChallengeButtonGameObject", over, typeof(Button), typeof(ChallengeScript));
        Set(over.transform.Find("ChallengeButtonGameObject").GetComponent<ChallengeScript>(), "opponentPlayer", over.transform.Find("OpponentScript").GetComponent<PlayerScript>());
        Click("PlayAgain", over, "PLAY AGAIN", () => UI.StartGame((int)GameManager.Instance.CurrentGameType));
        Click("MainMenu", over, "MAIN MENU", () => UI.OpenMainMenuPanel());
    }

    private static GameObject MiniGrid(string name, GameObject parent)
    {
        GameObject grid = Node(name, parent, typeof(MiniGrid));
        Node("MiniGridObject", grid);
        return grid;
    }

    private static void Stats(GameObject panel)
    {
        Node("Player", panel, typeof(PlayerScript));
        GameObject stats = Node("Stats", panel, typeof(ObservableStats));
        foreach (string stat in new[] { "LongestWord", "HiScoreWord", "HiScoreGame", "BestAvgLength", "BestAvgScore", "HiMultiplier" })
        {
            Label(stat, stats);
        }
    }

    private static void BuildProfiles(GameObject ui)
    {
        GameObject profile = Panel(ui, "ProfilePanel", typeof(ProfilePanel), 1);
        Stats(profile);
        Click("EditProfile", profile, "EDIT PROFILE", () => UI.OpenProfileEditPanel());
        Click("LogOut", profile, "LOG OUT", () => UI.OpenLogOutDialog());

        GameObject user = Panel(ui, "UserPanel", typeof(UserStatsPanel), 2);
        Stats(user);
        GameObject friend = Node("Friend", user, typeof(FriendScript));
        Click("FriendButton", friend, "FRIEND");
        GameObject challenge = Node("Challenge", user, typeof(Image), typeof(Button), typeof(ChallengeScript));
        Label("Label", challenge, "CHALLENGE");
        Set(challenge.GetComponent<ChallengeScript>(), "opponentPlayer", user.transform.Find("Player").GetComponent<PlayerScript>());

        GameObject edit = Panel(ui, "ProfileEditPanel", typeof(EditProfilePanel), 2);
        Node("LocalProfilePictureHolder", edit, typeof(Image));
        Click("SetDefaultProfilePictureButton", edit, "DEFAULT PICTURE");
        Click("GalleryPickerButton", edit, "GALLERY");
        Click("CameraCaptureButton", edit, "CAMERA");
        Click("SetFacebookProfilePictureButton", edit, "FACEBOOK PICTURE");
        Click("SetGooglePlusProfilePictureButton", edit, "GOOGLE PICTURE");
        Click("LinkOrUnlinkFacebookButton", edit, "LINK FACEBOOK");
        Click("LinkOrUnlinkGoogleButton", edit, "LINK GOOGLE");
        Click("EditLoginButton", edit, "ADD EMAIL AND PASSWORD", () => UI.OpenLoginEditPanel());
        Click("EditDisplayName", edit, "CHANGE DISPLAYED NAME", () => UI.OpenDisplayNameEditPanel());

        GameObject friends = Panel(ui, "FriendsPanel", typeof(PanelScript), 1);
        Node("FriendsListView", friends, typeof(FriendsListView));
        Label("NoFriendsMessage", friends, "NO FRIENDS YET");
    }

    private static void BuildStore(GameObject ui)
    {
        GameObject store = Panel(ui, "StorePanel", typeof(PanelScript), 1);
        foreach (StorePackType type in Enum.GetValues(typeof(StorePackType)))
        {
            foreach (StorePackSize size in Enum.GetValues(typeof(StorePackSize)))
            {
                if (type >= StorePackType.CoinsSmall && size != default(StorePackSize))
                {
                    continue;
                }
                string name = type >= StorePackType.CoinsSmall ? type.ToString() : type + "-" + size;
                GameObject pack = Node(name, store, typeof(StorePackUI));
                Set(pack.GetComponent<StorePackUI>(), "packType", type);
                Set(pack.GetComponent<StorePackUI>(), "packSize", size);
                Click("Buy", pack, null);
            }
        }
        GameObject coins = Node("Coins", store, typeof(CoinsCounterScript));
        Label("Count", coins, "0");
    }

    private static void BuildSettings(GameObject ui)
    {
        GameObject settings = Panel(ui, "SettingsPanel", typeof(PanelScript), 1);
        GameObject languages = Node("LanguageToggles", settings, typeof(ToggleGroup));
        foreach (string language in new[] { "En", "Fr" })
        {
            GameObject toggle = Node(language + "-Settings", languages, typeof(Toggle), typeof(Animator), typeof(ToggleScript));
            toggle.GetComponent<Toggle>().group = languages.GetComponent<ToggleGroup>();
            Label("Label", toggle, language.ToUpperInvariant());
        }
        GameObject toggles = Node("SettingsToggles", settings);
        SettingsManager manager = Manager<SettingsManager>();
        foreach (string name in new[] { "Sound", "Notifications" })
        {
            GameObject toggle = Node(name, toggles, typeof(Toggle), typeof(Animator), typeof(CheckToggleScript));
            Label("Label", toggle, name.ToUpperInvariant());
            Node("IconImage", toggle, typeof(Image));
            string which = name;
            toggle.GetComponent<Toggle>().onValueChanged.AddListener(on =>
            {
                if (which == "Sound") manager.ToggleSound(on); else manager.ToggleNotifications(on);
            });
        }
        Click("LogOut", settings, "LOG OUT", () => UI.OpenLogOutDialog());
    }

    private static void BuildDialog(GameObject ui)
    {
        GameObject dialog = Panel(ui, "GenericDialogPanel", typeof(GenericDialogPanel), 9, true);
        dialog.AddComponent<DialogUIScript>();
        Node("OverlayScript", dialog, typeof(Canvas), typeof(DialogOverlayScript));
        Label("DialogTitle", dialog);
        Label("ContentText", dialog);
        Node("DialogIcon", dialog, typeof(Image));
        GameObject opponent = Node("OpponentProfile", dialog);
        Node("OpponentPic", opponent, typeof(Image));
        Node("ButtonsHolder", dialog);
        Node("TouchBlocker", dialog, typeof(Image));
    }

    private static void BuildOverlays(GameObject ui)
    {
        GameObject overlay = Node("OverlayLoader", ui, typeof(Canvas), typeof(OverlayScript));
        Label("MessageText", overlay);
        GameObject notification = Node("Notification", ui, typeof(Animator), typeof(NotificationManager));
        Label("ContentHolder", notification);
        Node("IconHolder", notification, typeof(Image));
    }

    private static void BuildPrefabs()
    {
        GameObject bubble = Node("BubblePrefab", prefabs, typeof(Animator), typeof(BubbleScript));
        Label("BonusText", bubble);

        GameObject button = Node("ButtonPrefab", prefabs, typeof(Image), typeof(ButtonUIScript));
        Node("ButtonIcon", button, typeof(Image));
        Label("ButtonText", button);

        Node("RoundDigitPrefab", prefabs, typeof(Image));

        GameObject miniTile = Node("MiniTilePrefab", prefabs, typeof(MiniTile));
        Label("LetterText", miniTile);
        Node("Background", miniTile, typeof(Image));

        GameObject worduken = Node("WordukenPrefab", prefabs, typeof(Image), typeof(Button), typeof(GenericWorduken));
        Label("Label", worduken);
    }
}
