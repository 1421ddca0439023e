/*
 * Applies full or partial room lists to the rooms view, keyed by room name. Entries flagged
 * RemovedFromList drop their shown item. Rooms already known are updated in place. New rooms get a
 * RoomObservableInfo that is added to both the dictionary and the view.
 */
using System.Collections.Generic;


public class RoomsListView : ListView
{
    private Dictionary<string, RoomObservableInfo> LobbyRoomsList;

    public void UpdateRoomsList(Dictionary<string,PhotonRoomInfo > roomsList)
    {
        // Rebuilt lazily here after OnDisable has cleared it.
        if (LobbyRoomsList.IsNull())
            LobbyRoomsList = new Dictionary<string, RoomObservableInfo>(roomsList.Count);

        foreach (string roomName in roomsList.Keys)
        {
            RoomObservableInfo removed;
            if (roomsList[roomName].RemovedFromList)
            {
                // A removed entry for a room that is not tracked is skipped without error.
                if (LobbyRoomsList.Remove(roomName, out removed))
                    RemoveItem(removed);
                continue;
            }
            if (LobbyRoomsList.ContainsKey(roomName))
            {
                LobbyRoomsList[roomName].Update(roomsList[roomName]);
                continue;
            }
            var roomObservableInfo = new RoomObservableInfo(roomsList[roomName]);
            LobbyRoomsList.Add(roomName,roomObservableInfo);
            AddItem(roomObservableInfo);
        }
    }

    protected override void OnDisable()
    {
        // Leaving the lobby drops its rooms: the next lobby's GameList lists them afresh.
        ItemsCollection = null;
        LobbyRoomsList = null;
    }
}
