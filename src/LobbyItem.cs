/*
 * List row showing one lobby's id, player count and room count, with a button to join that lobby.
 * SetDefaultUI caches the bound LobbyInfo and draws the text. UpdateUI redraws from that cache on
 * every property change, so it relies on SetDefaultUI having run first.
 */
using System.ComponentModel;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;

public class LobbyItem : ListItem
{
    [SerializeField]
    private Button lobbyButton;
    [SerializeField]
    private Text lobbyText;

    private LobbyInfo lobbyInfo;

    public void JoinLobby()
    {
        // Builds a fresh TypedLobby from the stored name and type; the success response makes
        // MonitorClient switch the UI to the rooms list.
        MonitorClient.JoinLobby(new TypedLobby(lobbyInfo.Name, lobbyInfo.Type));
    }

    protected override void SetDefaultUI()
    {  
        lobbyInfo = Info as LobbyInfo;
        lobbyText.SetText("{0}\nplayers#={1}\nrooms#={2}",lobbyInfo.Id.Stringify(),lobbyInfo.PlayerCount ,lobbyInfo.RoomCount);
        // Only lobbies of the default type can be joined from here; a row without a button skips
        // this step.
        if (lobbyButton != null) lobbyButton.interactable = lobbyInfo.Type == LobbyType.Default;
    }

    protected override void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
         lobbyText.SetText("{0}\nplayers#={1}\nrooms#={2}",lobbyInfo.Id.Stringify(),lobbyInfo.PlayerCount ,lobbyInfo.RoomCount);
    }

}
