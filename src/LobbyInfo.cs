/*
 * Observable model of one lobby's statistics for the lobby list. Name and Type are copied once.
 * The two counts go through properties that raise a change notification only when the value
 * actually differs, so repeated identical stats cause no UI refresh.
 */
using ExitGames.Client.Photon.LoadBalancing;

public class LobbyInfo : ObservableInfo
{
    
    private int playerCount;

    private int roomCount;

    public string Name;
    public LobbyType Type;
    public string  Id;


    public LobbyInfo(TypedLobbyInfo lobbyInfo)
    {
        Name = lobbyInfo.Name;
        Type = lobbyInfo.Type;
        // Built in the same "Name(Type)" format that LobbiesListView uses as its dictionary key,
        // so Id equals that key.
        Id = string.Format("{0}({1})",Name.Stringify(),Type.Stringify());
        RoomCount = lobbyInfo.RoomCount;
        PlayerCount = lobbyInfo.PlayerCount;
    }

    public int PlayerCount
    {
        get { return playerCount; }
        set
        {
            if (playerCount != value)
            {
                playerCount = value;
                // Listeners receive this key string; LobbyItem ignores the key and redraws its
                // whole text on any change.
                OnPropertyChanged("PLAYER_COUNT");
            }
        }
    }

    public int RoomCount
    {
        get { return roomCount; }
        set
        {
            if (roomCount != value)
            {
                roomCount = value;
                OnPropertyChanged("ROOM_COUNT");
            }
        }
    }
}
