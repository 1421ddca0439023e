// The monitor tool's scene: MonitorClient and MonitorUI with the lobbies and rooms lists, built in
// code as Unity's scene file would hold it. The account's fields come from the host's options.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;

public static class MonitorScene
{
    public static void Build(string titleId, string email, string password)
    {
        // The inactive Prefabs root holds the item templates that are handed to the list views as
        // itemPrefab.
        GameObject prefabs = Node("Prefabs", (Transform)null);
        prefabs.SetActive(false);
        GameObject lobby = Node("LobbyItem", prefabs, typeof(Image), typeof(Button), typeof(LobbyItem));
        Node("LobbyText", lobby, typeof(Text));
        LobbyItem lobbyItem = lobby.GetComponent<LobbyItem>();
        Button lobbyButton = lobby.GetComponent<Button>();
        // This reference is set before Wire runs, and Wire only fills references left empty, so
        // this one is kept.
        Set(lobbyItem, "lobbyButton", lobbyButton);
        lobbyButton.onClick.AddListener(lobbyItem.JoinLobby);
        GameObject room = Node("RoomItem", prefabs, typeof(RoomItem));
        Node("RoomText", room, typeof(Text));

        GameObject root = Node("Monitor", (Transform)null);
        // Root stays inactive while it is built and wired, and is switched on only at the end,
        // once every field is set.
        root.SetActive(false);
        Node("EventSystem", root, typeof(EventSystem));
        Node("PoolManager", root, typeof(PoolManager));
        GameObject ui = Node("MonitorUI", root, typeof(Canvas), typeof(MonitorUI));
        Node("AppStatsText", ui, typeof(Text));
        GameObject lobbies = Node("LobbiesListView", ui, typeof(LobbiesListView));
        Set(lobbies.GetComponent<LobbiesListView>(), "itemPrefab", lobby);
        Node("Content", lobbies);
        GameObject rooms = Node("RoomsListView", ui, typeof(RoomsListView));
        Set(rooms.GetComponent<RoomsListView>(), "itemPrefab", room);
        Node("Content", rooms);
        // The rooms list starts hidden; only the lobbies list shows first.
        rooms.SetActive(false);
        GameObject action = Node("ActionButton", ui, typeof(Image), typeof(Button));
        Node("ButtonText", action, typeof(Text));
        MonitorClient client = Node("MonitorClient", root, typeof(MonitorClient)).GetComponent<MonitorClient>();
        // A null option leaves the component's own value for that field.
        if (titleId != null) Set(client, "titleId", titleId);
        if (email != null) Set(client, "monitorEmail", email);
        if (password != null) Set(client, "monitorPwd", password);
        // Fills the serialized references still empty across both trees, and adds child objects
        // for those it cannot find.
        Wire(new List<GameObject> { prefabs, root });
        root.SetActive(true);
    }
}
