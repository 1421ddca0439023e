using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// this class mirrors friendslist automatically based on your current PlayfabID
/// currently it is only storing friends for the current playfab ID
/// saved to files so it is persistent.
/// </summary>
public class WCFriendsManager : Singleton<WCFriendsManager>
{
    [SerializeField]
    FriendsListView friendsListView = null;

    [SerializeField]
    Text noFriendsMessage = null;

    [SerializeField]
    float friendsListRefreshPeriod = 60f;

    /// <summary>
    /// this is the list of friends and they are always stored
    /// as playfabIDs. 
    /// </summary>
    public List<string> SoldaRoFriendsList;

    public bool Ready
    {
        // Both must hold. A PlayFab session alone is not enough, because the periodic fetch also
        // waits for a live connection.
        get { return PlayFabLogic.IsLoggedIn && InternetWatchdog.IsConnectedToInternet; }
    }

    private readonly GetFriendsListRequest getFriendsListRequest = new GetFriendsListRequest();
    private readonly RemoveFriendRequest removeFriendRequest = new RemoveFriendRequest();
    private readonly AddFriendRequest addFriendRequest = new AddFriendRequest();
    private readonly GetPlayFabIDsFromFacebookIDsRequest getPlayFabIDsFromFacebookIDsRequest = new GetPlayFabIDsFromFacebookIDsRequest();
    private readonly GetPlayFabIDsFromGoogleIDsRequest getPlayFabIDsFromGoogleIDsRequest = new GetPlayFabIDsFromGoogleIDsRequest();

    //shows on top of friend list when no friends are there
    private const string NO_FRIENDS_MESSAGE = "NO FRIENDS FOUND!\n GO GET SOME USING BUTTONS BELOW.";

    //where is the file stored?
    string savePath;

    //Coroutine we use for refreshing the friends list periodically
    Coroutine getFriendsCoroutine;

    //are we trying a bulk add
    bool bulkAdd;

    /// <summary>
    /// LoggedIn and LoggedOut are subscribed here and removed in OnDisable, so a disabled manager
    /// reacts to neither.
    /// </summary>
    private void OnEnable()
    {
        //friends is really only usable when there is an active playfab login, so we wait until that happens instead of here
        //but we do want to watch for logouts so we can stop the coroutine
        PlayFabLogic.LoggedIn += PlayFabLogicOnLoggedIn;
        PlayFabLogic.LoggedOut += PlayFabLogicOnLoggedOut;

        SetFriendsTopText();
    }

    private void OnDisable()
    {
        PlayFabLogic.LoggedIn -= PlayFabLogicOnLoggedIn;
        PlayFabLogic.LoggedOut -= PlayFabLogicOnLoggedOut;
    }

    //save when app is backgrounded
    private void OnApplicationPause(bool paused)
    {
        // Saves only when the app goes to the background, not when it resumes, since the list on
        // disk is already current then.
        if(paused)
        {
            SaveFriends();
        }
    }

    //save when app shuts down
    protected override void OnDestroy()
    {
        // Saving on destroy covers app exit, where a pause event may not come.
        base.OnDestroy();
        SaveFriends();
    }

    /// <summary>
    /// load friends from save
    /// </summary>
    public void LoadFriends()
    {
        // The file name contains the PlayFab id, so each account on the device keeps its own
        // friends file and switching accounts never mixes lists.
        savePath = Path.Combine(Application.persistentDataPath, string.Format("{0}_friends", ProfileManager.LocalPlayFabId));

        SoldaRoFriendsList = SaveManager.Load<List<string>>(savePath);

        // With no saved file yet, this starts with an empty list so later Contains and Add calls
        // have a list to work on.
        if(SoldaRoFriendsList.IsNull())
        {
            SoldaRoFriendsList = new List<string>();
        }
        else
        {
            // Rows are rebuilt from the stored ids before the first server refresh, so the list
            // shows at once, even offline.
            for(int i = 0;i < SoldaRoFriendsList.Count;i++)
            {
                SoldaRoProfile profile = Singleton<ProfileManager>.Instance.GetProfile(SoldaRoFriendsList[i],"OPPONENT");
                friendsListView.AddItem(profile);
            }
        }

        SetFriendsTopText();
    }

