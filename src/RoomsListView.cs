using System.Collections.Generic;


public class RoomsListView : ListView
{
    private Dictionary<string, RoomObservableInfo> LobbyRoomsList;

    public void UpdateRoomsList(Dictionary<string,PhotonRoomInfo > roomsList)
    {
        // Rooms are only added, never removed, when they vanish from the list.
        if (LobbyRoomsList.IsNull())
            LobbyRoomsList = new Dictionary<string, RoomObservableInfo>(roomsList.Count);

        foreach (string roomName in roomsList.Keys)
        {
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
}
