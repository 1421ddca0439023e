// Accounts: sign-up checks, sign-in, password reset, a later start, log out,
// settings kept per player, own profile with statistics, the displayed name, email and password
// added to an account, and the connection-lost dialog with the reconnect.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using Xunit;

/// <summary>
/// xUnit shares one ServerFixture across every test in this class, so players made by one test stay
/// in its store for the others; this is why each test here uses names of its own.
/// </summary>
public class AccountTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;

    public AccountTests(ServerFixture server)
    {
        this.server = server;
    }

    /// <summary>
    /// Resolves PlayFabApi from the app's services and hands back its Store; every caller in this
    /// class takes a lock on the returned object around its reads and writes.
    /// </summary>
    private static PlayFabStore Store(ServerFixture server)
    {
        return server.App.Services.GetRequiredService<PlayFabApi>().Store;
    }

    /// <summary>A player the server holds, with the password secret12 (no email nor password for a device account).</summary>
    private static PlayerRecord NewPlayer(ServerFixture server, string name)
    {
        PlayFabStore store = Store(server);
        lock (store)
        {
            PlayerRecord player = store.NewPlayer(name == null ? "Android" : "Organic");
            if (name != null)
            {
                player.Username = player.DisplayName = name;
                player.Email = name + "@mail.example";
                player.SetPassword("secret12");
            }
            store.Save();
            return player;
        }
    }

    /// <summary>
    /// A phone on which the player signed in before: its device id linked to the account and kept in
    /// its PlayerPrefs with the tutorial seen, so a start logs in with the device id.
    /// </summary>
    private static HostProcess Device(ServerFixture server, PlayerRecord player)
    {
        // Each new HostProcess gets a fresh temp folder, which must exist before the two files
        // below are written into it.
        var host = new HostProcess();
        Directory.CreateDirectory(host.DataPath);
        // For a PlayFabId X the file holds device-X, the same string stored as AndroidDeviceId
        // below; the two must match for the start to find the account.
        File.WriteAllText(Path.Combine(host.DataPath, "device-id"), "device-" + player.PlayFabId);
        File.WriteAllText(Path.Combine(host.DataPath, "PlayerPrefs.json"),
            "{\"ints\":{\"TutorialSeen\":1},\"strings\":{\"CachedPlayFabId\":\"" + player.PlayFabId + "\"}}");
        // The link is stored under the lock and saved before the host is returned, so it is in the
        // store before any Run starts the process.
        lock (Store(server))
        {
            player.AndroidDeviceId = "device-" + player.PlayFabId;
            Store(server).Save();
        }
        return host;
    }

    /// <summary>What each `show` printed, in order.</summary>
    private static string[] Shows(string output)
    {
        // Splitting on "panel: " also drops that prefix, so later asserts use
        // StartsWith("MainMenuPanel") rather than "panel: MainMenuPanel". Any text printed before
        // the first show would become entry 0 and shift every index.
        return output.Split(new[] { "panel: " }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void SignUpShowsEachCheckInTheBubbleThenOpensTheMenuAndALaterStartGoesThere()
    {
        NewPlayer(this.server, "occupied");
        var host = new HostProcess();
        // Each show checks one fault in turn: username "ab" has 2 characters (minimum 3),
        // "signer@mail" is not accepted as an email, "abc" has 3 characters (minimum 6), secret13
        // does not match secret12, and the occupied email is refused on submit. The last show
        // follows the corrected email and a submit.
        string[] shows = Shows(host.Run(this.server.Url, "wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1",
            "type UserNameField ab", "type MailField ab@mail.example", "type PasswordField secret12", "type PasswordVerifyField secret12", "show",
            "type UserNameField signer", "type MailField signer@mail", "show",
            "type MailField signer@mail.example", "type PasswordField abc", "type PasswordVerifyField abc", "show",
            "type PasswordField secret12", "type PasswordVerifyField secret13", "show",
            "type MailField occupied@mail.example", "type PasswordVerifyField secret12", "click SubmitButton", "wait 1", "show",
            "type MailField signer@mail.example", "click SubmitButton", "wait 3", "show"));
        Assert.Contains("Bubble/BubbleText: The username should contain between 3 and 20 characters.", shows[0]);
        Assert.Contains("Bubble/BubbleText: The email address appears to be not valid. Please enter a valid one.", shows[1]);
        Assert.Contains("Bubble/BubbleText: The password require a minimum of 6 characters.", shows[2]);
        Assert.Contains("Bubble/BubbleText: Password verification does not match your initial password.", shows[3]);
        // While the verification does not match, the submit button stays inactive.
        Assert.Contains("SubmitButton [button] (inactive)", shows[3]);
        Assert.Contains("Bubble/BubbleText: There is already an account using that email address.", shows[4]);
        Assert.StartsWith("MainMenuPanel", shows[5]);
        // The account exists in the store under the email typed last, not under the earlier
        // invalid or occupied ones.
        lock (Store(this.server))
        {
            Assert.Equal("signer@mail.example", Store(this.server).ByUsername("signer").Email);
        }

        // A second Run on the same HostProcess reuses its DataPath, so the start goes to the main
        // menu with no sign-in. The assert reads the raw output, so the main menu must be the
        // first thing shown.
        Assert.StartsWith("panel: MainMenuPanel", host.Run(this.server.Url, "wait 5", "show"));
    }

    [Fact]
    public void SignInAfterAResetAndAWrongPasswordThenSettingsAreKeptPerPlayerAcrossLogOutAndRestarts()
    {
        // Both players get the password secret12, which the second Run uses to sign in as other.
        PlayerRecord first = NewPlayer(this.server, "keeper"), second = NewPlayer(this.server, "other");
        var host = new HostProcess();
        // The run first requests a reset for keeper, goes back, fails once with wrongpw1, then
        // signs in with secret12. It ends by toggling sound, notifications and the French setting,
        // so the next run can check that they were kept.
        string[] shows = Shows(host.Run(this.server.Url, "wait 3", "click SkipButton", "wait 1", "click SignIn", "wait 1",
            "click ForgotPassword", "wait 1", "type MailField keeper@mail.example", "click SubmitButton", "wait 1", "back", "wait 1",
            "type MailField keeper@mail.example", "type PasswordField wrongpw1", "click SubmitButton", "wait 1", "show",
            "type PasswordField secret12", "click SubmitButton", "wait 3", "show",
            "click Settings", "wait 1", "toggle Sound", "toggle Notifications", "toggle Fr-Settings", "wait 1"));
        lock (Store(this.server))
        {
            // The reset request must be recorded in the store for the first player.
            Assert.Contains(Store(this.server).RecoveryEmails, r => r.PlayFabId == first.PlayFabId);
        }
        Assert.Contains("Bubble/BubbleText: Invalid password. Please check your credentials", shows[0]);
        Assert.StartsWith("MainMenuPanel", shows[1]);

        // The same device starts again: the first show is the settings toggled in the previous
        // run, then the log-out dialog, then the sign-in screen after LOGOUT is confirmed, and
        // finally other signs in.
        shows = Shows(host.Run(this.server.Url, "wait 5", "click Settings", "wait 1", "show", "click LogOut", "wait 1", "show",
            "click LOGOUT", "wait 2", "show", "click SignIn", "wait 1", "type MailField other@mail.example",
            "type PasswordField secret12", "click SubmitButton", "wait 3"));
        // These are the values left by the previous run's three toggles: French on, and so English
        // off, with sound and notifications off.
        foreach (string line in new[] { "Fr-Settings [toggle]: on", "En-Settings [toggle]: off", "Sound/Label: SOUND OFF", "Notifications/Label: NOTIFICATIONS OFF" })
        {
            Assert.Contains(line, shows[0]);
        }
        Assert.Contains("ContentText: ARE YOU SURE YOU WANT TO LOG OUT?", shows[1]);
        Assert.StartsWith("AuthPanel", shows[2]);

        // The next start signs the second player in (the device went over to that account), with its own settings.
        string output = host.Run(this.server.Url, "wait 5", "click Settings", "wait 1", "show", "back", "wait 1", "click Profile", "wait 1", "show");
        // The second player shows the opposite of the first player's settings, and PlayerName
        // proves which account the start signed in.
        foreach (string line in new[] { "En-Settings [toggle]: on", "Fr-Settings [toggle]: off", "Sound/Label: SOUND ON", "Notifications/Label: NOTIFICATIONS ON", "PlayerName: other" })
        {
            Assert.Contains(line, output);
        }
    }

    [Fact]
    public void TheOwnProfileShowsTheStatisticsAndTheDisplayedNameChanges()
    {
        // Takenname exists only so that choosing it as a displayed name is refused.
        PlayerRecord player = NewPlayer(this.server, "scorer");
        NewPlayer(this.server, "Takenname");
        lock (Store(this.server))
        {
            // Statistics and public user data are written straight into the record, under the
            // lock, before the device starts.
            foreach (var stat in new[] { ("HiScoreGame", 120), ("HiScoreMove", 42), ("AvgScoreMove", 14), ("AvgLengthMove", 5), ("HiMultiplier", 3) })
            {
                player.Statistics[stat.Item1] = stat.Item2;
            }
            player.UserData["LongestWord"] = new DataRecord { Value = "QUIZZES", Permission = "Public" };
            player.UserData["HiScoreMoveWord"] = new DataRecord { Value = "QUIZ", Permission = "Public" };
        }
        // Device() lets the start sign in with the device id, without typing credentials. The
        // first show is the profile, the second follows the refused name, and the third comes
        // after Champion is accepted and the panel is left.
        string[] shows = Shows(Device(this.server, player).Run(this.server.Url, "wait 5", "click Profile", "wait 1", "show",
            "click EditProfile", "wait 1", "click EditDisplayName", "wait 1", "type DisplayNameField Takenname", "click SubmitButton", "wait 1", "show",
            "type DisplayNameField Champion", "click SubmitButton",
            "wait 2", "back", "wait 1", "show"));
        // HiScoreWord joins HiScoreMoveWord with HiScoreMove, giving "QUIZ (42)". BestAvgLength
        // and BestAvgScore come from AvgLengthMove (5) and AvgScoreMove (14).
        foreach (string line in new[] { "Player/PlayerName: scorer", "LongestWord: QUIZZES", "HiScoreWord: QUIZ (42)", "HiScoreGame: 120",
            "BestAvgLength: 5", "BestAvgScore: 14", "HiMultiplier: 3" })
        {
            Assert.Contains(line, shows[0]);
        }
        Assert.Contains("Bubble/BubbleText: The displayed name you chose appears to be taken.", shows[1]);
        Assert.StartsWith("ProfilePanel", shows[2]);
        Assert.Contains("Player/PlayerName: Champion", shows[2]);
        // This reads the record NewPlayer returned, so the check relies on the store changing that
        // same object.
        lock (Store(this.server))
        {
            Assert.Equal("Champion", player.DisplayName);
        }
    }

    /// <summary>
    /// An account without email: the game makes one only by a Facebook sign-in (refused by its
    /// stand-in), so it is made here as a device login with account creation would.
    /// </summary>
    [Fact]
    public void ADeviceAccountGetsAnEmailAndAPassword()
    {
        // A null name leaves the account without a username, email or password.
        PlayerRecord player = NewPlayer(this.server, null);
        string[] shows = Shows(Device(this.server, player).Run(this.server.Url, "wait 5", "click Profile", "wait 1", "click EditProfile", "wait 1",
            "show", "click EditLoginButton", "wait 1", "type UserNameField linked", "type MailField linked@mail.example",
            "type PasswordField secret34", "type PasswordVerifyField secret34", "click SubmitButton", "wait 2", "show"));
        // Before the link the edit panel offers EditLoginButton; once email and password are
        // added, the panel comes back without it.
        Assert.Contains("EditLoginButton [button]", shows[0]);
        Assert.StartsWith("ProfileEditPanel", shows[1]);
        Assert.DoesNotContain("EditLoginButton", shows[1]);
        lock (Store(this.server))
        {
            Assert.Equal("linked@mail.example", player.Email);
            // The stored password must accept the one typed twice in the form.
            Assert.True(player.CheckPassword("secret34"));
        }
    }

    [Fact]
    public void ASettingAssignedWhileItsToggleIsInactiveShowsOnceTheToggleIsActivated()
    {
        // This test runs in the test process itself. The toggle is built inactive, and the
        // component's isOn is set true, then the script's IsOn set false, while it is still
        // inactive.
        var sound = SceneKit.Node("Sound-Test", (UnityEngine.Transform)null, typeof(UnityEngine.UI.Toggle), typeof(UnityEngine.Animator));
        sound.SetActive(false);
        sound.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        UnityEngine.UI.Text label = SceneKit.Node("Label", sound, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        label.text = "SOUND";
        var toggle = sound.AddComponent<CheckToggleScript>();
        // Assigns the script's iconImage field by name, to a child image of the node.
        SceneKit.Set(toggle, "iconImage", SceneKit.Node("IconImage", sound, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
        toggle.IsOn = false;
        sound.SetActive(true);
        // One frame of 1/30 s after activation must be enough for the label to read "SOUND OFF"
        // and for the component's isOn to follow the false value.
        UnityEngine.EngineLoop.Frame(1f / 30f);
        Assert.Equal("SOUND OFF", label.text);
        Assert.False(sound.GetComponent<UnityEngine.UI.Toggle>().isOn);
        UnityEngine.Object.Destroy(sound);
    }

    [Fact]
    public void TheWaitOverlayShownAgainRightAfterItsDismissalKeepsItsWholeTimeout()
    {
        // The overlay is built inactive with a Message child before OverlayScript is added, then
        // activated.
        var overlay = SceneKit.Node("OverlayLoader-Test", (UnityEngine.Transform)null, typeof(UnityEngine.Canvas));
        overlay.SetActive(false);
        SceneKit.Node("Message", overlay, typeof(UnityEngine.UI.Text));
        OverlayScript script = overlay.AddComponent<OverlayScript>();
        overlay.SetActive(true);
        // The first display gets a 10 s timeout, one 1 s frame passes, then it is dismissed and
        // shown again with 10 s.
        script.Display("SIGNING IN", 10f);
        UnityEngine.EngineLoop.Frame(1f);
        script.Dismiss();
        script.Display("SIGNING IN", 10f);
        // Seven more 1 s frames: 7 s after the second display, below its 10 s, so it must still be
        // deployed.
        for (int i = 0; i < 7; i++)
        {
            UnityEngine.EngineLoop.Frame(1f);
        }
        Assert.True(script.Deployed);
        script.Dismiss();
        UnityEngine.Object.Destroy(overlay);
    }

    [Fact]
    public void ThePlayButtonTellsOfTheLostConnectionAndTheGameReconnectsWhenTheServerIsBack()
    {
        // A server of its own, because this test stops it, and the class's shared fixture must
        // stay up for the other tests.
        using (var own = new ServerFixture())
        {
            PlayerRecord player = NewPlayer(own, "roamer");
            HostProcess device = Device(own, player);
            // Start leaves standard input open, so commands can be typed as the game goes.
            using (Process host = device.Start(own.Url))
            {
                host.StandardInput.WriteLine("wait 3");
                // Polls up to 200 times every 100 ms, about 20 s, until the server has stored a
                // Photon token for this player.
                for (int i = 0; i < 200 && player.PhotonToken == null; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(1000);
                // Stopping this app takes the server away while the host is still running.
                own.App.StopAsync().Wait();
                // Photon drops at once and the watchdog checks: the PLAY of a random game then opens the dialog.
                foreach (string command in new[] { "wait 7", "click Random", "wait 1", "click StartGameButton", "wait 1", "show" })
                {
                    host.StandardInput.WriteLine(command);
                }
                var lost = new StringBuilder();
                // Collects output lines until one contains ContentText or the output ends. Append
                // never returns null, so that part of the condition only records each line.
                Task reading = Task.Run(() =>
                {
                    string line;
                    while ((line = host.StandardOutput.ReadLine()) != null && lost.Append(line + "\n") != null && !line.Contains("ContentText"))
                    {
                    }
                });
                // Waits up to 60 s; on a timeout the collected output becomes the failure message.
                Assert.True(reading.Wait(60000), lost.ToString());
                Assert.Contains("DialogTitle: CONNECTION LOST", lost.ToString());

                // The server back on its port: the watchdog sees it, Photon connects again and PLAY joins a game.
                WebApplication again = StandInServer.Server.Start(new Uri(own.Url).Port, own.DataPath);
                try
                {
                    // OK closes the dialog, and quit ends the host, so that ReadToEnd below can
                    // return.
                    foreach (string command in new[] { "click OK", "wait 8", "click StartGameButton", "wait 3", "show", "quit" })
                    {
                        host.StandardInput.WriteLine(command);
                    }
                    string back = host.StandardOutput.ReadToEnd();
                    host.WaitForExit(30000);
                    Assert.Contains("panel: InGamePanel", back);
                }
                finally
                {
                    // Stops the restarted server even when an assert above fails.
                    again.StopAsync().Wait();
                }
            }
        }
    }
}