    private void SaveFriends()
    {
        

        // savePath is null before LoadFriends and after Unload, so pause or destroy at those times
        // writes nothing instead of overwriting a file.
        if (!savePath.IsNullOrEmpty())
        {
            SaveManager.Save(savePath, SoldaRoFriendsList);
        }
    }

    private void Unload()
    {
        friendsListView.Clear();
        friendsListView.ItemsCollection.Clear();

        //save a copy of them so we never lose track of it during an operation
        SaveFriends();

        // The list is saved first and only then cleared, so the file keeps the last known friends
        // of the player who logged out.
        if(!SoldaRoFriendsList.IsNull())
        {
            SoldaRoFriendsList.Clear();
            SoldaRoFriendsList = null;
        }

        // Clearing the path ties any later save to the next LoadFriends call and the next player's
        // file.
        savePath = null;

        SetFriendsTopText();
    }

    private void PlayFabLogicOnLoggedOut()
    {
        // Unload runs only if a login started the refresh loop, because the coroutine handle marks
        // that friends were set up for this session.
        if (getFriendsCoroutine.IsNull()) return;

        StopCoroutine(getFriendsCoroutine);

        getFriendsCoroutine = null;

        // The loop is stopped before unloading, so no fetch result lands on a list that has just
        // been cleared.
        Unload();
    }

    private void PlayFabLogicOnLoggedIn(string playFabId)
    {
        //already started?
        if (!getFriendsCoroutine.IsNull()) return;

        // Only one refresh loop may run. A second login event while it runs is ignored by the
        // check above.
        getFriendsCoroutine = StartCoroutine(GetFriendsCoroutine());
    }

