// Friends, avatars, linked accounts and sharing: hosts signed up on one server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit makes a new instance of this class for every test, so each test gets its own server and
/// data folder from the field below, and the server is stopped and disposed again when Dispose runs
/// after the test.
/// </summary>
public class SocialTests : IDisposable
{
    private readonly ServerFixture server = new ServerFixture();

    public void Dispose()
    {
        server.Dispose();
    }

    /// <summary>
    /// Steps from the main menu into the profile editor, appended after a host's own steps by Run.
    /// </summary>
    private static readonly string[] ToEditProfile = { "click Profile", "wait 1", "click EditProfile", "wait 1" };

    /// <summary>A host that signs up as name in its first run; later runs start on the main menu.</summary>
    private HostProcess Player(string name, out string[] signUp)
    {
        // The script ends on the main menu after SubmitButton; every player gets the same
        // password, which the HTTP login below relies on for bob.
        signUp = new[] { "wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1", "type UserNameField " + name,
            "type MailField " + name + "@example.com", "type PasswordField secret1", "type PasswordVerifyField secret1", "click SubmitButton", "wait 4" };
        return new HostProcess();
    }

    private string Run(HostProcess host, params string[][] parts)
    {
        // The parts are concatenated in order into one script, so a call like Run(host, signUp,
        // ToEditProfile, more) runs all three back to back in one host run against this test's
        // server.
        return host.Run(server.Url, parts.SelectMany(p => p).ToArray());
    }

    /// <summary>What each `show` printed, in order.</summary>
    private static string[] Shows(string output)
    {
        // Splitting on the panel header and skipping the first piece drops whatever was printed
        // before the first show, so "log panel: A x panel: B" gives "A x" and "B".
        return output.Split("panel: ").Skip(1).ToArray();
    }

    private static string Picture(HostProcess host, bool image)
    {
        // The picture goes next to the host's data path, and host.Options must be set before the
        // Run that should pick it.
        string path = host.DataPath + "-picture.png";
        using (FileStream stream = File.Create(path))
        {
            // With image false the file stays empty, which is the invalid upload used by the
            // failed upload test.
            if (image)
            {
                // An 8 by 6 PNG from 144 RGB bytes, three per pixel.
                new ImageWriter().WritePng(new byte[8 * 6 * 3], 8, 6, ColorComponents.RedGreenBlue, stream);
            }
        }
        host.Options = new[] { "--picture", path };
        return path;
    }

