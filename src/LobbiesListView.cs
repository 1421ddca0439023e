/*
 * Keeps the on-screen lobby list in step with the lobby statistics the server sends. Each lobby is
 * keyed as "Name(Type)", the same string LobbyInfo builds as its Id. A known key only has its
 * counts refreshed, which raises change notifications for the item already shown. An unknown key
 * gets a new LobbyInfo, added to both the dictionary and the view.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

public class LobbiesListView : ListView
{
    public Dictionary<string, LobbyInfo> LobbiesListInfos;

    public void UpdateLobbiesList(List<TypedLobbyInfo> lobbyStats)
    {
        // Created on the first call and sized to that batch; later calls reuse it, so existing
        // items keep their identity and are updated in place.
        if (LobbiesListInfos.IsNull())
        LobbiesListInfos = new Dictionary<string, LobbyInfo>(lobbyStats.Count);
        for (int i = 0; i < lobbyStats.Count; i++)
        {
            var id = string.Format("{0}({1})", lobbyStats[i].Name.Stringify(), lobbyStats[i].Type.Stringify());
            if (LobbiesListInfos.ContainsKey(id))
            {
                LobbiesListInfos[id].PlayerCount = lobbyStats[i].PlayerCount;
                LobbiesListInfos[id].RoomCount = lobbyStats[i].RoomCount;
                continue;
            }
            var lobbyInfo = new LobbyInfo(lobbyStats[i]);
            LobbiesListInfos.Add(id, lobbyInfo);
            AddItem(lobbyInfo);
        }

    }

   

}
