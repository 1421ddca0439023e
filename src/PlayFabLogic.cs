using System;
using System.Collections;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The player's PlayFab session: sign-up, sign-in (email, Facebook, Google, and silently with the
/// Android device id linked at sign-in), sign-out, the linked login pathways, display name and
/// avatar, and the Photon connection with PlayFab's Photon token. It also leads the start: it picks
/// where the splash screen goes and logs a player who signed in earlier back in.
/// </summary>
public class PlayFabLogic : Singleton<PlayFabLogic>
{
    public delegate void OnLoggedIn(string playFabId);

    public delegate void OnLoggedOut();

    public delegate void OnLinkUnlink(LoginPathways path, bool linked);

    /// <summary>
    /// PlayerPrefs key of the id of the player signed in on this device; deleted on sign-out.
    /// </summary>
    private const string CachedPlayFabIdKey = "CachedPlayFabId";

    private const string TutorialSeenKey = "TutorialSeen";

    [SerializeField]
    private string titleId = "YOUR_PLAYFAB_TITLE_ID";

    /// <summary>
    /// The player whose saved games, friends and inventory are loaded, or null.
    /// </summary>
    private string localDataId;

    private bool isLoggingIn;

    private bool deviceClaimTried;

    public static event OnLoggedIn LoggedIn;

    public static event OnLoggedOut LoggedOut;

    public static event OnLinkUnlink LinkUnlinkEvent;

    public static bool IsLoggedIn { get; private set; }

    /// <summary>
    /// The local player's id: set by a sign-in, or from the cached id while offline.
    /// </summary>
    public static string PlayFabId { get; private set; }

    public static string CachedPlayFabId
    {
        get { return PlayerPrefs.GetString(CachedPlayFabIdKey, string.Empty); }
    }

    public static SoldaRoProfile LocalProfile
    {
        get { return string.IsNullOrEmpty(ProfileManager.LocalPlayFabId) ? null : ProfileManager.LocalSoldaRoProfile; }
    }

    public static bool IsEmailLinked { get; set; }

    public static bool IsFacebookLinked { get; set; }

    public static bool IsGoogleLinked { get; set; }

    public static bool IsAndroidLinked { get; set; }

    public static int LoginPathwaysCount
    {
        get
        {
            return (IsEmailLinked ? 1 : 0) + (IsFacebookLinked ? 1 : 0) + (IsGoogleLinked ? 1 : 0) + (IsAndroidLinked ? 1 : 0);
        }
    }

    #region Unity methods
    protected override void AwakeSingleton()
    {
        PlayFabSettings.TitleId = titleId;
        if (!FB.IsInitialized)
        {
            FB.Init();
        }
    }

    private void OnEnable()
    {
        InternetWatchdog.InternetStatusChanged += InternetWatchdog_InternetStatusChanged;
    }

    private void OnDisable()
    {
        InternetWatchdog.InternetStatusChanged -= InternetWatchdog_InternetStatusChanged;
    }

    /// <summary>
    /// Runs after every manager's Awake. The tutorial comes first until it has been seen; a player
    /// signed in earlier is logged in again with the device id before the splash leads to the menu
    /// (offline, the menu opens with the saved data); anyone else goes to sign-in.
    /// </summary>
    private IEnumerator Start()
    {
        InternetWatchdog.CheckNow();
        bool tutorialSeen = PlayerPrefs.GetInt(TutorialSeenKey) != 0;
        if (string.IsNullOrEmpty(CachedPlayFabId))
        {
            Singleton<UIManager>.Instance.WaitForSplashScreen(tutorialSeen ? SplashScreenDestination.Auth : SplashScreenDestination.Tutorial);
            yield break;
        }
        // One frame, so that every list and pool has run its Start before saved data fills them.
        yield return null;
        LoginWithDevice();
        while (isLoggingIn)
        {
            yield return null;
        }
        if (!IsLoggedIn && !string.IsNullOrEmpty(CachedPlayFabId))
        {
            // Not refused, so the back end was not reached: the saved data of the player is used
            // offline, once the check has ended.
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (InternetWatchdog.IsChecking && DateTime.UtcNow < deadline)
            {
                yield return null;
            }
            LoadLocalData(CachedPlayFabId);
        }
        SplashScreenDestination destination = SplashScreenDestination.Menu;
        if (!tutorialSeen)
        {
            destination = SplashScreenDestination.Tutorial;
        }
        else if (!IsLoggedIn && string.IsNullOrEmpty(CachedPlayFabId))
        {
            destination = SplashScreenDestination.Auth;
        }
        Singleton<UIManager>.Instance.WaitForSplashScreen(destination);
    }
    #endregion

