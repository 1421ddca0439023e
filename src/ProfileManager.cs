/*
 * Keeps a cache of player profiles keyed by PlayFab id and stores it in a file under the app's
 * persistent data path. The cache is loaded when the singleton wakes and saved on quit or pause. A
 * coroutine waits until the player is logged in and online, calls LoadOrRefresh on every cached
 * profile, then waits 60 seconds before repeating. An internet reconnect zeroes that wait so the
 * next pass runs almost at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PlayFab.ClientModels;
using UnityEngine;

public class ProfileManager : Singleton<ProfileManager>
{
    /// <summary>
    /// Null until AwakeSingleton builds it; it asks for account info, statistics, read-only data,
    /// virtual currency, inventory and user data.
    /// </summary>
    public static GetPlayerCombinedInfoRequestParams CombinedInfoParams;
    public static GetPlayerCombinedInfoRequest PlayerCombinedInfoRequest;
    public static string LocalPlayFabId { get; set; }

    public static SoldaRoProfile LocalSoldaRoProfile
    {
        // Goes through GetProfile, so the first read creates a cached entry named "YOU"; a null or
        // empty LocalPlayFabId yields null and a warning.
        get { return Instance.GetProfile(LocalPlayFabId, "YOU"); }
    }

    private float timer;

    private static Dictionary<string, SoldaRoProfile> playersMet;

    /// <summary>
    /// The getter creates an empty dictionary on demand and the setter ignores null, so a Load that
    /// returns null leaves the current cache in place.
    /// </summary>
    public static Dictionary<string, SoldaRoProfile> PlayersMet
    {
        get
        {
            if (playersMet == null)
            {
                playersMet = new Dictionary<string, SoldaRoProfile>();
            }
            return playersMet;
        }
        set
        {
            if (value != null)
            {
                playersMet = value;
            }
        }
    }

    private string saveFilePath;
    public string SaveFilePath
    {
        get
        {
            if (string.IsNullOrEmpty(saveFilePath))
            {
                saveFilePath = Path.Combine(Application.persistentDataPath, "playersMet");
            }
            return saveFilePath;
        }
    }

    // responds to internet state change
    private void OnEnable()
    {
        InternetWatchdog.InternetStatusChanged += OnInternetStatusChange;
    }

    private void OnDisable()
    {
        InternetWatchdog.InternetStatusChanged -= OnInternetStatusChange;
    }

    protected override void AwakeSingleton()
    {
        CombinedInfoParams = new GetPlayerCombinedInfoRequestParams()
        {
            GetUserAccountInfo = true,
            GetPlayerStatistics = true,
            GetUserReadOnlyData = true,
            GetUserVirtualCurrency = true,
            GetUserInventory = true,
            GetUserData = true
        };
        PlayerCombinedInfoRequest = new GetPlayerCombinedInfoRequest() { InfoRequestParameters = CombinedInfoParams };
        // Runs before the coroutine starts, so the first refresh pass covers the profiles loaded
        // from disk.
        Load();
        StartCoroutine(RefreshProfiles());
    }

    /// <summary>
    /// This is network heavy, thus, it is only called on a time interval
    /// </summary>
    /// <returns></returns>
    private IEnumerator RefreshProfiles()
    {
        while (true)
        {
            // Checked again each frame until both hold; a refresh pass only begins while logged in
            // and online.
            while(!PlayFabLogic.IsLoggedIn || !InternetWatchdog.IsConnectedToInternet)
            {
                yield return null;
            }
            var profileEnumerator = PlayersMet.Values.GetEnumerator();
            while (profileEnumerator.MoveNext())
            {
                profileEnumerator.Current.LoadOrRefresh();
            }
            // The countdown is kept in a field so that OnInternetStatusChange can cut it short.
            timer = 60f;
            while (timer > 0)
            {
                yield return null;
                timer -= Time.deltaTime;
            }
        }
    }

    private void Load()
    {
        PlayersMet = SaveManager.Load<Dictionary<string, SoldaRoProfile>>(SaveFilePath);
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    private void OnApplicationPause(bool paused)
    {
        // Saves only when pausing; resuming does nothing.
        if (paused)
        {
            Save();
        }
    }

    private void Save()
    {
        SaveManager.Save(SaveFilePath, PlayersMet);
    }

    public SoldaRoProfile GetProfile(FriendInfo friendInfo)
    {
        return GetProfile(friendInfo.FriendPlayFabId, friendInfo.TitleDisplayName);
    }

    public SoldaRoProfile GetProfile(string id, string userName = "OPPONENT", bool loadData = true)
    {
        // using pfid as key... because... you know... guaranteed uniqueness
        if (string.IsNullOrEmpty(id))
        {
            Debug.LogWarning("ProfileManager.GetProfile: PlayerId is null or empty");
            return null;
        }
        // Only an unseen id gets a new profile, so userName applies just then: GetProfile("a",
        // "X") and later GetProfile("a", "Y") both return the profile named "X".
        if (!PlayersMet.ContainsKey(id))
        {
            // add in case we played against them and didn't hit up GetFriends
            var p = new SoldaRoProfile()
            {
                Id = id,
                Stats = new PlayerStatsInfo(),
                PlayerName = userName
            };
            // Passing loadData as false caches the profile without calling LoadOrRefresh.
            if (loadData)
            {
                p.LoadOrRefresh();
            }
            PlayersMet.Add(id, p);
        }

        return PlayersMet[id];
    }

    public void OnInternetStatusChange(bool connected)
    {
        if (connected)
        {
            // A zero timer ends the coroutine's wait on its next frame, which starts a new refresh
            // pass.
            timer = 0;
        }
    }
}
