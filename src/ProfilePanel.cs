/*
 * On each Init, fills the child player and stats views from the local PlayFab profile; if that
 * profile is null, the views keep whatever they showed before.
 */
using UnityEngine.UI;

public class ProfilePanel : PanelScript
{
    PlayerScript playerScript;
    ObservableStats statsScript;

    protected override void Awake()
    {
        base.Awake();
        playerScript = GetComponentInChildren<PlayerScript>();
        statsScript = GetComponentInChildren<ObservableStats>();
    }

    protected override void Init()
    {
        base.Init();
        SetLocalUser();
    }

    void SetLocalUser()
    {
        if (!PlayFabLogic.LocalProfile.IsNull())
        {
            var userProfile = PlayFabLogic.LocalProfile;
            playerScript.ItemInfo = userProfile;
            statsScript.ItemInfo = userProfile.Stats;
        }
    }
}