    #region Login / logout
    public void RegisterWithPlayFab(string username, string email, string password, Action<PlayFabError> errorCallback)
    {
        Singleton<UIManager>.Instance.DisplayOverlayLoader("SIGNING UP...");
        var request = new RegisterPlayFabUserRequest
        {
            TitleId = PlayFabSettings.TitleId,
            Username = username,
            Email = email,
            Password = password,
            RequireBothUsernameAndEmail = true
        };
        PlayFabClientAPI.RegisterPlayFabUser(request, result => OnPlayFabLogin(result.PlayFabId, true), errorCallback);
    }

    public void LoginWithEmail(string email, string password, Action<PlayFabError> errorCallback)
    {
        Singleton<UIManager>.Instance.DisplayOverlayLoader("SIGNING IN...");
        var request = new LoginWithEmailAddressRequest
        {
            TitleId = PlayFabSettings.TitleId,
            Email = email,
            Password = password
        };
        PlayFabClientAPI.LoginWithEmailAddress(request, result => OnPlayFabLogin(result.PlayFabId, true), errorCallback);
    }

    /// <summary>
    /// The remembered sign-in: the device id that a sign-in linked to the account. An account
    /// that no longer answers to it is forgotten; a failed connection keeps it for later.
    /// </summary>
    private void LoginWithDevice()
    {
        isLoggingIn = true;
        var request = new LoginWithAndroidDeviceIDRequest
        {
            TitleId = PlayFabSettings.TitleId,
            AndroidDeviceId = Utils.GetDeviceId(),
            CreateAccount = false
        };
        PlayFabClientAPI.LoginWithAndroidDeviceID(request, result =>
        {
            isLoggingIn = false;
            OnPlayFabLogin(result.PlayFabId, false);
        }, error =>
        {
            isLoggingIn = false;
            if (error.Error == PlayFabErrorCode.ServiceUnavailable || error.Error == PlayFabErrorCode.ConnectionError)
            {
                // The start has a check running already; a second would hold the splash longer.
                if (!InternetWatchdog.IsChecking)
                {
                    InternetWatchdog.CheckNow();
                }
                return;
            }
            Debug.LogWarningFormat("Remembered login refused: {0} {1}", error.Error.Stringify(), error.ErrorMessage);
            PlayerPrefs.DeleteKey(CachedPlayFabIdKey);
            PlayerPrefs.Save();
            UnloadLocalData();
        });
    }

    /// <summary>
    /// A sign-in from a form ends on the main menu; the remembered one leaves that to the splash.
    /// </summary>
    private void OnPlayFabLogin(string playFabId, bool fromForm)
    {
        IsLoggedIn = true;
        LoadLocalData(playFabId);
        PlayerPrefs.SetString(CachedPlayFabIdKey, playFabId);
        PlayerPrefs.Save();

        LocalProfile.LoadOrRefresh();
        Singleton<PurchaseManager>.Instance.GetCatalogItems();
        if (LoggedIn != null)
        {
            LoggedIn(playFabId);
        }
        PhotonConnect();

        if (fromForm)
        {
            deviceClaimTried = false;
            LinkAndroidDevice();
            Singleton<UIManager>.Instance.DismissOverlayLoader();
            Singleton<UIManager>.Instance.OpenMainMenuPanel();
            Singleton<DataManager>.Instance.StartPolling();
        }
    }

    /// <summary>
    /// The caller opens the sign-in panel. Saves are written while the session still stands.
    /// </summary>
    public void LogOut()
    {
        Singleton<DataManager>.Instance.StopPolling();
        UnloadLocalData();
        IsLoggedIn = false;
        IsEmailLinked = false;
        IsFacebookLinked = false;
        IsGoogleLinked = false;
        IsAndroidLinked = false;
        PlayerPrefs.DeleteKey(CachedPlayFabIdKey);
        PlayerPrefs.Save();
        Singleton<PhotonManager>.Instance.Disconnect();
        PlayFabClientAPI.ForgetAllCredentials();
        if (LoggedOut != null)
        {
            LoggedOut();
        }
    }

