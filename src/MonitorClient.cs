/*
 * Runs a monitoring client that logs into PlayFab, trades that login for a Photon token, and
 * connects to Photon with custom authentication. Awake starts the asynchronous login and builds
 * the Photon client. The chain then runs through onLoginCallback, GetPhotonToken and
 * onPhotonAuthenticationSuccess to AuthenticateUser, each step starting the next from its success
 * callback. Photon responses and events are routed to MonitorUI, which shows app stats, lobby
 * stats and room lists.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using System;

public class MonitorClient : MonoBehaviour
{
    [SerializeField] private string titleId = "YOUR_PLAYFAB_TITLE_ID";
    [SerializeField] private string appId = "YOUR_PHOTON_APP_ID";
    [SerializeField] private string appVersion = "0.0.5";
    [SerializeField] private string region = "eu";
    [SerializeField] private string monitorEmail = "monitor@mail.example";
    [SerializeField] private string monitorPwd = "YOUR_MONITOR_PASSWORD";
    /// <summary>
    /// This field and playFabId are overwritten by the PlayFab callbacks as the login chain
    /// advances.
    /// </summary>
    [SerializeField] private string photonToken = string.Empty;
    [SerializeField] private string playFabId = string.Empty;

    /// <summary>
    /// Static so that GetLobbyStats, JoinLobby and LeaveLobby can reach it without a reference; a
    /// second MonitorClient's Awake would replace it.
    /// </summary>
    private static PhotonGameClient photonClient;
    [SerializeField]
    private MonitorUI monitroUi;

    private void Awake()
    {
        PlayFabSettings.TitleId = titleId;
        // Only starts the login; its callbacks arrive later, after the Photon client below exists.
        LoginWithEmail(monitorEmail, monitorPwd);

        var photonSettings = ScriptableObject.CreateInstance<PhotonSettings>();
        photonSettings.AppId = appId;
        photonSettings.AppVersion = appVersion;
        photonSettings.GetLobbiesStats = true;
        photonSettings.LogAllTrafficStats = true;
        photonSettings.LogClientState = true;
        photonSettings.LogEvents = true;
        photonSettings.LogSatutsCode = true;
        photonSettings.LogOpResponse = true;
        photonSettings.DebugLevel = ExitGames.Client.Photon.DebugLevel.ALL;
        photonClient = new PhotonGameClient(photonSettings);
    }

    private void Update()
    {
        // Service must be called regularly to send queued operations and dispatch incoming
        // responses and events; without it none of the handlers below would fire.
        photonClient.Service();
    }

    void OnEnable()
    {
        // OnEnable runs after Awake on the same object, so photonClient already exists here.
        photonClient.PhotonEvent += PhotonClient_PhotonEvent;
        photonClient.PhotonOperationResponse += PhotonClient_PhotonOperationResponse;
    }

    void OnDisable()
    {
        photonClient.PhotonEvent -= PhotonClient_PhotonEvent;
        photonClient.PhotonOperationResponse -= PhotonClient_PhotonOperationResponse;
    }

    void OnApplicationQuit()
    {
        photonClient.Disconnect();
    }

    private void PhotonClient_PhotonOperationResponse(object sender, PhotonOperationResponseArgs e)
    {
        // Failed operations are ignored; only successful ones change the UI.
        if (e.ReturnCode == ErrorCode.Ok)
        {
            switch (e.OpCode)
            {
                case OperationCode.LeaveLobby:
                    // Leaving and joining a lobby flip the UI between the lobbies list and that
                    // lobby's rooms list.
                    monitroUi.SwitchToLobbiesList();
                    break;
                case OperationCode.JoinLobby:
                    monitroUi.SwitchToRoomsList();
                    break;
                case OperationCode.GetLobbyStats:
                    monitroUi.UpdateLobbyStats((e as GetLobbyStatsResponse).LobbyStatistics);
                    break;
            }
        }
    }

    private void PhotonClient_PhotonEvent(object sender, PhotonEventArgs e)
    {
        switch (e.EventCode)
        {
            // GameList and GameListUpdate both feed UpdateRoomsList, which adds, updates or
            // removes rooms entry by entry.
            case EventCode.AppStats:
                monitroUi.UpdateAppStats(e as PhotonAppStatsEventArgs);
                break;
            case EventCode.LobbyStats:
                monitroUi.UpdateLobbyStats((e as PhotonLobbyStatsEventArgs).LobbyStatistics);
                break;
            case EventCode.GameList:
                monitroUi.UpdateRoomsList((e as PhotonGameListEventArgs).RoomsList);
                break;
            case EventCode.GameListUpdate:
                monitroUi.UpdateRoomsList((e as PhotonGameListUpdateEventArgs).RoomsList);
                break;
        }
    }

    public void LoginWithEmail(string email, string password)
    {
        // Success continues in onLoginCallback; any failure goes to errorCallback and ends the
        // chain.
        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest()
        {
            Email = email,
            Password = password,
            TitleId = titleId
        }, onLoginCallback, errorCallback);
    }

    /// <summary>
    /// Errors from both login and token calls end here and are logged; a failed step leaves the
    /// monitor unconnected.
    /// </summary>
    private void errorCallback(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());
    }

    void onLoginCallback(LoginResult result)
    {
        // Kept so AuthenticateUser can use it once the token call returns.
        playFabId = result.PlayFabId;
        GetPhotonToken();
    }

    private void GetPhotonToken()
    {
        // appId is trimmed so surrounding whitespace from the inspector is not sent in the
        // request.
        PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest()
        {
            PhotonApplicationId = appId.Trim()
        }, onPhotonAuthenticationSuccess, errorCallback);
    }

    private void onPhotonAuthenticationSuccess(GetPhotonAuthenticationTokenResult result)
    {
        photonToken = result.PhotonCustomAuthenticationToken;
        // Uses the serialized region; AuthenticateUser connects through the name server only when
        // the region is null or empty.
        AuthenticateUser(playFabId, photonToken, region);
    }


    /// <summary>
    /// Sets custom authentication with the PlayFab id as both username and UserId, and the PlayFab
    /// token as the token parameter, then connects. Returns whatever the chosen connect call
    /// returns.
    /// </summary>
    internal bool AuthenticateUser(string playFabId, string photonToken, string region = null)
    {
        var authValues = new AuthenticationValues();
        authValues.AuthType = CustomAuthenticationType.Custom;
        //For PlayFabID Parameter should me set as below:
        authValues.AddAuthParameter("username", playFabId); // PlayFabID as Username
        authValues.AddAuthParameter("token", photonToken); // Token from PlayFab
        authValues.UserId = playFabId;

        photonClient.AuthValues = authValues;
        if (string.IsNullOrEmpty(region))
        {
            return photonClient.ConnectToNameServer();
        }
        return photonClient.ConnectToRegionMaster(region);
    }

    /// <summary>
    /// Static entry points for MonitorUI and LobbyItem; their results come back through
    /// PhotonClient_PhotonOperationResponse.
    /// </summary>
    public static void GetLobbyStats(List<TypedLobby> typedLobbies)
    {
        photonClient.OpGetLobbyStats(typedLobbies);
    }

    public static void JoinLobby(TypedLobby typedLobby)
    {
        photonClient.OpJoinLobby(typedLobby);
    }

    public static void LeaveLobby()
    {
        photonClient.OpLeaveLobby();
    }
}
