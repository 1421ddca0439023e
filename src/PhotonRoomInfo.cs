/*
 * Adds nothing to RoomInfo; it passes the room name and property hashtable to the base
 * constructor.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonRoomInfo : RoomInfo
{
    public PhotonRoomInfo(string roomName, Hashtable roomProperties) : base(roomName, roomProperties)
    {
    }
}