    private JToken Call(HttpClient http, string method, string ticket, object body)
    {
        // Posts JSON straight to the server's client API and returns the response's data member;
        // the session ticket, when given, goes in the X-Authorization header.
        var request = new HttpRequestMessage(HttpMethod.Post, server.Url + "/Client/" + method);
        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        if (ticket != null)
        {
            request.Headers.Add("X-Authorization", ticket);
        }
        return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result)["data"];
    }

    [Fact]
    public void PlayersMeetAddAndRemoveAFriendAndSeeEachOthersPicture()
    {
        string[] aliceSignUp, bobSignUp;
        HostProcess alice = Player("alice", out aliceSignUp), bob = Player("bob", out bobSignUp);
        // The picture option is set before alice signs up, so her host has it for every later run.
        Picture(alice, true);
        Run(alice, aliceSignUp);
        Run(bob, bobSignUp);
        // They meet in a random game; each opens the other's profile from the game and adds a friend.
        Task<string> aliceMeets = Task.Run(() => Run(alice, new[] { "wait 4", "click Random", "wait 1", "click StartGameButton", "wait 15",
            "click OpponentPlayer", "wait 1", "show", "click FriendButton", "wait 2", "show", "back", "wait 1", "back", "wait 2",
            "click Friends", "wait 1", "show", "click bob", "wait 1", "click FriendButton", "wait 2", "back", "wait 1", "show", "back", "wait 1" },
            ToEditProfile, new[] { "click CameraCaptureButton", "wait 3", "show", "click SetDefaultProfilePictureButton", "wait 2", "show",
            "click GalleryPickerButton", "wait 3", "show" }));
        // Alice's run is on a worker task while bob's runs here, three seconds later, so both
        // hosts play at once; bob waits 6 s before opening his opponent where alice waits 15.
        Thread.Sleep(3000);
        string bobMeets = Run(bob, new[] { "wait 4", "click Random", "wait 1", "click StartGameButton", "wait 6",
            "click OpponentPlayer", "wait 1", "click FriendButton", "wait 2", "show" });
        // Alice's seven shows: 0 bob's profile before adding, 1 after adding, 2 her friends list,
        // 3 the list after she removed bob, then 4, 5 and 6 after camera, default and gallery.
        string[] shows = Shows(aliceMeets.Result);

        Assert.Contains("UserPanel", shows[0]);
        Assert.Contains("Player/PlayerName: bob", shows[0]);
        Assert.Contains("FriendButtonText: ADD AS A FRIEND", shows[0]);
        Assert.Contains("FriendButtonText: REMOVE FROM FRIENDS", shows[1]);
        Assert.Contains("FriendRow(Clone)/Player/PlayerName: bob", shows[2]);
        Assert.Contains("NO FRIENDS FOUND!", shows[3]);
        Assert.DoesNotContain("FriendRow", shows[3]);
        // Bob's only show comes after he pressed FriendButton on alice's profile, so it must offer
        // removal.
        Assert.Contains("Player/PlayerName: alice", bobMeets);
        Assert.Contains("FriendButtonText: REMOVE FROM FRIENDS", bobMeets);

        // Camera, then the default picture again, then the gallery.
        Assert.Contains("LocalProfilePictureHolder [image]: 512x512", shows[4]);
        // The button to reset to the default appears only while a custom picture is set: present
        // after camera, gone after the reset.
        Assert.Contains("SetDefaultProfilePictureButton", shows[4]);
        Assert.DoesNotContain("[image]", shows[5]);
        Assert.DoesNotContain("SetDefaultProfilePictureButton", shows[5]);
        Assert.Contains("LocalProfilePictureHolder [image]: 512x512", shows[6]);

        // Two shows: bob's friends list, then alice's profile opened from it.
        string[] bobLooks = { "wait 4", "click Friends", "wait 1", "show", "click alice", "wait 1", "show" };
        shows = Shows(Run(bob, bobLooks));
        // Bob sees the gallery picture alice set last, both in the list row and on her profile.
        Assert.Contains("FriendRow(Clone)/Player/PlayerAvatar [image]: 512x512", shows[0]);
        Assert.Contains("Player/PlayerAvatar [image]: 512x512", shows[1]);

        // Alice resets to the default picture in a run of her own before bob looks again.
        Run(alice, new[] { "wait 4" }, ToEditProfile, new[] { "click SetDefaultProfilePictureButton", "wait 2" });
        shows = Shows(Run(bob, bobLooks));
        Assert.Contains("Player/PlayerName: alice", shows[1]);
        Assert.DoesNotContain("[image]", shows[0] + shows[1]);

        // Bob removes alice on another device (a PlayFab client of its own); his list follows PlayFab's at the next start.
        using (var http = new HttpClient())
        {
            // A separate HTTP client logs in as bob to get the session ticket that authorizes the
            // next calls.
            string ticket = (string)Call(http, "LoginWithEmailAddress", null, new { TitleId = "x", Email = "bob@example.com", Password = "secret1" })["SessionTicket"];
            // The inner call runs first; the first entry in bob's friends list is alice, his only
            // friend.
            Call(http, "RemoveFriend", ticket, new { FriendPlayFabId = Call(http, "GetFriendsList", ticket, new { })["Friends"][0]["FriendPlayFabId"] });
        }
        // A fresh start of bob's host must follow the server's list and show none.
        string after = Run(bob, new[] { "wait 4", "click Friends", "wait 1", "show" });
        Assert.Contains("NO FRIENDS FOUND!", after);
        Assert.DoesNotContain("FriendRow", after);
    }

    [Fact]
    public void AFriendIsListedOnceWhenTheRefreshComesFirstAndAFailedAddDismissesTheLoader()
    {
        // The friends manager in this process, with the loader it shows and its list's rows.
        StandInSettings.ServerUrl = server.Url;
        // The scene stays inactive while its components are added and wired, so their Awake and
        // OnEnable run only after activation below, with the references already set.
        var scene = new GameObject("FriendsScene");
        scene.SetActive(false);
        scene.AddComponent<GameManager>();
        UIManager ui = scene.AddComponent<UIManager>();
        SceneKit.Set(ui, "startGameButton", SceneKit.Node("StartGameButton", scene, typeof(Button)).GetComponent<Button>());
        GameObject overlay = SceneKit.Node("OverlayLoader", scene, typeof(Canvas), typeof(OverlayScript));
        SceneKit.Node("MessageText", overlay, typeof(Text));
        SceneKit.Set(ui, "overlayLoader", overlay.GetComponent<OverlayScript>());
        scene.AddComponent<PoolManager>();
        scene.AddComponent<ProfileManager>();
        // The row template has no parent and is inactive, so it serves only as the list view's
        // item prefab.
        GameObject row = SceneKit.Node("FriendRow", (Transform)null, typeof(ListItem));
        row.SetActive(false);
        FriendsListView view = SceneKit.Node("FriendsListView", scene, typeof(FriendsListView)).GetComponent<FriendsListView>();
        SceneKit.Set(view, "itemPrefab", row);
        WCFriendsManager friends = scene.AddComponent<WCFriendsManager>();
        SceneKit.Set(friends, "friendsListView", view);
        scene.SetActive(true);
        try
        {
            string bob = null, alice = null;
            foreach (string name in new[] { "fbob", "falice" })
            {
                // The callback fills bob first and alice second; because Pump waits for each
                // registration before the next starts, fbob's id lands in bob.
                PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { TitleId = "x", Username = name, Email = name + "@example.com", Password = "secret1" },
                    r => { if (bob == null) bob = r.PlayFabId; else alice = r.PlayFabId; }, e => Assert.Fail(e.ErrorMessage));
                Pump(() => (name == "fbob" ? bob : alice) != null);
            }
            // An empty list to start from, so the rows afterwards come only from the add and the
            // refresh.
            friends.SoldaRoFriendsList = new List<string>();

            // Alice adds bob, and the periodic refresh lists him before the add's answer: one row.
            friends.AddFriend(bob);
            // The refresh's result is delivered by hand before the add's answer has been pumped,
            // which is the order under test.
            friends.OnFriendsList(new GetFriendsListResult { Friends = new List<FriendInfo> { new FriendInfo { FriendPlayFabId = bob, TitleDisplayName = "fbob" } } });
            Pump(() => !overlay.GetComponent<OverlayScript>().Deployed);
            // After both the refresh and the add's answer, bob is in the list exactly once and the
            // view holds one row.
            Assert.Equal(new[] { bob }, friends.SoldaRoFriendsList);
            Assert.Single(view.ItemsCollection);

            // Adding him again (as from a profile shown before another device added him) fails: the loader goes.
            friends.AddFriend(bob);
            Pump(() => !overlay.GetComponent<OverlayScript>().Deployed);
            Assert.False(overlay.GetComponent<OverlayScript>().Deployed);

            // A list holding an id twice is checked against the server's list and the check ends.
            friends.SoldaRoFriendsList.Add(bob);
            // Run on a worker task with a 10 s limit, so a check that never ends fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => friends.OnFriendsList(new GetFriendsListResult { Friends = new List<FriendInfo> { new FriendInfo { FriendPlayFabId = bob } } })).Wait(10000));
        }
        finally
        {
            // Destroy takes effect only after a frame, so one frame is run here to remove the
            // scene before the next test.
            UnityEngine.Object.Destroy(scene);
            EngineLoop.Frame(Program.FrameTime);
        }
    }

    /// <summary>Runs frames (about 10 s at most) until done.</summary>
    private static void Pump(Func<bool> done)
    {
        // At most 300 rounds of one frame and a 30 ms sleep; Pump returns quietly if done never
        // becomes true, so callers assert afterwards.
        for (int i = 0; i < 300 && !done(); i++)
        {
            EngineLoop.Frame(Program.FrameTime);
            Thread.Sleep(30);
        }
    }

    [Fact]
    public void AFailedUploadKeepsThePictureAndSetsNoAvatar()
    {
        string[] signUp;
        HostProcess carol = Player("carol", out signUp);
        Picture(carol, false);
        // The empty picture file makes the gallery upload fail.
        string output = Run(carol, signUp, ToEditProfile, new[] { "click GalleryPickerButton", "wait 3", "show" });

        Assert.Contains("Error while uploading avatar with error message Invalid image file", carol.Errors);
        Assert.DoesNotContain("SetDefaultProfilePictureButton", Shows(output).Last());
        // Exactly one PNG is left in carol's data folder.
        Assert.Single(Directory.GetFiles(carol.DataPath, "*.png"));
    }

    [Fact]
    public void SharingAResultPrintsItsTextAndScreenshotAndAnInvitation()
    {
        string[] signUp;
        HostProcess erin = Player("erin", out signUp);
        string output = Run(erin, signUp, new[] { "click Practice", "wait 1", "click StartGameButton", "wait 3", "back", "wait 2",
            "hold SOLDARO 1", "click YES", "wait 2", "click LOST", "wait 2", "click ShareButton", "wait 2", "click MainMenu", "wait 1",
            "click Friends", "wait 1", "click InviteFriends", "wait 1" });

        Assert.Contains("[share] text: I've just lost a SOLDARO game against SOLDARO! Play now. https://", output);
        // Single requires exactly one file line; 14 is the length of the "[share] file: " prefix,
        // and Trim drops a trailing carriage return.
        string screenshot = output.Split('\n').Single(line => line.StartsWith("[share] file: ")).Substring(14).Trim();
        // The screenshot is written under erin's own data path.
        Assert.StartsWith(erin.DataPath, screenshot);
        Assert.EndsWith("GameOverScreenShot.jpg", screenshot);
        Assert.True(File.Exists(screenshot));
        Assert.Contains("[share] subject: Invite Friends", output);
        Assert.Contains("[share] text: Join me and play SOLDARO! https://", output);
    }

    [Fact]
    public void LinkingFacebookOrGoogleShowsTheRefusal()
    {
        string[] signUp;
        HostProcess dave = Player("dave", out signUp);
        string output = Run(dave, signUp, ToEditProfile, new[] { "click LinkOrUnlinkFacebookButton", "wait 1", "click LinkOrUnlinkGoogleButton",
            "wait 1", "show" });

        Assert.Contains("Facebook login failed or cancelled: User cancelled login: Facebook sign-in is not available", dave.Errors);
        Assert.Contains("Google sign-in is not available", dave.Errors);
        // Both buttons still offer linking after the refusals, so neither account got linked.
        Assert.Contains("LinkOrUnlinkFacebookButton/Label: LINK FACEBOOK", output);
        Assert.Contains("LinkOrUnlinkGoogleButton/Label: LINK GOOGLE", output);
        Assert.DoesNotContain("SetFacebookProfilePictureButton", output);
    }
}
