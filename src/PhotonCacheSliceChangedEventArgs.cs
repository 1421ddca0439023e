/*
 * Wraps a cache-slice-changed event from the game server, always marked as not the local player's
 * own.
 */
using ExitGames.Client.Photon;

public class PhotonCacheSliceChangedEventArgs : PhotonInGameEventArgs
{
    public PhotonCacheSliceChangedEventArgs(EventData eventData, string roomName)
        : base(eventData, roomName, false)
    {
    }
}