    /// <summary>
    /// Loads the player's saved games, friends and inventory, once per player.
    /// </summary>
    private void LoadLocalData(string playFabId)
    {
        if (playFabId == localDataId)
        {
            return;
        }
        if (localDataId != null)
        {
            UnloadLocalData();
        }
        localDataId = playFabId;
        PlayFabId = playFabId;
        ProfileManager.LocalPlayFabId = playFabId;
        Singleton<GamesListManager>.Instance.LoadGames();
        Singleton<WCFriendsManager>.Instance.LoadFriends();
        Singleton<WordukensManager>.Instance.LoadInventory();
    }

    private void UnloadLocalData()
    {
        if (localDataId == null)
        {
            return;
        }
        Singleton<GamesListManager>.Instance.Unload();
        Singleton<WordukensManager>.Instance.SaveAndClearInventory();
        localDataId = null;
        PlayFabId = null;
        ProfileManager.LocalPlayFabId = null;
    }

    private void InternetWatchdog_InternetStatusChanged(bool connected)
    {
        if (!connected)
        {
            return;
        }
        if (IsLoggedIn)
        {
            if (!Singleton<PhotonManager>.Instance.IsConnectedOrConnecting)
            {
                PhotonConnect();
            }
        }
        else if (!isLoggingIn && localDataId != null && localDataId == CachedPlayFabId)
        {
            LoginWithDevice();
        }
    }
    #endregion

    #region Photon
    /// <summary>
    /// Photon checks the player through PlayFab with the token PlayFab gives for the app id.
    /// </summary>
    public void PhotonConnect()
    {
        if (!IsLoggedIn)
        {
            return;
        }
        string appId = Singleton<PhotonManager>.Instance.CurrentSettings.AppId ?? string.Empty;
        var request = new GetPhotonAuthenticationTokenRequest { PhotonApplicationId = appId.Trim() };
        PlayFabClientAPI.GetPhotonAuthenticationToken(request, result =>
        {
            if (!IsLoggedIn)
            {
                return;
            }
            SoldaRoProfile profile = LocalProfile;
            if (profile != null && !string.IsNullOrEmpty(profile.PlayerName))
            {
                Singleton<PhotonManager>.Instance.PhotonClient.NickName = profile.PlayerName;
            }
            if (!Singleton<PhotonManager>.Instance.AuthenticateUser(PlayFabId, result.PhotonCustomAuthenticationToken))
            {
                Debug.LogError("Photon connection could not be started");
            }
        }, error =>
        {
            // Takes down a "RECONNECTING..." loader, which only a connection would dismiss.
            Singleton<UIManager>.Instance.DismissOverlayLoader();
            OnPlayFabError(error);
        });
    }
    #endregion