    private IEnumerator GetFriendsCoroutine()
    {
        // Runs until StopCoroutine on logout. It waits for Ready, fetches, then idles for the
        // refresh period before fetching again.
        while(true)
        {
            while (!Ready) yield return null;

            //only do this when logged in
            GetFriends();

            float waitTime = 0f;

            // This counts scaled frame time, so a period of 60 means about 60 seconds of game time
            // between fetches. It only advances while Time.timeScale is above zero.
            while (waitTime < friendsListRefreshPeriod)
            {
                yield return null;
                waitTime += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// we call the playfab api to grab the friend list
    /// </summary>
    internal void GetFriends()
    {
        PlayFabClientAPI.GetFriendsList(getFriendsListRequest, OnFriendsList, OnPlayFabError);
    }

    private void OnPlayFabError(PlayFabError error)
    {
        // Service unavailable is treated as a possible connectivity loss and handed to the
        // watchdog. Every other error is only logged.
        if (error.Error == PlayFabErrorCode.ServiceUnavailable)
        {
            InternetWatchdog.CheckNow();
        }
        else
        {
            Debug.LogErrorFormat("Unhandled PlayFabError {0} message {1} details {2}", error.Error.Stringify(), error.ErrorMessage, error.ErrorDetails.Stringify());
        }
    }

    //this method gets the friends list from the playfab server, the local SoldaRoFriendsList
    //will try to be an exact mirror. Any additions will be saved as playfabIDs to the local list
    internal void OnFriendsList(GetFriendsListResult result)
    {
        //do a build on the playfab friend list first
        for(int i = 0;i < result.Friends.Count;i++)
        {
            // New friends get their profile built from the server's FriendInfo, while the other
            // paths look it up by id as an "OPPONENT" profile.
            FriendInfo friendInfo = result.Friends[i];
            string playfabid = friendInfo.FriendPlayFabId;

            // Ids already mirrored are skipped, so a periodic refresh adds only new friends and
            // does not duplicate rows in the view.
            if(!SoldaRoFriendsList.Contains(playfabid))
            {
                SoldaRoProfile profile = Singleton<ProfileManager>.Instance.GetProfile(friendInfo);
                //add it
                SoldaRoFriendsList.Add(playfabid);
                friendsListView.AddItem(profile);
            }
        }

        //now do a reverse check and find if we have any cross-out friends
        //note this is a very slow algorithm but should work for now and its not done very often
        while (SoldaRoFriendsList.Count > result.Friends.Count)
        {
            // Capacity is the expected number of removals. For example, 7 local ids against 5
            // server friends gives 2.
            List<string> removedFriends = new List<string>(SoldaRoFriendsList.Count - result.Friends.Count);

            for (int i = 0;i < SoldaRoFriendsList.Count;i++)
            {
                string friendId = SoldaRoFriendsList[i];

                // Matching is by PlayFab id only, so the server list stays the source of truth for
                // who counts as a friend.
                if(!result.Friends.Any(f => friendId.Equals(f.FriendPlayFabId)))
                {
                    removedFriends.Add(friendId);
                }
            }

            // A duplicate id makes the count larger with no id missing: nothing is left to remove.
            if (removedFriends.Count == 0) break;

            //now we've got a list of errors, remove them from local
            for(int i = 0;i < removedFriends.Count;i++)
            {
                string removedFriendId = removedFriends[i];
                SoldaRoProfile profile = Singleton<ProfileManager>.Instance.GetProfile(removedFriendId, "OPPONENT");
                SoldaRoFriendsList.Remove(removedFriendId);
                friendsListView.RemoveItem(profile);
            }
        }

        SetFriendsTopText();
    }

    internal void RemoveFriend(string playerId, Action callback = null)
    {
        // The request object is shared and its id overwritten on each call, so every call sends
        // whichever id was set last.
        removeFriendRequest.FriendPlayFabId = playerId;

        Singleton<UIManager>.Instance.DisplayOverlayLoader("REMOVING FRIENDSHIP...");

        PlayFabClientAPI.RemoveFriend(removeFriendRequest, a =>
        {
            // Local list and view change only in the success callback, so a failed server call
            // leaves them as they were.
            SoldaRoFriendsList.Remove(playerId);
            friendsListView.RemoveItem(Singleton<ProfileManager>.Instance.GetProfile(playerId, "OPPONENT"));

            if(!callback.IsNull())
            {
                callback.Invoke();
            }

            SetFriendsTopText();

            Singleton<UIManager>.Instance.DismissOverlayLoader();
        }, e =>
        {
            Singleton<UIManager>.Instance.DismissOverlayLoader();
            OnPlayFabError(e);
        });
    }

    /// <summary>
    /// friending adds the friend to the local list and view once the server confirms it
    /// </summary>
    /// <param name="playerId"></param>
    internal void AddFriend(string playerId, Action callback = null)
    {
        // The request object is shared like the remove request. In a bulk add, each call
        // overwrites the id before the request is sent.
        addFriendRequest.FriendPlayFabId = playerId;

        Singleton<UIManager>.Instance.DisplayOverlayLoader("ADDING FRIENDSHIP...");

        PlayFabClientAPI.AddFriend(addFriendRequest, a =>
        {
            SoldaRoProfile profile = Singleton<ProfileManager>.Instance.GetProfile(playerId, "OPPONENT");

            // A periodic refresh may have added the id already; it is not added twice.
            if (!SoldaRoFriendsList.Contains(playerId))
            {
                SoldaRoFriendsList.Add(playerId);
                friendsListView.AddItem(profile);
            }

            if(!callback.IsNull())
            {
                callback.Invoke();
            }

            //we will dismiss the loader if we are a standard friendslist friend request
            //we do not want to dismiss it when we are doing a bulk import as logic within that
            //will dismiss it after they are all processed
            if (!bulkAdd)
            {
                Singleton<UIManager>.Instance.DismissOverlayLoader();
                
            }

            SetFriendsTopText();
            
            Singleton<UIManager>.Instance.DismissOverlayLoader();
        }, e =>
        {
            Singleton<UIManager>.Instance.DismissOverlayLoader();
            OnPlayFabError(e);
        });
    }

    private void SetFriendsTopText()
    {
        if (noFriendsMessage.IsNull()) return;

        // A null list, as after Unload, and an empty list both show the prompt text.
        if(SoldaRoFriendsList.IsNullOrEmpty())
        {
            noFriendsMessage.text = NO_FRIENDS_MESSAGE;
        }
        else
        {
            noFriendsMessage.text = "FRIENDS";
        }
    }

    #region AddFromFacebook
    /// <summary>
    /// this method gets the friends, it then passes them to a method to get the
    /// facebook playfabids, which then calls addfriend for stuff
    /// </summary>
    /// <param name="limit"></param>
    public void GetFacebookFriends(int limit)
    {
        

        // The limit is put straight into the Graph query and caps how many friend ids one call
        // returns.
        FB.API("/me?fields=friends.limit(" + limit + ").fields(id,first_name)", HttpMethod.GET, OnFriendsList);
    }

    private void OnFriendsList(IGraphResult result)
    {
        try
        {
            // Any missing key or unexpected type leads to a null or cast failure here or below,
            // which the catch logs with the raw result.
            Dictionary<string, object> dict = result.ResultDictionary as Dictionary<string, object>;

            
            object friends;
            if (dict.TryGetValue("friends", out friends))
            {
                dict = friends as Dictionary<string, object>;
                if (dict.TryGetValue("data", out friends))
                {
                    //temp list of friend ids
                    List<object> friendsInfo = friends as List<object>;
                    List<string> facebookIDsToLookUp = new List<string>(friendsInfo.Count);

                    // Create a list of some Facebook info to associate with each friend
                    for (int i = 0; i < friendsInfo.Count; ++i)
                    {
                        Dictionary<string, object> friend = friendsInfo[i] as Dictionary<string, object>;
                        Dictionary<string, string> friendInfoData = new Dictionary<string, string>();
                        // Entries that lack an "id" key throw and end the whole import through the
                        // catch.
                        friendInfoData["id"] = friend["id"] as string;
                        friendInfoData["first_name"] = friend["first_name"] as string;
                        facebookIDsToLookUp.Add(friendInfoData["id"]);
                    }

                    // Every Facebook friend found goes into one PlayFab lookup request.
                    GetPlayFabIDsFromFacebookIDs(facebookIDsToLookUp);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("ex:{0} result.ResultList={1} result.ResultDictionary={2}", e.Message, result.ResultList.Stringify(true), result.ResultDictionary.Stringify(true));
            Debug.LogException(e, this);

        }

        
    }

    private void GetPlayFabIDsFromFacebookIDs(List<string> ids)
    {
        getPlayFabIDsFromFacebookIDsRequest.FacebookIDs = ids;
        PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(getPlayFabIDsFromFacebookIDsRequest, OnPlayFabIDsFromFacebookIDs, OnPlayFabError);
    }

    /// <summary>
    /// we automatically call api op for adding friends off this when doing a bulk add
    /// </summary>
    /// <param name="result"></param>
    private void OnPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsResult result)
    {
        List<FacebookPlayFabIdPair> data = result.Data;
        for (int i = 0; i < data.Count; ++i)
        {
            Debug.LogFormat("Facebook Friend: PlayFabID={0} FacebookID={1}", data[i].PlayFabId, data[i].FacebookId);

            // The lookup only logs pairs unless a bulk import started it. Only then is each
            // matched PlayFab id added as a friend.
            if (bulkAdd)
            {
                Debug.LogFormat("Adding PlayFabID={0} with FacebookID {1} as friend", data[i].PlayFabId, data[i].FacebookId);
                AddFriend(data[i].PlayFabId);
            }
        }

        //reset this for next time
        bulkAdd = false;
        // Closes the "ADDING FRIENDS..." loader. Each AddFriend sent above also closes the loader
        // when its own response arrives.
        Singleton<UIManager>.Instance.DismissOverlayLoader();

        //query matchmakable invitable friends
        GetInvitableFacebookFriends();
    }
    #endregion
    

    #region InviteFriends
    public void GetInvitableFacebookFriends()
    {
        string message = string.Format("Join me and play SOLDARO!");
        List<object> filters = new List<object>();
        filters.Add("app_non_users");

        // The "app_non_users" filter limits the dialog to friends who have not installed the game.
        // The data payload carries both sender ids to the recipient.
        FacebookGameRequest(message,
            filtersUsed: filters,
            dataPassed: string.Format("{{\"SenderPlayFabID\":\"{0}\",\"SenderFacebookID\":\"{1}\"}}", PlayFabLogic.PlayFabId, AccessToken.CurrentAccessToken.UserId),
            dialogTitle: "Invite Friends To SOLDARO",
            requestCallback: OnFriendsInvited);
    }

    public void OnFriendsInvited(IAppRequestResult friendsInvitationResult)
    {
        if (friendsInvitationResult.Cancelled)
        {
            Debug.LogWarning("facebook invitation cancelled");
            return;
        }
        if (!string.IsNullOrEmpty(friendsInvitationResult.Error))
        {
            Debug.LogErrorFormat("facebook invitation error: {0}", friendsInvitationResult.Error);
            return;
        }
        Debug.LogFormat("invitation sent, requestID {0} to {1}", friendsInvitationResult.RequestID, friendsInvitationResult.To.Stringify());
    }
    #endregion

    #region ChallengeFriends
    /// <summary>
    /// does a facebook game request for playfab users already in the game that can be
    /// matchmaked
    /// </summary>
    public void GetMatchmakableFacebookFriends()
    {
        string message = string.Format("I challenge you to a SOLDARO match!");
        List<object> filters = new List<object>();
        filters.Add("app_users");

        // The "app_users" filter limits the dialog to friends who already play, so a challenge
        // goes only to people who can take it.
        FacebookGameRequest(message,
            filtersUsed: filters,
            dataPassed: string.Format("{{\"SenderPlayFabID\":\"{0}\",\"SenderFacebookID\":\"{1}\"}}", PlayFabLogic.PlayFabId, AccessToken.CurrentAccessToken.UserId),
            dialogTitle: "Challenge SOLDARO Friends",
            requestCallback: OnFriendsChallenged);
    }

    public void OnFriendsChallenged(IAppRequestResult friendsChallengeResult)
    {
        if (friendsChallengeResult.Cancelled)
        {
            Debug.LogWarning("facebook challenge cancelled");
            return;
        }
        if (!string.IsNullOrEmpty(friendsChallengeResult.Error))
        {
            Debug.LogErrorFormat("facebook challenge error: {0}", friendsChallengeResult.Error);
            return;
        }
        Debug.LogFormat("challenge sent, requestID {0} to {1}", friendsChallengeResult.RequestID, friendsChallengeResult.To.Stringify());
    }
    #endregion

    #region Get SoldaRo FriendsPlayingFB
    //this method will add playfab friends associated with your facebook playfab id, bringing them into your
    //mirror, the new GetFriends method, not the playfab/facebook one, requires to be called after this method is used
    //to refresh your state
    public void GetFacebookFriendsPlayingSoldaRo()
    {
        //do not have linked, we need to go do that
        if (!PlayFabLogic.IsFacebookLinked)
        {
            //listen for a callback
            PlayFabLogic.LinkUnlinkEvent += PlayFabLogicOnLinkUnlinkEvent;

            //log us in to facebook and request to do so, which will trigger linking due to the event watch we just did
            Singleton<PlayFabLogic>.Instance.LoginToFacebook();
            // Stops here. The link event handler calls this method again once Facebook linking
            // succeeds.
            return;
        }

        if(!FB.IsLoggedIn)
        {
            // A linked account can still lack a live Facebook session. After a successful login
            // this method runs again from the top.
            FB.LogInWithReadPermissions(GameConstants.FacebookPermissions,result =>
            {
                if(string.IsNullOrEmpty(result.Error))
                {
                    GetFacebookFriendsPlayingSoldaRo();
                }
                else
                {
                    Debug.LogErrorFormat("FB login failure. error={0}", result.Error);
                }
            });
            return;
        }

        string message = string.Format("I have added you as a friend in SOLDARO!");
        List<object> filters = new List<object>();
        filters.Add("app_users");

        // The chosen recipients come back in the callback and become the friends to add.
        FacebookGameRequest(message,
            filtersUsed: filters,
            dataPassed: string.Format("{{\"SenderPlayFabID\":\"{0}\",\"SenderFacebookID\":\"{1}\"}}", PlayFabLogic.PlayFabId, AccessToken.CurrentAccessToken.UserId),
            dialogTitle: "Bring Facebook Friends",
            requestCallback: OnFacebookFriendsPlayingSoldaRoLoaded);
    }

    //called when we are linked back up with facebook after activating this code
    private void PlayFabLogicOnLinkUnlinkEvent(LoginPathways path, bool state)
    {
        //only link up
        if (path == LoginPathways.Facebook && state)
        {
            //call the original method again, expecting it to work this time
            GetFacebookFriendsPlayingSoldaRo();
        }

        //unsubscribe after any link/unlink
        PlayFabLogic.LinkUnlinkEvent -= PlayFabLogicOnLinkUnlinkEvent;
    }

    //called when request comes back
    private void OnFacebookFriendsPlayingSoldaRoLoaded(IAppRequestResult result)
    {
        if (result.Cancelled)
        {
            Debug.LogWarning("facebook friends addition cancelled");
            return;
        }
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.LogErrorFormat("facebook friends addition error: {0}", result.Error);
            return;
        }

        Debug.LogFormat("friends added, requestID {0} to {1}", result.RequestID, result.To.Stringify());

        // To holds the Facebook ids picked in the dialog. The as-cast gives null if it is another
        // collection type, which is logged below.
        List<string> friendsToAdd = result.To as List<string>;

        if (friendsToAdd.IsNull())
        {
            Debug.LogError("FriendsToAdd is null");
            return;
        }

        //if no one is there, prompt the InviteFriends loop
        if (friendsToAdd.Count == 0)
        {
            // Picking nobody leads to the invite dialog for friends not yet playing.
            GetInvitableFacebookFriends();
        }
        else
        {
            //going to do a bulk add so it will happen automatically
            bulkAdd = true;

            // bulkAdd is set before the lookup, because its handler reads the flag to decide
            // whether to add the matched ids.
            Singleton<UIManager>.Instance.DisplayOverlayLoader("ADDING FRIENDS...");
            GetPlayFabIDsFromFacebookIDs(result.To as List<string>);
        }
    }
    #endregion

    //sends a facebook game request dialog
    private void FacebookGameRequest(string msg, IEnumerable<string> recipients = null, IEnumerable<object> filtersUsed = null, string dataPassed = "", string dialogTitle = "", FacebookDelegate<IAppRequestResult> requestCallback = null)
    {
        // The two nulls are the exclusion list and the maximum number of recipients, so neither is
        // limited here.
        FB.AppRequest(msg, recipients, filtersUsed, null, null, dataPassed, dialogTitle, requestCallback);
    }

    //looks up the playfab ids of players with the given google ids
    public void GetPlayFabIDsFromGoogleIDs(List<string> ids)
    {
        getPlayFabIDsFromGoogleIDsRequest.GoogleIDs = ids;
        PlayFabClientAPI.GetPlayFabIDsFromGoogleIDs(getPlayFabIDsFromGoogleIDsRequest, OnPlayFabIDsFromGoogleIDs, OnPlayFabError);
    }

    private void OnPlayFabIDsFromGoogleIDs(GetPlayFabIDsFromGoogleIDsResult result)
    {
    }

    public void InviteMoreFriends()
    {
        Singleton<AndroidSharePlugin>.Instance.ShareText("Invite Friends", string.Format("Join me and play SOLDARO! {0}", DynamicLinksHandler.AppLink));
    }
}
