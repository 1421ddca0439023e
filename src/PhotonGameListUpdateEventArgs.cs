/*
 * Parses a game-list update the same way as a full list; only the type differs.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonGameListUpdateEventArgs : PhotonGameListEventArgs
{
    public PhotonGameListUpdateEventArgs(EventData eventData)
        : base(eventData)
    {
    }
}