    #region Profile
    public void UpdateDisplayName(string displayName)
    {
        var request = new UpdateUserTitleDisplayNameRequest { DisplayName = displayName };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, result =>
        {
            SoldaRoProfile profile = LocalProfile;
            if (profile != null)
            {
                profile.PlayerName = result.DisplayName;
            }
            Singleton<PhotonManager>.Instance.PhotonClient.NickName = result.DisplayName;
        }, OnPlayFabError);
    }

    /// <summary>
    /// An empty url puts the default avatar back.
    /// </summary>
    public void SetAvatar(string url)
    {
        var request = new UpdateAvatarUrlRequest { ImageUrl = url };
        PlayFabClientAPI.UpdateAvatarUrl(request, result =>
        {
            SoldaRoProfile profile = LocalProfile;
            if (profile != null)
            {
                profile.AvatarUrl = url;
            }
        }, OnPlayFabError);
    }

    /// <summary>
    /// Google's account info carries no picture, so a linked account keeps its avatar.
    /// </summary>
    public void SetGooglePlusProfilePicture()
    {
        if (!IsGoogleLinked)
        {
            LoginWithGoogle();
            return;
        }
        Debug.LogWarning("No Google profile picture is available");
    }
    #endregion

    #region Linked accounts
    public void LinkAndroidDevice()
    {
        var request = new LinkAndroidDeviceIDRequest { AndroidDeviceId = Utils.GetDeviceId() };
        PlayFabClientAPI.LinkAndroidDeviceID(request, result =>
        {
            IsAndroidLinked = true;
        }, error =>
        {
            // The device still belongs to another account: the claimer frees it and links it again
            // here, once.
            if (error.Error == PlayFabErrorCode.LinkedDeviceAlreadyClaimed && !deviceClaimTried)
            {
                deviceClaimTried = true;
                DeviceClaimer claimer = GetComponent<DeviceClaimer>();
                if (claimer == null)
                {
                    claimer = gameObject.AddComponent<DeviceClaimer>();
                }
                claimer.ClaimAndroidDevice();
                return;
            }
            OnPlayFabError(error);
        });
    }

    /// <summary>
    /// Signed in, a Facebook login links the account; signed out, it signs in with Facebook.
    /// </summary>
    public void LoginToFacebook()
    {
        FB.LogInWithReadPermissions(GameConstants.FacebookPermissions, result =>
        {
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled || !FB.IsLoggedIn)
            {
                Debug.LogWarningFormat("Facebook login failed or cancelled: {0}", result.Error);
                RaiseLinkUnlink(LoginPathways.Facebook, IsFacebookLinked);
                return;
            }
            string token = AccessToken.CurrentAccessToken.TokenString;
            if (IsLoggedIn)
            {
                PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = token }, linkResult =>
                {
                    IsFacebookLinked = true;
                    RaiseLinkUnlink(LoginPathways.Facebook, true);
                }, error => OnLinkError(LoginPathways.Facebook, IsFacebookLinked, error));
            }
            else
            {
                var request = new LoginWithFacebookRequest { TitleId = PlayFabSettings.TitleId, AccessToken = token, CreateAccount = true };
                PlayFabClientAPI.LoginWithFacebook(request, loginResult => OnPlayFabLogin(loginResult.PlayFabId, true),
                    error => OnLinkError(LoginPathways.Facebook, IsFacebookLinked, error));
            }
        });
    }

    public void UnlinkFacebookAccount()
    {
        PlayFabClientAPI.UnlinkFacebookAccount(new UnlinkFacebookAccountRequest(), result =>
        {
            IsFacebookLinked = false;
            RaiseLinkUnlink(LoginPathways.Facebook, false);
        }, error => OnLinkError(LoginPathways.Facebook, IsFacebookLinked, error));
    }

    /// <summary>
    /// The game carries no Google sign-in service, so a Google sign-in never completes: the
    /// pathway keeps its state.
    /// </summary>
    public void LoginWithGoogle()
    {
        Debug.LogWarning("Google sign-in is not available");
        RaiseLinkUnlink(LoginPathways.Google, IsGoogleLinked);
    }

    public void UnlinkGoogleAccount()
    {
        PlayFabClientAPI.UnlinkGoogleAccount(new UnlinkGoogleAccountRequest(), result =>
        {
            IsGoogleLinked = false;
            RaiseLinkUnlink(LoginPathways.Google, false);
        }, error => OnLinkError(LoginPathways.Google, IsGoogleLinked, error));
    }

    private void OnLinkError(LoginPathways path, bool linked, PlayFabError error)
    {
        OnPlayFabError(error);
        RaiseLinkUnlink(path, linked);
    }

    private static void RaiseLinkUnlink(LoginPathways path, bool linked)
    {
        if (LinkUnlinkEvent != null)
        {
            LinkUnlinkEvent(path, linked);
        }
    }
    #endregion

    private void OnPlayFabError(PlayFabError error)
    {
        if (error.Error == PlayFabErrorCode.ServiceUnavailable)
        {
            InternetWatchdog.CheckNow();
        }
        else
        {
            Debug.LogErrorFormat("PlayFabLogic: error {0} message {1} details {2}",
                error.Error.Stringify(),
                error.ErrorMessage,
                error.ErrorDetails.Stringify());
        }
    }
}
