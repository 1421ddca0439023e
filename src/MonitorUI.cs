/*
 * Presents the monitor's data and switches between a lobbies view and a rooms view. MonitorClient
 * calls the Update methods as stats and room lists arrive, and calls the Switch methods after a
 * lobby join or leave succeeds. The single action button is rebound on each switch. In the rooms
 * view it leaves the lobby, and that response brings back the lobbies view; in the lobbies view it
 * requests fresh lobby stats.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;

public class MonitorUI : MonoBehaviour
{
    //########################################## UI Properties ###############################################

    [SerializeField] private Text appStatsText;
    [SerializeField] private LobbiesListView lobbiesListView;
    [SerializeField] private RoomsListView roomsListView;
    [SerializeField] private Button actionButton;
    [SerializeField] private Text buttonText;
    public static TypedLobby CurrentLobby;

    public void UpdateAppStats(PhotonAppStatsEventArgs appStats)
    {
        // Shows players outside rooms, players inside rooms, and the room count.
        appStatsText.SetText("Players#(out={0};in={1}),Rooms#={2}",appStats.PlayersOnMasterCount,appStats.PlayersInRoomsCount,appStats.RoomsCount);
    }

    public void UpdateLobbyStats(List<TypedLobbyInfo> lobbyStats)
    {
        lobbiesListView.UpdateLobbiesList(lobbyStats);
    }

    public void UpdateRoomsList(Dictionary<string,PhotonRoomInfo> roomsList)
    {
        roomsListView.UpdateRoomsList(roomsList);
    }


    public void SwitchToRoomsList()
    {
        lobbiesListView.gameObject.SetActiveSafe(false);
        roomsListView.gameObject.SetActiveSafe(true);
        actionButton.SetOnClick(MonitorClient.LeaveLobby);
        buttonText.SetText("ReturnToLobbiesList");
    }

    public void SwitchToLobbiesList()
    {
        lobbiesListView.gameObject.SetActiveSafe(true);
        roomsListView.gameObject.SetActiveSafe(false);
        actionButton.SetOnClick(RefreshLobbyStats);
        buttonText.SetText("Refresh");
    }

    private void RefreshLobbyStats()
    {
        // The answer arrives as a GetLobbyStats response and reaches UpdateLobbyStats through
        // MonitorClient.
        MonitorClient.GetLobbyStats(null);
    }

   
    

}
