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

/// <summary>
/// Builds the whole scene in one static pass and keeps the root list and the two top objects in
/// static fields. Build may run again: it clears the root list and makes a fresh scene and prefab
/// holder each time.
/// </summary>
public static class GameScene
{
    public const float TileSize = 200f;
    /// <summary>
    /// The bottom-left corner of the grid. With TileSize 200 the sixteen tiles cover x 140 to 940
    /// and y 600 to 1400.
    /// </summary>
    private static readonly Vector2 GridOrigin = new Vector2(140f, 600f);
    /// <summary>
    /// Filled by Root in call order: Prefabs, EventSystem, Managers, UIManager. Manager&lt;T&gt;
    /// depends on Managers sitting at index 2, so the first three Root calls in Build must keep
    /// this order.
    /// </summary>
    private static readonly List<GameObject> roots = new List<GameObject>();
    private static GameObject scene, prefabs;

    /// <summary>The screen point at the centre of tile flatIndex (row by row from the top left).</summary>
    public static Vector2 TileCenter(int flatIndex)
    {
        // Bounds are checked here so that a tap or swipe naming a tile off the grid fails with an
        // ArgumentException, which HostCommands reports.
        if (flatIndex < 0 || flatIndex > 15)
        {
            throw new ArgumentException("a tile is 0 to 15");
        }
        // Column is flatIndex % 4 and row is flatIndex / 4. Row 0 gets the largest y because
        // screen y grows upward. For example, tile 0 gives (140 + 100, 600 + 700) = (240, 1300),
        // and tile 15 gives (140 + 700, 600 + 100) = (840, 700).
        return GridOrigin + new Vector2((flatIndex % 4 + 0.5f) * TileSize, (3 - flatIndex / 4 + 0.5f) * TileSize);
    }

    public static void Build()
    {
        roots.Clear();
        // The scene holder has no parent and starts inactive, so nothing under it wakes while it
        // is being built.
        scene = Node("Scene", (Transform)null);
        scene.SetActive(false);
        // Prefabs is the first root and stays inactive even after the scene wakes. The objects
        // under it are only templates and are never active in the hierarchy.
        prefabs = Root("Prefabs");
        prefabs.SetActive(false);

        // Must stay the second Root call, so that Managers lands at index 2 of the root list.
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
            // Each manager object is named after its type. Manager<T> relies on this name to find
            // the object.
            Node(type.Name, managers, type);
        }

        // Every panel built below hangs under this canvas. The UI property reads
        // UIManager.Instance from here when a button is clicked, not while the scene is being
        // built.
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

        // Wire runs on all roots while the scene is still inactive, before anything wakes.
        Wire(roots);
        // The true argument makes the search include inactive objects. That is needed because the
        // whole scene is inactive at this point.
        foreach (PanelScript panel in ui.GetComponentsInChildren<PanelScript>(true))
        {
            // Every panel starts hidden with its canvas off. The overlays built by BuildOverlays
            // have no PanelScript, so their canvases stay on.
            panel.GetComponent<Canvas>().enabled = false;
        }
        // Activating the scene holder wakes every object at once, now that all references are set.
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
        // Each panel gets its own Canvas, which Build turns off, and an Animator, alongside the
        // panel script given by type. The script type must derive from PanelScript, or the cast on
        // the next line throws.
        GameObject panel = Node(name, ui, typeof(Canvas), typeof(Animator), script);
        PanelScript component = (PanelScript)panel.GetComponent(script);
        // The level is set on each panel separately. The panels here use 0 for the entry screens,
        // 1 to 3 for the screens opened from them, and 9 for the dialog.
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

