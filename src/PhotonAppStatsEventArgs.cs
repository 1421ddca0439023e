/*
 * Copies the room count, players-in-rooms count and players-on-master count from an app statistics
 * event, always tagged as coming from the master server.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonAppStatsEventArgs : PhotonEventArgs
{
    public int RoomsCount;
    public int PlayersInRoomsCount;
    public int PlayersOnMasterCount;

    public PhotonAppStatsEventArgs(EventData eventData)
        : base(eventData, ServerConnection.MasterServer)
    {
        // Each value is unboxed with an int cast, so all three parameters must be present and hold
        // ints.
        RoomsCount = (int)eventData[ParameterCode.RoomCount];
        PlayersInRoomsCount = (int)eventData[ParameterCode.PeerCount];
        PlayersOnMasterCount = (int)eventData[ParameterCode.MasterPeerCount];
    }

    public override string ToString()
    {
        return string.Format("PlayersOnMasterCount={0} RoomsCount={1} PlayersInRoomsCount={2}", PlayersOnMasterCount, RoomsCount, PlayersInRoomsCount);
    }
}
