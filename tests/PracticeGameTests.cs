// The practice game against the bot: a game with each worduken played through the
// host to its end and again, then the rules it rests on: the score of a move, the dictionary's word
// check and the bot's search.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PracticeGameTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;

    public PracticeGameTests(ServerFixture server)
    {
        this.server = server;
    }

    /// <summary>The commands that sign a new player up on a new device, ending on the main menu.</summary>
    private static string[] SignUp(string name)
    {
        return new[] { "wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1", "type UserNameField " + name,
            "type MailField " + name + "@example.com", "type PasswordField secret12", "type PasswordVerifyField secret12",
            "click SubmitButton", "wait 3" };
    }

    /// <summary>Swipes a word and plays it; the bot answers and the next round is dealt meanwhile.</summary>
    private static string[] Play(string tiles, int wait = 13)
    {
        return new[] { tiles.Length > 0 ? "swipe " + tiles : "wait 0", "wait 1", "click ValidationButton", "wait 1", "click YES", "wait " + wait, "show" };
    }

    /// <summary>What each `show` printed, in order.</summary>
    private static string[] Shows(string output)
    {
        return output.Split(new[] { "panel: " }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string[] Use(string worduken)
    {
        return new[] { "click " + worduken, "wait 1", "click YES", "wait 4", "show" };
    }

    [Fact]
    public void APracticeGameWithEachWordukenRunsFiveRoundsAgainstTheBotToTheGameOverAndPlaysAgain()
    {
        string[] commands = SignUp("practice1")
            .Concat(new[] { "click Practice", "wait 1", "click Equip-BestMove", "click Equip-WildCard", "click Equip-SingleColor", "click Equip-Incrementor" })
            .Concat(new[] { "click StartGameButton", "wait 3", "show", "swipe 0 1 2", "wait 1", "show", "click ClearButton" }).Concat(Play("2 6 1 4 8", 12))
            .Concat(Use("BestMove")).Concat(new[] { "click SelectionText", "wait 1", "show", "click KEEP", "wait 1", "tap 8", "wait 1", "show", "click KEEP", "wait 1" })
            .Concat(Play("")).Concat(Use("WildCard")).Concat(new[] { "swipe 4 8 9 5 6", "wait 1", "show", "click ClearButton", "wait 1", "show", "click KEEP", "wait 1" })
            .Concat(Play("", 11)).Concat(Use("SingleColor")).Concat(new[] { "back", "wait 1", "show", "click GO BACK", "wait 1" }).Concat(Play("5 3 6 8 4"))
            .Concat(Use("Incrementor")).Concat(Play("9 4 1 0 5 8", 12))
            .Concat(new[] { "click MainMenu", "wait 3", "show", "click ResultText", "wait 2", "click PlayAgain", "wait 1", "toggle Fr-PreGame", "click Equip-Shuffler", "click StartGameButton", "wait 3", "show" }).Concat(Use("Shuffler"))
            .Concat(new[] { "swipe 0 1", "tap 0", "wait 1", "show" }).ToArray();
        string[] shows = Shows(new HostProcess().Run(this.server.Url, commands));

        Assert.Equal(20, shows.Length);
        // The first grid, drawn from the language's letters, each tile with its letter's score.
        Assert.Contains("RoundNumberText: ROUND 1 OUT OF 5", shows[0]);
        Assert.Contains("Tile-0/LetterText: I", shows[0]);
        Assert.Contains("Tile-4/ScoreText: 4", shows[0]);
        // Letters that make no word can't be played.
        Assert.Contains("SelectionText: ITP-5", shows[1]);
        Assert.Contains("ValidationButton [button] (inactive)", shows[1]);
        // PATHS: letters 10 at x1 plus a length bonus of 1, setting the peak; the bot answers; round 2 is dealt.
        Assert.Contains("ScoreText: 11", shows[2]);
        Assert.Contains("PeakText: NEXT MULTIPLIER AT 11 PTS", shows[2]);
        Assert.Contains("OpponentPlayer/PlayerName: SOLDARO", shows[2]);
        Assert.Contains("RoundNumberText: ROUND 2 OUT OF 5", shows[2]);
        // BestMove selects the best word; clearing a letter of it or jumping back would lose it.
        Assert.Contains("SelectionText: SCRAPS-10", shows[3]);
        Assert.Contains("CLEAR THE LAST TILE YOU WILL LOSE THE ACTIVE BESTMOVE WORDUKEN", shows[4]);
        Assert.Contains("JUMP TO A PREVIOUS TILE YOU WILL LOSE THE ACTIVE BESTMOVE WORDUKEN", shows[5]);
        // WildCard stands for a letter: *IFTED is LIFTED; clearing it would lose the worduken.
        Assert.Contains("SelectionText: *IFTED-9", shows[8]);
        Assert.Contains("ValidationButton [button]\n", shows[8]);
        Assert.Contains("CLEAR THE SELECTION YOU WILL LOSE THE ACTIVE WILDCARD WORDUKEN", shows[9]);
        // SingleColor paints the grid in one colour; leaving would lose it; tiles far apart then make
        // JUNKY, whose 19 letters beat the peak: x2.
        Assert.Contains("LEAVE THE GAME YOU WILL LOSE THE ACTIVE SINGLECOLOR WORDUKEN", shows[12]);
        Assert.Contains("MultiplierText: x2", shows[13]);
        // Incrementor raises the multiplier at once.
        Assert.Contains("MultiplierText: x3", shows[14]);

        string over = shows[15];
        Assert.StartsWith("GameOverPanel", over);
        // The moves list: both players' words and scores in each of the five rounds.
        string[] rows = over.Split('\n').Where(line => line.Contains("GameRoundPrefab(Clone)/")).Select(line => line.Substring(line.LastIndexOf('/') + 1)).ToArray();
        Assert.Equal(Enumerable.Range(1, 5).Select(n => "RoundNumberText: " + n), rows.Where(row => row.StartsWith("RoundNumberText")));
        Assert.Equal(new[] { "PATHS", "SCRAPS", "*IFTED", "JUNKY", "DETOUR" }, rows.Where(row => row.StartsWith("PlayerWordText")).Select(row => row.Split(' ')[1]));
        Assert.Equal(new[] { 11, 12, 11, 39, 23 }, rows.Where(row => row.StartsWith("PlayerScoreText")).Select(row => int.Parse(row.Split(' ')[1])));
        Assert.Contains("OverviewSubscreen/FinalScoreText: 96\n", over);
        int opponent = rows.Where(row => row.StartsWith("OpponentScoreText")).Sum(row => int.Parse(row.Split(' ')[1]));
        Assert.Contains("OverviewSubscreen/OpponentFinalScoreText: " + opponent + "\n", over);
        Assert.Contains(opponent < 96 ? "PlayerWinnerTag: YOU WIN" : "OpponnetWinnerTag: OPPONENT WINS", over);

        // The menu's list, without a restart, has the game as ended with its final score, from where it opens again.
        Assert.Matches("EndedGamesContainer/[^/]+-En-Practice/ScoreText: 96 - " + opponent + "\n", shows[16]);
        Assert.DoesNotContain("PlayerTurnGamesContainer/", shows[16]);

        // Play again starts a new game (in French) from its first round, where Shuffler moves the letters around.
        Assert.Contains("RoundNumberText: ROUND 1 OUT OF 5", shows[17]);
        string[] before = Letters(shows[17]), after = Letters(shows[18]);
        Assert.NotEqual(before, after);
        Assert.Equal(before.OrderBy(l => l), after.OrderBy(l => l));
        // A tap on the first tile of a selection, with the finger's jitter, clears it.
        Assert.Contains("SelectionText: ROUND 1, PLAY!", shows[19]);
    }

    [Fact]
    public void AMoveScoresItsLettersTimesTheMultiplierPlusTheLengthBonusAndBeatingThePeakRaisesTheMultiplier()
    {
        Assert.Equal(new[] { 0, 1, 4, 8, 18 }, new[] { 4, 5, 8, 10, 14 }.Select(ScoreManager.GetLengthBonus));

        var game = new GameInfo(1) { Id = "test-Practice", GameType = GameTypes.Practice, State = GameStates.Playing };
        game.AddNewRound(0, DateTime.UtcNow, Enumerable.Range(0, 16).Select(i => new TileInfo(i, 1, "A")).ToArray());
        // The first move only sets the peak above its letters.
        var first = new MoveInfo { TurnNumber = 1, PlayerNumber = 1, Coordinates = new[] { 0, 1, 2, 3, 4 }, LettersValue = 10 };
        Assert.True(game.AddMove(first));
        Assert.Equal(11, game.LocalPlayerScore);
        Assert.Equal(11, game.LocalPlayerPeak);
        Assert.False(first.PeakReached);

        Assert.Equal(0, game.OpponentScore);
        Assert.True(game.AddMove(new MoveInfo { TurnNumber = 3, PlayerNumber = 2, Coordinates = new[] { 5, 6, 7 }, LettersValue = 4 }));
        Assert.Equal(4, game.OpponentScore);
        game.AddNewRound(1, DateTime.UtcNow, new TileInfo[0]);

        // Letters reaching the peak raise the multiplier and the peak; an Incrementor adds one more.
        var second = new MoveInfo { TurnNumber = 4, PlayerNumber = 1, Coordinates = new[] { 0, 1, 2, 3, 4, 5 }, LettersValue = 11, WordukenUsed = WordukenType.Incrementor };
        Assert.True(game.AddMove(second));
        Assert.True(second.PeakReached);
        Assert.Equal(3, game.LocalPlayerMultiplier);
        Assert.Equal(12, game.LocalPlayerPeak);
        Assert.Equal(11 * 3 + 2, second.TotalScore);
        Assert.Equal(11 + 35, game.LocalPlayerScore);
        // A move already counted is not counted again.
        Assert.False(game.AddMove(second));
        Assert.Equal(11 + 35, game.LocalPlayerScore);
    }

    [Fact]
    public void TheDictionaryChecksAWordLetterByLetterAndTheBotFindsTheBestWord()
    {
        // The managers that load the word lists at the game's start, in this process.
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        SceneKit.Set(managers.AddComponent<DownloadManager>(), "assetbundleLoader", managers.AddComponent<AssetBundleLoader>());
        SceneKit.Set(managers.AddComponent<SettingsManager>(), "defaultLanguage", Languages.En);
        managers.AddComponent<BestMoveFinder>();
        managers.SetActive(true);
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.Frame(1f / 30f);
        }
        var english = new DawgIterator(LanguageInfo.GetLanguageInfo(Languages.En));
        Assert.True(Walk(english, "PATHS"));
        Assert.True(Walk(english, "HAIKU"));
        // A word's prefix leads on but is no word; letters that start no word stop at once.
        Assert.False(Walk(english, "HAIK"));
        english.Reset();
        Assert.True(english.Next("I") && english.Next("T") && !english.Next("P"));
        var french = new DawgIterator(LanguageInfo.GetLanguageInfo(Languages.Fr));
        Assert.True(Walk(french, "SALON"));
        Assert.False(Walk(french, "PATHS"));
        // An iterator no longer used is collected, though the language's event still names it.
        WeakReference dropped = DroppedIterator();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(dropped.IsAlive);

        // Tiles of no colour: the best word is the best path of neighbours, PAPAW (12 points).
        TileInfo[] grid = "ITPAHPAWSTKUKCTI".Select((letter, i) => new TileInfo(i, 0, letter.ToString())).ToArray();
        BestMoveFinder bot = BestMoveFinder.Instance;
        Assert.Equal("PAPAW", string.Concat(bot.FindBestWordInGrid(Languages.En, grid).Select(i => grid[i].Letter)));
        // Tiles of one colour make a word wherever they lie: HAWK (14 points) beats it.
        foreach (int i in new[] { 4, 3, 7, 12 })
        {
            grid[i].ColorIndex = 1;
        }
        Assert.Equal(new[] { 4, 3, 7, 12 }, bot.FindBestWordInGrid(Languages.En, grid));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static WeakReference DroppedIterator()
    {
        return new WeakReference(new DawgIterator(LanguageInfo.GetLanguageInfo(Languages.En)));
    }

    [Fact]
    public void AnEquipButtonThatStartsUnusableFadesItsLabelAndGreysItsImage()
    {
        var equip = SceneKit.Node("Equip-Test", (Transform)null, typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
        equip.SetActive(false);
        equip.GetComponent<UnityEngine.UI.Button>().interactable = false;
        var grayscale = new Material((Shader)null) { name = "Grayscale" };
        var handler = equip.AddComponent<ButtonStateHandler>();
        SceneKit.Set(handler, "grayscaleMaterial", grayscale);
        SceneKit.Set(handler, "grayscaleWhenDisabled", true);
        var label = SceneKit.Node("Label", equip, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        equip.SetActive(true);
        EngineLoop.Frame(1f / 30f);
        Assert.Equal(0.5f, label.color.a);
        Material greyed = equip.GetComponent<UnityEngine.UI.Image>().material;
        Assert.Equal("Grayscale", greyed.name);
        Assert.Equal(0f, greyed.GetFloat(GameConstants.Material_Range));
        // Usable again: a new copy at full colour, and the label opaque.
        handler.SetInteractable(true);
        Assert.Equal(1f, label.color.a);
        Assert.Equal(1f, equip.GetComponent<UnityEngine.UI.Image>().material.GetFloat(GameConstants.Material_Range));
        UnityEngine.Object.Destroy(equip);
    }

    private static bool Walk(DawgIterator iterator, string word)
    {
        iterator.Reset();
        return word.All(c => iterator.Next(c.ToString())) && iterator.IsEoW;
    }

    private static string[] Letters(string show)
    {
        return show.Split('\n').Where(line => line.Contains("/LetterText: ")).Select(line => line.Substring(line.Length - 1)).ToArray();
    }
}