    /// <summary>
    /// A null label leaves the button without a text child, as with the friend and Buy buttons. A
    /// null action leaves it without a listener, so a click on it does nothing here.
    /// </summary>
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
        // Looks for a direct child of Managers named after the type. If T is not one of the types
        // listed in Build, Find returns null and the GetComponent call throws.
        return roots[2].transform.Find(typeof(T).Name).GetComponent<T>();
    }

    /// <summary>
    /// Read through a property so that each click handler resolves the UIManager when it runs. At
    /// build time the instance may not be set yet.
    /// </summary>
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
        // The counter's text lives on a child named Count under the Coins object, which was
        // created on the line before.
        Label("Count", menu.transform.Find("Coins").gameObject, "0");

        GameObject list = Node("GamesList", menu, typeof(Image), typeof(ScrollRect), typeof(ListUpdateScript));
        GameObject loader = Node("Loader", list, typeof(Animator), typeof(LoaderScript));
        // The loader object is a child of the list, and the list script is given a reference to
        // it.
        Set(list.GetComponent<ListUpdateScript>(), "loader", loader.GetComponent<LoaderScript>());
        // The scroll view scrolls the Content child.
        list.GetComponent<ScrollRect>().content = (RectTransform)Node("Content", list).transform;
        Node("GameInvitationsContainer", list);
        Node("PlayerTurnGamesContainer", list);
        Node("OpponentTurnGamesContainer", list);
        Node("EndedGamesContainer", list);
        Label("NoGamesYet", list, "NO GAMES YET");
        // The game buttons are built under the inactive Prefabs holder, not under the menu.
        BuildGameButtons();
    }

    /// <summary>
    /// The games list's prefabs, named after GamesListManager's fields: a game button (a tap opens
    /// it, a long press asks to resign or to delete it) with its opponent, language and texts.
    /// </summary>
    private static void BuildGameButtons()
    {
        // The ongoing-game button has two texts: the current round and the time since the last
        // move.
        GameScript ongoing = GameButton("OnGoingGamePrefab", typeof(GameScript), "CurrentRound", "TimeSinceMove").GetComponent<GameScript>();
        Node("PendingEventsWarning", ongoing.gameObject, typeof(Image));
        // A short tap opens the game, and a long press asks whether to resign. The ended-game
        // button uses delete instead.
        ongoing.OnClick.AddListener(ongoing.OpenGame);
        ongoing.OnLongPress.AddListener(ongoing.ResignGameDialog);

        EndedGameScript ended = GameButton("GameEndedPrefab", typeof(EndedGameScript), "ResultText", "ScoreText").GetComponent<EndedGameScript>();
        ended.OnClick.AddListener(ended.OpenGame);
        ended.OnLongPress.AddListener(ended.DeleteGameDialog);

        // An invitation only answers a tap, which opens the invitation dialog. It has no long
        // press.
        InvitationScript invitation = GameButton("GameInvitationPrefab", typeof(InvitationScript), "InvitationTime").GetComponent<InvitationScript>();
        invitation.OnClick.AddListener(invitation.OpenInvitationDialog);
    }

    private static GameObject GameButton(string name, Type script, params string[] texts)
    {
        // Each game button is built under Prefabs, so it is a template only. The script type
        // passed in supplies OnClick and OnLongPress.
        GameObject button = Node(name, prefabs, typeof(Image), typeof(Animator), script);
        Node("DominationBar", button, typeof(Image));
        Node("LanguageFlag", button, typeof(Image));
        // One label is made per text name, and each label is named after it.
        foreach (string text in texts)
        {
            Label(text, button);
        }
        // The opponent card on a game button does not open a profile, unlike the in-game and
        // game-over cards.
        PlayerCard("OpponentScript", button, false);
        return button;
    }

    private static void BuildTutorial(GameObject ui)
    {
        GameObject tutorial = Panel(ui, "TutorialPanel", typeof(TutorialPanel), 1);
        GameObject animator = Node("TutorialAnimator", tutorial, typeof(Animator), typeof(TutorialAnimationEvents));
        // The panel script is given the Animator from the separate TutorialAnimator child, not the
        // panel's own Animator.
        Set(tutorial.GetComponent<TutorialPanel>(), "tutorialAnimator", animator.GetComponent<Animator>());
        GameObject bubble = Node("Bubble", tutorial, typeof(RectTransform), typeof(LayoutElement));
        Label("BubbleContent", bubble);
        Label("SelectionContent", tutorial);
        Node("GradientOverlay", tutorial, typeof(Image));
        // Only NEXT gets a handler here. SKIP and PROCEED are built with no listener.
        Click("NextButton", tutorial, "NEXT", () => tutorial.GetComponent<TutorialPanel>().NextPhase());
        Click("SkipButton", tutorial, "SKIP");
        Click("ProceedButton", tutorial, "PROCEED");
    }

    /// <summary>
    /// Builds each form in the same order: the input fields in the given order, then the submit
    /// button, then a Bubble holding a BubbleText label.
    /// </summary>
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
        // Sign-in is the only form with an extra button after its fields, for forgotten passwords.
        Form(signIn, "SIGN IN", "MailField", "PasswordField");
        Click("ForgotPassword", signIn, "FORGOT PASSWORD?", () => signIn.GetComponent<EmailSignInPanel>().OpenPasswordResetPanel());

        Form(Panel(ui, "MailSignUpPanel", typeof(SignUpPanel), 1), "SIGN UP", "UserNameField", "MailField", "PasswordField", "PasswordVerifyField");
        // Password reset sits at level 2 because it opens from the sign-in form. The two edit
        // forms sit at level 3 because they open from the level-2 profile editor.
        Form(Panel(ui, "PasswordResetPanel", typeof(PasswordResetPanel), 2), "SEND", "MailField");
        Form(Panel(ui, "LoginEditPanel", typeof(EditLoginPanel), 3), "SAVE", "UserNameField", "MailField", "PasswordField", "PasswordVerifyField");
        Form(Panel(ui, "DisplayNameEditPanel", typeof(EditDisplayedNamePanel), 3), "SAVE", "DisplayNameField");
    }

    private static void BuildWordukensSelector(GameObject ui)
    {
        GameObject selector = Panel(ui, "WordukensSelectorPanel", typeof(WordukensSelectorPanel), 1);
        // The suffix keeps these toggles named En-PreGame and Fr-PreGame, distinct from the
        // settings panel's En-Settings and Fr-Settings.
        LanguageToggles("LanguagesTogglesContainer", selector, "-PreGame");
        GameObject equip = Node("WordukenEquipButtonsStateHandler", selector);
        foreach (WordukenType type in new[] { WordukenType.BestMove, WordukenType.Incrementor, WordukenType.SingleColor, WordukenType.WildCard, WordukenType.Shuffler })
        {
            // A copy made for each iteration, so each button's lambda equips its own type.
            WordukenType equipped = type;
            // The enum's integer value is what gets passed to EquipWorduken. For example, the
            // Shuffler button is labelled SHUFFLER and passes (int)WordukenType.Shuffler.
            Button button = Click("Equip-" + type, equip, type.ToString().ToUpperInvariant(), () => WordukensManager.Instance.EquipWorduken((int)equipped));
            button.gameObject.AddComponent<ButtonStateHandler>();
            // Each counter is set to show one worduken type and is marked as belonging to the
            // selection screen.
            WordukenItemCounter counter = Node("Count", button.gameObject, typeof(Text), typeof(WordukenItemCounter)).GetComponent<WordukenItemCounter>();
            Set(counter, "wordukenType", type);
            Set(counter, "wordukensSelectionScreen", true);
        }
        Node("TempWordukensRack", selector);
        Button clear = Click("ClearButton", selector, "CLEAR", () => WordukensManager.Instance.ClearWordukensRack());
        clear.gameObject.AddComponent<ButtonStateHandler>();
        // The same clear button is also handed to WordukensManager.
        Set(Manager<WordukensManager>(), "clearButton", clear);
        // The PLAY button turns to the connection-lost dialog while offline (not in practice games).
        Click("StartGameButton", selector, "PLAY").gameObject.AddComponent<InternetDialog>();
    }

    private static void BuildInGame(GameObject ui)
    {
        // Managers are given direct references to the texts and images in this panel. Those
        // references are set here, before Wire and before the scene wakes.
        GameObject game = Panel(ui, "InGamePanel", typeof(PanelScript), 2);
        Set(Manager<GameManager>(), "roundNumberText", Label("RoundNumberText", game));
        Set(Manager<GameManager>(), "languageFlag", Node("LanguageFlag", game, typeof(Image)).GetComponent<Image>());
        // Each label's name is also the name of the ScoreManager member it is stored into, so the
        // two lists must match.
        foreach (string name in new[] { "ScoreText", "MultiplierText", "PeakText", "OpponentScoreText", "OpponentMultiplierText" })
        {
            Set(Manager<ScoreManager>(), name, Label(name, game));
        }
        Node("StripesMask", game, typeof(Image));
        Node("StripesAnimator", game, typeof(Animator));
        GameObject players = Node("ProfilesAnimator", game, typeof(Animator));
        Label("LocalPlayer", players, "YOU");
        // The opponent card here opens that player's profile, while the local player is just a YOU
        // label.
        PlayerCard("OpponentPlayer", players, true);
        foreach (string name in new[] { "LocalAvatarRenderer", "OpponentAvatarRenderer" })
        {
            // Each avatar's own material, which AnimationManager tints for the player in turn.
            Node(name, players, typeof(CanvasRenderer), typeof(Image)).GetComponent<Image>().material = new Material(Shader.Find("UI/Default"));
        }

        GameObject selection = Label("SelectionText", game).gameObject;
        // The selection text gets a Button so that it can take clicks.
        selection.AddComponent<Button>();
        Click("ValidationButton", game, "VALIDATE").gameObject.AddComponent<ButtonStateHandler>();
        Button clear = Click("ClearButton", game, "CLEAR");
        clear.gameObject.AddComponent<ButtonStateHandler>();
        Set(Manager<SelectionManager>(), "clearButton", clear);
        Node("ValidateIcon", game, typeof(Image));
        Node("LoadingIcon", game, typeof(Image));

        GameObject grid = Node("TilesParentObject", game);
        var tiles = new TileScript[16];
        // Each tile sits under Cell-i/Holder. Its size equals the grid step, so neighbouring tiles
        // meet without overlapping, and a point at TileCenter(i) lands on tile i alone.
        for (int i = 0; i < 16; i++)
        {
            GameObject cell = Node("Cell-" + i, grid);
            GameObject holder = Node("Holder", cell);
            GameObject tile = Tile("Tile-" + i, holder);
            RectTransform rect = (RectTransform)tile.transform;
            rect.sizeDelta = new Vector2(TileSize, TileSize);
            // This sets the world position directly, the same point that tap and swipe in
            // HostCommands touch.
            rect.position = TileCenter(i);
            tiles[i] = tile.GetComponent<TileScript>();
        }
        GridManager gridManager = Manager<GridManager>();
        // The array is indexed by flat tile number, in the same row-by-row order that TileCenter
        // uses.
        gridManager.tiles = tiles;
        // Four tile colours, in this order.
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
        // This path finds the card built above under ProfilesAnimator.
        Set(gameManager, "opponentScript", game.transform.Find("ProfilesAnimator/OpponentPlayer").GetComponent<PlayerScript>());
    }

    private static GameObject Tile(string name, GameObject parent)
    {
        GameObject tile = Node(name, parent, typeof(Image), typeof(Animator), typeof(CanvasGroup), typeof(TileScript), typeof(TileSounds));
        // Every child image and text of a tile has raycasts off. A pointer hit therefore lands on
        // the tile's own Image, not on a child.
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
        // The object is named OpponnetWinnerTag, and that name must be kept as written for
        // anything that finds it by name.
        Label("OpponnetWinnerTag", over, "OPPONENT WINS");
        Label("DrawTag", over, "DRAW");
        GameObject overview = Node("OverviewSubscreen", over);
        // The empty side gives the local player's names, such as BestWordText, and the other side
        // gives OpponentBestWordText.
        foreach (string side in new[] { "", "Opponent" })
        {
            foreach (string stat in new[] { "BestWordText", "LongestWordText", "AverageWordScoreText", "AverageWordLengthText", "FinalScoreText", "FinalMultiplierText" })
            {
                Label(side.Length == 0 ? stat : side + stat, overview);
            }
        }
        PlayerCard("OpponentScript", over, true);
        GameObject moves = Node("MovesListManager", over, typeof(MovesListManager));
        Node("SelectedTurnCursor", moves, typeof(RectTransform));
        // The moves list is given its Content child and the row template that RoundRow builds
        // under Prefabs.
        Set(moves.GetComponent<MovesListManager>(), "content", Node("Content", moves).transform);
        Set(moves.GetComponent<MovesListManager>(), "itemPrefab", RoundRow());
        foreach (string side in new[] { "Right", "Left" })
        {
            // The moves list names its grids in lowercase, rightWordGrid and leftWordGrid. The
            // round stats below use RightWordGrid and LeftWordGrid.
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
        // The challenge button takes its opponent from the OpponentScript card built above on this
        // panel.
        Set(over.transform.Find("ChallengeButtonGameObject").GetComponent<ChallengeScript>(), "opponentPlayer", over.transform.Find("OpponentScript").GetComponent<PlayerScript>());
        // The game over resets the current game type, so play again starts one of the ended
        // game's kind: practice again, else a random opponent.
        GameTypes ended = GameTypes.Practice;
        // Every GameOver event overwrites the captured value. For example, a null game or a
        // practice game leaves Practice, and any other game type sets Random.
        GameManager.GameOver += game => ended = game != null && game.GameType != GameTypes.Practice ? GameTypes.Random : GameTypes.Practice;
        // The lambda reads the captured value when the button is clicked, so it uses the most
        // recent game over.
        Click("PlayAgain", over, "PLAY AGAIN", () => UI.StartGame((int)ended));
        Click("MainMenu", over, "MAIN MENU", () => UI.OpenMainMenuPanel());
    }

    /// <summary>The moves list's row: a round's number, and each player's word and score.</summary>
    private static GameObject RoundRow()
    {
        // Built under Prefabs as the MovesListManager's item template. Its labels are named after
        // the texts listed below.
        GameObject row = Node("GameRoundPrefab", prefabs, typeof(Image), typeof(GameRound));
        foreach (string text in new[] { "RoundNumberText", "PlayerWordText", "PlayerScoreText", "OpponentWordText", "OpponentScoreText" })
        {
            Label(text, row);
        }
        return row;
    }

    private static GameObject MiniGrid(string name, GameObject parent)
    {
        // The MiniGrid script sits on the named object, and the tiles area sits on a
        // MiniGridObject child.
        GameObject grid = Node(name, parent, typeof(MiniGrid));
        Node("MiniGridObject", grid);
        return grid;
    }

    /// <summary>
    /// Builds the same stats block for the own profile panel and for another player's panel: a
    /// Player card that does not open a profile, and a Stats object with six labels named after
    /// each stat.
    /// </summary>
    private static void Stats(GameObject panel)
    {
        PlayerCard("Player", panel, false);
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
        // Another player's panel also gets the friend button and a Challenge button.
        FriendButton(user);
        GameObject challenge = Node("Challenge", user, typeof(Image), typeof(Button), typeof(ChallengeScript));
        Label("Label", challenge, "CHALLENGE");
        // The challenge goes to the player shown on this panel's Player card.
        Set(challenge.GetComponent<ChallengeScript>(), "opponentPlayer", user.transform.Find("Player").GetComponent<PlayerScript>());

        GameObject edit = Panel(ui, "ProfileEditPanel", typeof(EditProfilePanel), 2);
        Node("LocalProfilePictureHolder", edit, typeof(Image));
        Click("SetDefaultProfilePictureButton", edit, "DEFAULT PICTURE");
        Click("GalleryPickerButton", edit, "GALLERY");
        Click("CameraCaptureButton", edit, "CAMERA");
        // Of the buttons here, only login editing and display-name editing get handlers at build
        // time.
        Click("SetFacebookProfilePictureButton", edit, "FACEBOOK PICTURE");
        Click("SetGooglePlusProfilePictureButton", edit, "GOOGLE PICTURE");
        Click("LinkOrUnlinkFacebookButton", edit, "LINK FACEBOOK");
        Click("LinkOrUnlinkGoogleButton", edit, "LINK GOOGLE");
        Click("EditLoginButton", edit, "ADD EMAIL AND PASSWORD", () => UI.OpenLoginEditPanel());
        Click("EditDisplayName", edit, "CHANGE DISPLAYED NAME", () => UI.OpenDisplayNameEditPanel());

        GameObject friends = Panel(ui, "FriendsPanel", typeof(PanelScript), 1);
        Label("NoFriendsMessage", friends, "NO FRIENDS YET");
        GameObject list = Node("FriendsListView", friends, typeof(FriendsListView));
        // The friends list is given FriendRow as its item template, with rows going under the
        // Content child.
        Set(list.GetComponent<FriendsListView>(), "itemPrefab", FriendRow());
        Set(list.GetComponent<FriendsListView>(), "content", Node("Content", list).transform);
        Click("InviteFriends", friends, "INVITE FRIENDS", () => WCFriendsManager.Instance.InviteMoreFriends());
        Click("FacebookFriends", friends, "FACEBOOK FRIENDS", () => WCFriendsManager.Instance.GetFacebookFriendsPlayingSoldaRo());
    }

    /// <summary>
    /// A player's name and picture, each PlayerScript with its own; a click on another player's
    /// opens that player's profile.
    /// </summary>
    private static PlayerScript PlayerCard(string name, GameObject parent, bool opensProfile)
    {
        // Every card is built the same way, with a PlayerName label and a PlayerAvatar image
        // handed to the script.
        GameObject card = Node(name, parent, typeof(Image), typeof(PlayerScript));
        PlayerScript player = card.GetComponent<PlayerScript>();
        Set(player, "playerName", Label("PlayerName", card));
        Set(player, "playerAvatar", Node("PlayerAvatar", card, typeof(Image)).GetComponent<Image>());
        if (opensProfile)
        {
            // The Button is added only to cards that open a profile, so other cards take no click
            // at all.
            card.AddComponent<Button>().onClick.AddListener(player.OpenProfile);
        }
        return player;
    }

    /// <summary>The add or remove friend button of a player's profile or friends list row.</summary>
    private static void FriendButton(GameObject parent)
    {
        FriendScript friend = Node("Friend", parent, typeof(FriendScript)).GetComponent<FriendScript>();
        // The label argument is null, so this button gets no default Label child. Its text comes
        // from FriendButtonText, made on the second line below.
        Button button = Click("FriendButton", friend.gameObject, null);
        Set(friend, "FriendButton", button);
        Set(friend, "FriendButtonText", Label("FriendButtonText", button.gameObject));
        Set(friend, "FriendButtonIcon", Node("FriendButtonIcon", button.gameObject, typeof(Image)).GetComponent<Image>());
    }

    /// <summary>The friends list's row prefab: the friend's card, which opens the profile, and the friend button.</summary>
    private static GameObject FriendRow()
    {
        // The row is built under Prefabs. Its card opens the friend's profile, and its friend
        // button sits beside it.
        GameObject row = Node("FriendRow", prefabs, typeof(ListItem));
        PlayerCard("Player", row, true);
        FriendButton(row);
        return row;
    }

    private static void BuildStore(GameObject ui)
    {
        GameObject store = Panel(ui, "StorePanel", typeof(PanelScript), 1);
        // Builds one tile for each pack type and size pair, except that coin types keep only one
        // size.
        foreach (StorePackType type in Enum.GetValues(typeof(StorePackType)))
        {
            foreach (StorePackSize size in Enum.GetValues(typeof(StorePackSize)))
            {
                // A coin pack's catalog id is named by its size: small, medium and big coins.
                if (type >= StorePackType.CoinsSmall && size != (StorePackSize)(type - StorePackType.CoinsSmall))
                {
                    continue;
                }
                // Coin packs are named by their type alone. Other packs are named type-size.
                StorePack(store, type >= StorePackType.CoinsSmall ? type.ToString() : type + "-" + size, type, size);
            }
        }
        GameObject coins = Node("Coins", store, typeof(CoinsCounterScript));
        Label("Count", coins, "0");
    }

    /// <summary>One store tile with its own art, texts and Buy button, as the pack prefab holds them.</summary>
    private static void StorePack(GameObject store, string name, StorePackType type, StorePackSize size)
    {
        // Each pack is a separate object under the store panel, not a copy of a template.
        GameObject pack = Node(name, store, typeof(StorePackUI));
        StorePackUI script = pack.GetComponent<StorePackUI>();
        Set(script, "packType", type);
        Set(script, "packSize", size);
        Set(script, "packSprite", Node("PackSprite", pack, typeof(Image)).GetComponent<Image>());
        Set(script, "storePackTypeText", Label("StorePackTypeText", pack));
        Set(script, "priceText", Label("PriceText", pack));
        Set(script, "amountText", Label("AmountText", pack));
        // The Buy button gets no label and no listener here.
        Click("Buy", pack, null);
    }

    /// <summary>A toggle group of the languages, En and Fr in this order, named language + suffix.</summary>
    private static void LanguageToggles(string name, GameObject parent, string suffix)
    {
        GameObject languages = Node(name, parent, typeof(ToggleGroup));
        foreach (string language in new[] { "En", "Fr" })
        {
            GameObject toggle = Node(language + suffix, languages, typeof(Toggle), typeof(Animator), typeof(ToggleScript));
            // Both toggles belong to one group.
            toggle.GetComponent<Toggle>().group = languages.GetComponent<ToggleGroup>();
            // The label is the code in upper case, EN or FR.
            Label("Label", toggle, language.ToUpperInvariant());
        }
    }

    private static void BuildSettings(GameObject ui)
    {
        GameObject settings = Panel(ui, "SettingsPanel", typeof(PanelScript), 1);
        LanguageToggles("LanguageToggles", settings, "-Settings");
        GameObject toggles = Node("SettingsToggles", settings);
        SettingsManager manager = Manager<SettingsManager>();
        foreach (string name in new[] { "Sound", "Notifications" })
        {
            GameObject toggle = Node(name, toggles, typeof(Toggle), typeof(Animator), typeof(CheckToggleScript));
            Label("Label", toggle, name.ToUpperInvariant());
            Node("IconImage", toggle, typeof(Image));
            // A copy of the name for the lambda, which routes each toggle to its own
            // SettingsManager method.
            string which = name;
            toggle.GetComponent<Toggle>().onValueChanged.AddListener(on =>
            {
                // Any name other than Sound goes to notifications. With only the two names above,
                // that covers Notifications alone.
                if (which == "Sound") manager.ToggleSound(on); else manager.ToggleNotifications(on);
            });
        }
        Click("LogOut", settings, "LOG OUT", () => UI.OpenLogOutDialog());
    }

    private static void BuildDialog(GameObject ui)
    {
        // The dialog is the only panel made as an overlay and sits at level 9, the highest used
        // here.
        GameObject dialog = Panel(ui, "GenericDialogPanel", typeof(GenericDialogPanel), 9, true);
        dialog.AddComponent<DialogUIScript>();
        // A nested object with its own Canvas carries the dialog's overlay script.
        Node("OverlayScript", dialog, typeof(Canvas), typeof(DialogOverlayScript));
        Label("DialogTitle", dialog);
        Label("ContentText", dialog);
        Node("DialogIcon", dialog, typeof(Image));
        GameObject opponent = Node("OpponentProfile", dialog);
        Node("OpponentPic", opponent, typeof(Image));
        Node("ButtonsHolder", dialog);
        // Added last among the dialog's children.
        Node("TouchBlocker", dialog, typeof(Image));
    }

    private static void BuildOverlays(GameObject ui)
    {
        // The loader and the notification hang directly under UIManager, outside any panel.
        // Build's canvas loop skips them because they have no PanelScript.
        GameObject overlay = Node("OverlayLoader", ui, typeof(Canvas), typeof(OverlayScript));
        Label("MessageText", overlay);
        // The notification's Animator is what HostCommands.Show checks to tell whether the banner
        // is deployed.
        GameObject notification = Node("Notification", ui, typeof(Animator), typeof(NotificationManager));
        Label("ContentHolder", notification);
        Node("IconHolder", notification, typeof(Image));
    }

    private static void BuildPrefabs()
    {
        // These templates are all placed under the inactive Prefabs holder.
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
