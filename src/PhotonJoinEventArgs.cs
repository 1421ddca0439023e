/*
 * Join event args with nothing beyond the in-game base fields.
 */
using ExitGames.Client.Photon;

public class PhotonJoinEventArgs : PhotonInGameEventArgs
{
    public PhotonJoinEventArgs(EventData eventData, string roomName, bool isOwnEvent)
        : base(eventData, roomName, isOwnEvent)
    {
    }
}
