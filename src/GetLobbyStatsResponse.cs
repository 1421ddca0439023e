/*
 * Reads the parallel name, type, player-count and room-count arrays of a lobby statistics response
 * into one TypedLobbyInfo per lobby, matching entries by index. If any array is null or empty, or
 * differs in length from the names array, the constructor returns early and LobbyStatistics stays
 * null.
 */
using UnityEngine;

using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Hashtable = ExitGames.Client.Photon.Hashtable;


public class GetLobbyStatsResponse : PhotonOperationResponseArgs
{
    /// <summary>
    /// Null unless all four arrays were present and equal in length, so readers must check it
    /// before iterating.
    /// </summary>
    public List<TypedLobbyInfo> LobbyStatistics;

    public GetLobbyStatsResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
        string[] names = (string[])operationResponse[ParameterCode.LobbyName];
        if (names.IsNullOrEmpty())
        {
            return;
        }
        byte[] lobbytype = (byte[])operationResponse[ParameterCode.LobbyType];
        if (lobbytype.IsNullOrEmpty() || lobbytype.Length != names.Length)
        {
            return;
        }
        int[] peercounts = (int[])operationResponse[ParameterCode.PeerCount];
        if (peercounts.IsNullOrEmpty() || peercounts.Length != names.Length)
        {
            return;
        }
        int[] roomcounts = (int[])operationResponse[ParameterCode.RoomCount];
        if (roomcounts.IsNullOrEmpty() || roomcounts.Length != names.Length)
        {
            return;
        }
        // Element i of each array describes the same lobby: names[1], lobbytype[1], peercounts[1]
        // and roomcounts[1] form the second entry.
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
