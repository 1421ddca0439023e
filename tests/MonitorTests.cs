// The monitor tool: app and lobby statistics with a game host in a random game, join and
// leave a lobby; the rooms list of a lobby as rooms come and go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so each test gets a fresh ServerFixture, which
/// Dispose releases.
/// </summary>
public class MonitorTests : IDisposable
{
    private readonly ServerFixture server = new ServerFixture();

    public void Dispose()
    {
        server.Dispose();
    }

    /// <summary>
    /// Returns the HostProcess so its data folder, where this sign-up took place, can be started
    /// again by a later Run.
    /// </summary>
    private HostProcess SignUp(string name)
    {
        var host = new HostProcess();
        host.Run(server.Url, "wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1", "type UserNameField " + name,
            "type MailField " + name + "@mail.example", "type PasswordField secret123", "type PasswordVerifyField secret123",
            "click SubmitButton", "wait 4");
        return host;
    }

    [Fact]
    public async Task MonitorShowsARandomGameAndJoinsAndLeavesALobby()
    {
        // The two sign-ups run side by side; the monitor account's email and password are passed
        // later through the --monitor options.
        Task<HostProcess> signingUp = Task.Run(() => SignUp("monitor"));
        HostProcess player = SignUp("player");
        await signingUp;
        // These options follow --data and --seed on the host's command line.
        var monitor = new HostProcess { Options = new[] { "--monitor", "--monitor-email", "monitor@mail.example", "--monitor-password", "secret123" } };

        // The player's game runs alongside the monitor: about 6 s of waits before StartGameButton,
        // while the monitor waits 14 s before its first show, so the random game should exist by
        // then.
        Task<string> game = Task.Run(() => player.Run(server.Url, "wait 4", "click Random", "wait 2", "click StartGameButton", "wait 22", "show"));
        // Splitting on "panel: MonitorUI" gives one entry before the first show plus one for each
        // of the three shows, hence the 4 checked below.
        string[] views = monitor.Run(server.Url, "wait 14", "show", "click LobbyItem(Clone)", "wait 2", "show", "click ActionButton", "wait 2", "show")
            .Split("panel: MonitorUI");

        Assert.StartsWith("panel: InGamePanel", await game);
        Assert.Equal(4, views.Length);
        // One player out of a room and one in it, with the single room of the random game.
        Assert.Contains("AppStatsText: Players#(out=1;in=1),Rooms#=1", views[1]);
        Assert.Contains("LobbyText: soldaro_En_Random_1.0(AsyncRandomLobby) / players#=1 / rooms#=1", views[1]);
        Assert.Contains("LobbyText: (Default)", views[1]);
        Assert.Contains("ButtonText: ReturnToLobbiesList", views[2]);
        Assert.DoesNotContain("LobbyItem", views[2]);
        Assert.Contains("ButtonText: Refresh", views[3]);
        Assert.Contains("LobbyText: soldaro_En_Random_1.0(AsyncRandomLobby) / players#=1 / rooms#=1", views[3]);
    }

    [Fact]
    public void RoomsLeaveTheListWhenRemovedOrWhenTheLobbyIsLeft()
    {
        // The room prefab is kept inactive, with its roomText field set to a child Text. A
        // PoolManager is added to the scene alongside the list view.
        GameObject prefab = SceneKit.Node("RoomItem", (Transform)null, typeof(RoomItem));
        prefab.SetActive(false);
        SceneKit.Set(prefab.GetComponent<RoomItem>(), "roomText", SceneKit.Node("RoomText", prefab, typeof(Text)).GetComponent<Text>());
        SceneKit.Node("PoolManager", (Transform)null, typeof(PoolManager));
        RoomsListView view = SceneKit.Node("RoomsListView", (Transform)null, typeof(RoomsListView)).GetComponent<RoomsListView>();
        SceneKit.Set(view, "itemPrefab", prefab);

        view.UpdateRoomsList(Rooms("A", false, "B", false));
        // A and C arrive marked removed, and D is new. A leaves the list, C is never added, and B
        // and D remain in that order.
        view.UpdateRoomsList(Rooms("A", true, "C", true, "D", false));

        Assert.Equal(new[] { "B", "D" }, view.GetComponentsInChildren<Text>().Select(t => t.text));

        // Deactivating and reactivating the view counts as leaving the lobby: B and D go, and only
        // E from the next update is listed.
        view.gameObject.SetActive(false);
        view.gameObject.SetActive(true);
        view.UpdateRoomsList(Rooms("E", false));
        Assert.Equal(new[] { "E" }, view.GetComponentsInChildren<Text>().Select(t => t.text));
    }

    /// <summary>
    /// Takes name and removed-flag pairs. An odd count fails at nameAndRemoved[i + 1], and a
    /// repeated name makes Dictionary.Add throw.
    /// </summary>
    private static Dictionary<string, PhotonRoomInfo> Rooms(params object[] nameAndRemoved)
    {
        var rooms = new Dictionary<string, PhotonRoomInfo>();
        for (int i = 0; i < nameAndRemoved.Length; i += 2)
        {
            var properties = new Hashtable();
            properties[GamePropertyKey.Removed] = nameAndRemoved[i + 1];
            rooms.Add((string)nameAndRemoved[i], new PhotonRoomInfo((string)nameAndRemoved[i], properties));
        }
        return rooms;
    }
}
