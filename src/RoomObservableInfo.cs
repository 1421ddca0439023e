/// <summary>
/// Observable item for the rooms list, holding the room name copied from a PhotonRoomInfo when
/// constructed.
/// </summary>
public class RoomObservableInfo : ObservableInfo
{
    public string Name;
    public RoomObservableInfo(PhotonRoomInfo roomInfo)
    {
        Name = roomInfo.Name;
    }

    public void Update(PhotonRoomInfo roomInfo)
    {
    }
}
