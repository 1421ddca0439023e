// Multiplayer: two players, each a host process kept open and typed to as the game goes,
// against one stand-in server: random games per language played to their end, a game reopened from the
// list after a restart, an ended game deleted, challenges accepted and declined, a resignation, pull to
// refresh and the notifications; and Photon's reconnection after a server restart (PhotonManager.cs:283).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The tests that type to hosts sign up new players on the server shared through the fixture, which
/// xUnit makes once for all the tests of this class; the other tests drive the game's classes in
/// this process.
/// </summary>
public class MultiplayerTests : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Its Url is the server every Player host and restart connects to, so accounts and games
    /// outlive a host's restart.
    /// </summary>
    private readonly ServerFixture server;

    public MultiplayerTests(ServerFixture server)
    {
        this.server = server;
    }

    /// <summary>A player's host, kept running; each Show types commands, then `show`, and answers what they printed.</summary>
    private sealed class Player : IDisposable
    {
        /// <summary>
        /// Each player gets its own HostProcess and so its own data folder; Restart and Start reuse
        /// it, so the host comes back as the same device with the same account.
        /// </summary>
        private readonly HostProcess host = new HostProcess();
        /// <summary>
        /// Holds every line the host printed since the first Start, across restarts; Show reads
        /// only the part after its own offset. The output handler runs on another thread, so every
        /// access takes the lock on this builder.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private Process process;
        /// <summary>
        /// Counts lines starting with "panel:". Each `show` prints one such line, so Show knows its
        /// command was answered when this count rises.
        /// </summary>
        private int shows;
        /// <summary>
        /// Time of the newest line; Show waits until 300 ms have passed without a line, so a show's
        /// several lines are read whole.
        /// </summary>
        private DateTime lastLine;

        public Player(string server)
        {
            // "p" plus eight hex digits from a new Guid makes a user name unlikely to be taken on
            // the shared server; the tests also match the other player's rows and notifications by
            // it.
            this.Name = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            this.Start(server);
        }

        /// <summary>Quits the host and starts it again on the same device.</summary>
        public void Restart(string server)
        {
            this.Stop();
            this.Start(server);
        }

        public string Name { get; private set; }

        public void Start(string server)
        {
            // Start keeps the output and the shows count, so after a restart Show still finds new
            // text by offset.
            this.process = this.host.Start(server);
            this.process.OutputDataReceived += (sender, e) =>
            {
                lock (this.output)
                {
                    this.output.AppendLine(e.Data);
                    this.lastLine = DateTime.UtcNow;
                    // e.Data is null when the stream ends; AppendLine then adds only a line break,
                    // and the null check keeps such a line from counting as a show.
                    this.shows += e.Data != null && e.Data.StartsWith("panel:") ? 1 : 0;
                }
            };
            // Reading starts only after the handler is attached, so no line is missed.
            this.process.BeginOutputReadLine();
        }

        public string Show(params string[] commands)
        {
            int before, start;
            // The count and length are taken together under the lock, before any command is
            // written, so output from earlier commands is not mistaken for this show.
            lock (this.output)
            {
                before = this.shows;
                start = this.output.Length;
            }
            // A trailing `show` makes every call end in at least one panel line, even when no
            // commands are given.
            foreach (string command in commands.Concat(new[] { "show" }))
            {
                this.process.StandardInput.WriteLine(command);
            }
            // Flush sends the commands now; the host would otherwise not see them while the loop
            // below waits.
            this.process.StandardInput.Flush();
            DateTime deadline = DateTime.UtcNow.AddSeconds(120);
            while (true)
            {
                Thread.Sleep(100);
                lock (this.output)
                {
                    // Both conditions are needed: the panel line shows the command was answered,
                    // and 300 ms of quiet lets the lines after it arrive.
                    if (this.shows > before && DateTime.UtcNow - this.lastLine > TimeSpan.FromMilliseconds(300))
                    {
                        // The text returned can include lines printed by the typed commands before
                        // `show`, not only the show itself.
                        return this.output.ToString(start, this.output.Length - start);
                    }
                }
                // After 120 real seconds without an answer the test fails, naming the player.
                Assert.True(DateTime.UtcNow < deadline, "no show from " + this.Name);
            }
        }

        /// <summary>Shows until the open panel prints what the pattern matches (a notification shows for 1.5 s).</summary>
        public string WaitFor(string pattern, int seconds = 30)
        {
            // One show first, then up to three retries per second asked for; with the default 30,
            // that is 90 more shows each 0.3 game seconds apart, a step short enough to catch a
            // notification shown for 1.5 s.
            string shown = this.Show();
            for (int i = 0; i < seconds * 3 && !Regex.IsMatch(shown, pattern); i++)
            {
                shown = this.Show("wait 0.3");
            }
            // Fails with the last show when the pattern never appeared.
            Assert.Matches(pattern, shown);
            return shown;
        }

        public void Stop()
        {
            // Closing the input after `quit` ends the host's command stream; a host still running
            // after 30 s is killed.
            this.process.StandardInput.WriteLine("quit");
            this.process.StandardInput.Close();
            if (!this.process.WaitForExit(30000))
            {
                this.process.Kill();
            }
            // Only the process is disposed; the HostProcess and its folder stay, so Start can open
            // the same device again.
            this.process.Dispose();
        }

        /// <summary>
        /// The tests' using blocks call this, so both hosts are quit even when an assertion throws.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }
    }

    [Fact]
    public void ARandomFrenchGameIsMatchedAndPlayedToItsEnd()
    {
        using (Player a = this.SignUp(), b = this.SignUp())
        {
            StartRandomGame(a, b, "Fr");
            PlayRounds(a, b, "Fr", 5);
            // Right after the game, before any restart, each list has it as ended against the other player.
            foreach (Player[] pair in new[] { new[] { a, b }, new[] { b, a } })
            {
                pair[0].WaitFor("panel: GameOverPanel");
                // Going back to the main menu must list the game among the ended ones, its row id
                // ending in -Fr-Random and naming the other player.
                Assert.Matches("EndedGamesContainer/[^/]+-Fr-Random/OpponentScript/PlayerName: " + pair[1].Name, pair[0].Show("click MainMenu", "wait 3"));
            }
            CheckEndedGame(a, b);
        }
    }

    [Fact]
    public void AnEnglishGameLeftByARestartIsReopenedFromTheListAndOnceEndedDeleted()
    {
        using (Player a = this.SignUp(), b = this.SignUp())
        {
            // One full round, then a plays round 2 and quits before b answers, so b's move arrives
            // while a is away.
            StartRandomGame(a, b, "En");
            PlayRounds(a, b, "En", 1);
            Play(a, "En", 0);
            a.Stop();
            Play(b, "En", 1);
            // On the same device the list must show it is a's turn in this game against b, and a
            // notification of b's move.
            a.Start(this.server.Url);
            string list = a.WaitFor("PlayerTurnGamesContainer/.*/OpponentScript/PlayerName: " + b.Name);
            string id = GameId(list, "PlayerTurnGamesContainer");
            Assert.NotEmpty(id);
            a.WaitFor(b.Name + " played ");
            Assert.Contains("panel: InGamePanel", a.Show("click " + id, "wait 4"));
            // Rounds 3 and 4, then round 5 played as round 2 was, so the end of the game too
            // reaches a only after its restart.
            PlayRounds(a, b, "En", 2);
            Play(a, "En", 0);
            a.Stop();
            Play(b, "En", 1);
            a.Start(this.server.Url);
            // Any of the three endings is accepted, since the words found decide who wins.
            a.WaitFor("(won|lost) a game against " + b.Name + "|Game ended, draw!");
            id = CheckEndedGame(a, b);
            // Holding the row for 1 s offers to delete it; after YES and a pull to refresh, b's
            // list no longer has the id.
            Assert.Contains("DELETE GAME", b.Show("hold " + id + " 1", "wait 1"));
            Assert.DoesNotContain(id, b.Show("click YES", "wait 2", "drag GamesList 0 -300", "wait 3"));
        }
    }

    [Fact]
    public void AChallengeIsSeenInTheOtherListAcceptedAndPlayedAnotherDeclinedAndAGameResigned()
    {
        using (Player a = this.SignUp(), b = this.SignUp())
        {
            StartRandomGame(a, b, "En");
            // From inside the random game a challenges b and plays first in the new challenge
            // game.
            Challenge(a, b);
            Play(a, "En", 0);
            // The random game's row, made before b joined, names b once matched.
            Assert.Matches("PlayerTurnGamesContainer/[^/]+-Random/OpponentScript/PlayerName: " + b.Name, a.Show("back", "wait 3"));
            b.Show("back");
            b.WaitFor(a.Name + " has challenged you to a game.");
            // The challenge reaches b as a row under GameInvitationsContainer; its id is the
            // challenge game's id in both lists.
            string id = GameId(b.Show(), "GameInvitationsContainer");
            Assert.Contains("YOU RECEIVED A CHALLENGE", b.Show("click " + id, "wait 2"));
            Assert.Contains("OpponentPlayer/PlayerName: " + a.Name, b.Show("click ACCEPT", "wait 2", "click StartGameButton", "wait 4"));
            Play(b, "En", 1);
            b.WaitFor(a.Name + " PLAYED ");
            // The drag pulls the list down to refresh it, so a gets b's acceptance and move
            // without waiting for a poll.
            a.Show("drag GamesList 0 -300");
            a.WaitFor(b.Name + " accepted your challenge.");
            a.WaitFor(b.Name + " played ");

            b.Show("back", "wait 3");
            // a opens the accepted challenge from its own list by that id and challenges b again
            // from inside it.
            Assert.Contains("panel: InGamePanel", a.Show("click " + id, "wait 4"));
            Challenge(a, b);
            a.Show("back", "wait 3");
            string list = b.Show("drag GamesList 0 -300", "wait 3");
            // Removing the first challenge's id leaves the new invitation as the first row GameId
            // finds.
            string declined = GameId(list.Replace(id, string.Empty), "GameInvitationsContainer");
            Assert.NotEmpty(declined);
            b.Show("click " + declined, "wait 2", "click DECLINE", "wait 3");
            b.WaitFor(declined + "/ResultText: DECLINED");
            a.Show("drag GamesList 0 -300");
            a.WaitFor(b.Name + " declined your challenge.");
            a.WaitFor(declined + "/ResultText: DECLINED");

            // The first row whose id ends in -Random is the game from StartRandomGame, which a
            // then resigns by holding it.
            string met = Regex.Match(a.Show(), "([^/ ]+-Random)/OpponentScript").Groups[1].Value;
            Assert.Contains("RESIGN GAME", a.Show("hold " + met + " 1", "wait 1"));
            Assert.Contains(met + "/ResultText: LOST", a.Show("click YES", "wait 3"));
            b.Show("drag GamesList 0 -300");
            b.WaitFor(a.Name + " resigned.");
            b.WaitFor(met + "/ResultText: WON");
        }
    }

    [Fact]
    public async Task PhotonReconnectsAfterAServerRestartShorterThanTheWatchdogsPeriod()
    {
        // A server of its own, so stopping it leaves the shared one to the other tests.
        using (ServerFixture own = new ServerFixture())
        using (Player a = new Player(own.Url))
        {
            Assert.StartsWith("panel: MainMenuPanel", a.Show("wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1", "type UserNameField " + a.Name,
                "type MailField " + a.Name + "@example.com", "type PasswordField secret1", "type PasswordVerifyField secret1", "click SubmitButton", "wait 5"));
            // The stopped server is started again on the same port and data folder, so a's account
            // and session still name a known player.
            await own.App.StopAsync();
            var restarted = StandInServer.Server.Start(new Uri(own.Url).Port, own.DataPath);
            try
            {
                // After 15 game seconds the client must be connected again, or starting a random
                // game would not reach InGamePanel.
                Assert.Contains("panel: InGamePanel", a.Show("wait 15", "click Random", "wait 1", "click StartGameButton", "wait 5"));
            }
            finally
            {
                // The restarted server is stopped in finally so it does not keep its port after a
                // failing assertion.
                await restarted.StopAsync();
                await restarted.DisposeAsync();
            }
        }
    }

    [Fact]
    public void AGamesRecordsAreReadBackAsWrittenAndAnEndOfRoundIsUndoneToItsRound()
    {
        var game = new GameInfo(2) { Id = "test-Random", GameType = GameTypes.Random, State = GameStates.Playing };
        // The current round not yet dealt reads as no timestamp.
        Assert.Equal(default(DateTime), game.LastRoundTimeStamp);
        DateTime dealt = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        // Sixteen tiles, colours 0 to 3 in turn, each with the letter A.
        game.AddNewRound(0, dealt, Enumerable.Range(0, 16).Select(i => new TileInfo(i, i % 4, "A")).ToArray());

        // Round 0 as sent to the opponent (no round number, the full grid), a worduken and a move whose word is
        // to be rebuilt are read back.
        var first = new GameRoundInfo(game, game.GetRound(0).ToHashtable());
        Assert.Equal(0, first.RoundNumber);
        Assert.Equal(16, first.GridSnapshot.Length);
        var worduken = new WordukenInfo(2, 0, new WordukenInfo(2, 0, WordukenType.WildCard, 4).ToDictionary());
        Assert.Equal(WordukenType.WildCard, worduken.Type);
        Assert.Equal(4, worduken.Turn);
        Assert.Contains("t#=1", new MoveInfo { TurnNumber = 1, PlayerNumber = 1 }.ToString());

        // The opponent moves, then the local move ends the round and the next round is dealt, pending its event.
        Assert.Equal(0, game.OpponentScore);
        Assert.True(game.AddMove(new MoveInfo { TurnNumber = 1, PlayerNumber = 1, Coordinates = new[] { 4, 5, 6 }, LettersValue = 3 }));
        Assert.True(game.AddMove(new MoveInfo { TurnNumber = 3, PlayerNumber = 2, Coordinates = new[] { 0, 1, 2 }, LettersValue = 3 }));
        game.AddNewRound(1, dealt.AddMinutes(1), new[] { new TileInfo(0, 0, "B") });
        Assert.Equal(1, game.RoundNumber);
        Assert.True(game.AddPendingEvent(CustomEventCodes.EndOfRound, 1));
        // Undoing it takes the move back and returns to round 0, where the local player plays again.
        Assert.True(game.RevertEvent(CustomEventCodes.EndOfRound, 1));
        Assert.Equal(0, game.RoundNumber);
        Assert.Null(game.GetRound(0).PlayerMove);
        Assert.Equal(dealt, game.LastRoundTimeStamp);
    }

    [Fact]
    public void APullToRefreshThatGetsNoDataIsDismissedWhenItsWatchdogTimesOut()
    {
        // A node with an Animator and a LoaderScript, made without the pull and its data request.
        var go = SceneKit.Node("Loader-Test", (UnityEngine.Transform)null, typeof(UnityEngine.Animator), typeof(LoaderScript));
        LoaderScript loader = go.GetComponent<LoaderScript>();
        UnityEngine.Animator animator = go.GetComponent<UnityEngine.Animator>();
        int play = UnityEngine.Animator.StringToHash("Play");
        // Deployed by a pull as StartLoading does, without its data request, which then never answers.
        loader.LoaderTransform.localScale = UnityEngine.Vector3.one;
        loader.isDeployed = true;
        animator.SetBool(play, true);
        loader.StartCoroutine(loader.TimeoutWatchdog());
        // 52 frames of one second each move game time on by 52 seconds, so the watchdog's timeout
        // is reached.
        for (int i = 0; i < 52; i++)
        {
            UnityEngine.EngineLoop.Frame(1f);
        }
        Assert.False(loader.isDeployed);
        Assert.False(animator.GetBool(play));
        Assert.Equal(0f, loader.LoaderTransform.localScale.x);
        // Destroyed so that later tests in this process do not meet it.
        UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void TheGameClientPassesOnAnEventOutsideARoomAndClearingACachedEventKeepsTheDefaultOptions()
    {
        // An event that the server sends outside a room, such as a refreshed token on the master server.
        var client = new PhotonGameClient();
        PhotonEventArgs passed = null;
        client.PhotonEvent += (sender, e) => passed = e;
        // 223 is not a custom event code here, so the client passes it on with IsCustomEvent
        // false.
        client.OnEvent(new ExitGames.Client.Photon.EventData { Code = 223 });
        Assert.Equal(223, passed.EventCode);
        Assert.False(passed.IsCustomEvent);

        // Clearing cached events for actor 2 must not be done by changing the shared Default
        // options, which still have no caching and no target actors afterwards.
        client.ClearSpecificEventsCache((byte)CustomEventCodes.EndOfTurn, null, new[] { 2 });
        Assert.Equal(ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache, ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions.Default.CachingOption);
        Assert.Null(ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions.Default.TargetActors);
    }

    [Fact]
    public void APollUpdateNamingAGameNoLongerListedStillUpdatesTheGamesAfterIt()
    {
        var kept = new GameInfo(2) { Id = "kept-En-Random", GameType = GameTypes.Random };
        // GamesList is static and shared by every test in this process; it holds only the kept
        // game, and is emptied again below.
        GamesListManager.GamesList = new Dictionary<string, GameInfo> { { kept.Id, kept } };
        DataManager data = new UnityEngine.GameObject("DataManager").AddComponent<DataManager>();
        // The first entry names a game missing from the list; the update must not stop there.
        var updated = new Dictionary<string, object>
        {
            { "deleted-En-Random", new Dictionary<string, object> { { "s", (int)GameStates.Playing } } },
            { kept.Id, new Dictionary<string, object> { { "s", (int)GameStates.Playing } } }
        };
        // OnPolledData is private, so it is called by reflection with the updates under key "u".
        typeof(DataManager).GetMethod("OnPolledData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(data, new object[] { new Dictionary<string, object> { { "u", updated } }, true });
        UnityEngine.Object.Destroy(data.gameObject);
        GamesListManager.GamesList = new Dictionary<string, GameInfo>();
        // kept is still held here, so its state can be checked after the list is emptied.
        Assert.Equal(GameStates.Playing, kept.State);
    }

    /// <summary>From the game with b, a challenges b (b's profile, CHALLENGE, YES) and starts the challenge game.</summary>
    private static void Challenge(Player a, Player b)
    {
        Assert.Contains("panel: UserPanel", a.Show("click OpponentPlayer", "wait 2"));
        Assert.Contains("DO YOU WANT TO CHALLENGE", a.Show("click Challenge", "wait 2"));
        Assert.Contains("panel: WordukensSelectorPanel", a.Show("click YES", "wait 4"));
        Assert.Contains("OpponentPlayer/PlayerName: " + b.Name, a.Show("click StartGameButton", "wait 4"));
    }

    /// <summary>Plays rounds, a then b in each; at a round's start each sees the other's score of the rounds before.</summary>
    private static void PlayRounds(Player a, Player b, string language, int rounds)
    {
        for (int i = 0; i < rounds; i++)
        {
            // Play returns the show at the start of the player's turn, before its move.
            string atA = Play(a, language, 0);
            string atB = Play(b, language, 1);
            Assert.Equal(Value(atA, "RoundNumberText"), Value(atB, "RoundNumberText"));
            // Each player's own score must equal what the other player shows as the opponent's
            // score at their own turn.
            Assert.Equal(Value(atA, "ScoreText"), Value(atB, "OpponentScoreText"));
            Assert.Equal(Value(atB, "ScoreText"), Value(atA, "OpponentScoreText"));
        }
    }

    /// <summary>After both restart, each list shows the game ended with the same final scores, each from its side.</summary>
    private string CheckEndedGame(Player a, Player b)
    {
        // Both hosts restart first, so the ended game must come from what the server kept.
        a.Restart(this.server.Url);
        b.Restart(this.server.Url);
        string atA = a.WaitFor("EndedGamesContainer/"), atB = b.WaitFor("EndedGamesContainer/");
        string id = GameId(atA, "EndedGamesContainer");
        // A score such as "40 - 35" at a must read "35 - 40" at b: each side puts its own score
        // first.
        string[] scores = Value(atA, "GamesList/EndedGamesContainer/" + id + "/ScoreText").Split(" - ");
        Assert.Equal(scores[1] + " - " + scores[0], Value(atB, "GamesList/EndedGamesContainer/" + id + "/ScoreText"));
        return id;
    }

    private Player SignUp()
    {
        Player player = new Player(this.server.Url);
        string shown = player.Show("wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1", "type UserNameField " + player.Name,
            "type MailField " + player.Name + "@example.com", "type PasswordField secret1", "type PasswordVerifyField secret1", "click SubmitButton", "wait 5");
        Assert.StartsWith("panel: MainMenuPanel", shown);
        return player;
    }

    /// <summary>Starts a random game in the language: the first player creates it, the second is matched into it.</summary>
    private static void StartRandomGame(Player first, Player second, string language)
    {
        // English needs no toggle; "wait 0" takes its place in the commands.
        string[] start = { "click Random", "wait 1", language == "En" ? "wait 0" : "toggle " + language + "-PreGame", "click StartGameButton", "wait 4" };
        Assert.Contains("panel: InGamePanel", first.Show(start));
        // The second player is matched into the first player's game, so its show already names the
        // first as opponent.
        Assert.Contains("OpponentPlayer/PlayerName: " + first.Name, second.Show(start));
        first.WaitFor("OpponentPlayer/PlayerName: " + second.Name);
    }

    /// <summary>
    /// Per language, the word graph's nodes by index: Key is true when a word ends at the node,
    /// Value maps a letter to the next node's index. Filled once per language and shared by all
    /// tests, hence the lock.
    /// </summary>
    private static readonly Dictionary<string, List<KeyValuePair<bool, Dictionary<char, int>>>> Words = new Dictionary<string, List<KeyValuePair<bool, Dictionary<char, int>>>>();

    /// <summary>Paths of words of 3 letters or more on the shown grid, from the language's word graph (tiles touch, none twice).</summary>
    private static List<int[]> FindWords(string[] grid, string language)
    {
        lock (Words)
        {
            if (!Words.ContainsKey(language))
            {
                // Line index 2 of the file holds the comma-separated alphabet; nodes start at line
                // index 6, blank lines skipped, so node 0 is the root.
                string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "dictionary-bundle", language + ".txt"));
                string[] alphabet = lines[2].Split(',');
                Words[language] = lines.Skip(6).Where(l => l.Length > 0).Select(l =>
                {
                    string[] parts = l.Split(',', 3);
                    // Each child is "letter index|node index"; the letter is the first character
                    // of that alphabet entry.
                    Dictionary<char, int> children = (parts.Length > 2 ? parts[2] : string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split('|'))
                        .ToDictionary(c => alphabet[int.Parse(c[0])][0], c => int.Parse(c[1]));
                    return new KeyValuePair<bool, Dictionary<char, int>>(parts[0] == "1", children);
                }).ToList();
            }
        }
        List<KeyValuePair<bool, Dictionary<char, int>>> graph = Words[language];
        List<int[]> found = new List<int[]>();
        Action<List<int>, int> walk = null;
        walk = (path, node) =>
        {
            // The newest tile's text is followed letter by letter from the node; a letter with no
            // edge ends this path.
            foreach (char letter in grid[path[path.Count - 1]])
            {
                if (!graph[node].Value.TryGetValue(letter, out node))
                {
                    return;
                }
            }
            // A path counts only when a word ends at its node and it covers at least three tiles.
            if (graph[node].Key && path.Count >= 3)
            {
                found.Add(path.ToArray());
            }
            int last = path[path.Count - 1];
            // Tiles are numbered row by row in a 4×4 grid, so row is i/4 and column i%4; from tile
            // 5, the tiles 0, 1, 2, 4, 6, 8, 9 and 10 touch it. Paths stop growing at six tiles.
            for (int next = 0; next < 16 && path.Count < 6; next++)
            {
                if (!path.Contains(next) && Math.Abs(next % 4 - last % 4) <= 1 && Math.Abs(next / 4 - last / 4) <= 1)
                {
                    walk(new List<int>(path) { next }, node);
                }
            }
        };
        for (int i = 0; i < 16; i++)
        {
            walk(new List<int> { i }, 0);
        }
        // Shortest first, so pick 0 plays one of the shortest words found.
        return found.OrderBy(p => p.Length).ToList();
    }

    /// <summary>Waits for the player's turn and plays a word of the grid (the pick-th found); answers the show at the turn.</summary>
    private static string Play(Player player, string language, int pick)
    {
        // Up to 60 seconds' worth of retries, as the other player's move and a new round may come
        // first.
        string shown = player.WaitFor("PLAY!", 60);
        string[] grid = Grid(shown), before = null;
        // Read again until no tile is empty and two reads in a row agree, at most 20 more reads.
        for (int i = 0; i < 20 && (grid.Contains(null) || before == null || !grid.SequenceEqual(before)); i++)
        {
            before = grid;
            shown = player.WaitFor("PLAY!");
            grid = Grid(shown);
        }
        List<int[]> words = FindWords(grid, language);
        // A pick past the end takes the longest word found instead.
        int[] path = words[Math.Min(pick, words.Count - 1)];
        Assert.DoesNotContain("click:", player.Show("swipe " + string.Join(" ", path), "wait 1", "click ValidationButton", "wait 1", "click YES", "wait 1"));
        return shown;
    }

    /// <summary>The grid's letters as shown (null for an empty tile); a move still animating shows some tiles empty, so a turn is played once two shows agree.</summary>
    private static string[] Grid(string shown)
    {
        string[] grid = new string[16];
        foreach (Match m in Regex.Matches(shown, @"Tile-(\d+)/LetterText: (\S+)"))
        {
            grid[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
        }
        return grid;
    }

    private static string Value(string shown, string name)
    {
        // Only lines starting with two spaces then the exact name match; an absent name gives an
        // empty string.
        return Regex.Match(shown, "^  " + Regex.Escape(name) + ": (.*)$", RegexOptions.Multiline).Groups[1].Value;
    }

    private static string GameId(string shown, string container)
    {
        // The first row under that container of GamesList; empty when there is none, which the
        // callers check with NotEmpty.
        return Regex.Match(shown, "GamesList/" + container + "/([^/]+)/").Groups[1].Value;
    }
}
