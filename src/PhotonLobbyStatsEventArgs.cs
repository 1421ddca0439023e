/*
 * Turns the parallel lobby name, type, player-count and room-count arrays of a lobby statistics
 * event into one TypedLobbyInfo per name, tagged as coming from the master server.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonLobbyStatsEventArgs : PhotonEventArgs
{
    public List<TypedLobbyInfo> LobbyStatistics;

    public PhotonLobbyStatsEventArgs(EventData eventData) : base(eventData, ServerConnection.MasterServer)
    {
        string[] names = (string[])eventData[ParameterCode.LobbyName];
        byte[] lobbytype = (byte[])eventData[ParameterCode.LobbyType];
        int[] peercounts = (int[])eventData[ParameterCode.PeerCount];
        int[] roomcounts = (int[])eventData[ParameterCode.RoomCount];

        // Unlike GetLobbyStatsResponse, no lengths are checked here: names sets the count, and the
        // other three arrays must hold at least as many entries, so three names need three types,
        // three player counts and three room counts.
        this.LobbyStatistics = new List<TypedLobbyInfo>(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            TypedLobbyInfo info = new TypedLobbyInfo();
            info.Name = names[i];
            info.Type = (LobbyType)lobbytype[i];
            info.PlayerCount = peercounts[i];
            info.RoomCount = roomcounts[i];

            this.LobbyStatistics.Add(info);
        }
    }
}
