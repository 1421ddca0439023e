/*
 * Shows another user's profile. setUser passes the profile to the child player view, its Id to the
 * friend view and its stats to the stats view, and it expects all three children to exist.
 */
using UnityEngine.UI;

public class UserStatsPanel : PanelScript
{
    PlayerScript playerScript;
    FriendScript friendScript;
    ObservableStats statsScript;

    protected override void Awake()
    {
        base.Awake();
        playerScript = GetComponentInChildren<PlayerScript>();
        friendScript = GetComponentInChildren<FriendScript>();
        statsScript = GetComponentInChildren<ObservableStats>();
    }

    public void setUser(SoldaRoProfile userProfile)
    {
        playerScript.ItemInfo = userProfile;
        friendScript.FriendId = userProfile.Id;
        statsScript.ItemInfo = userProfile.Stats;
    }
}
