using UnityEngine;

/// <summary>
/// One row of a ListView, showing one ObservableInfo. A row of a player profile shows it through
/// the PlayerScript (and the FriendScript) of the row.
/// </summary>
public class ListItem : ObservableBehaviour<ObservableInfo>
{
    public ObservableInfo Info
    {
        get { return ItemInfo; }
        set { ItemInfo = value; }
    }

    protected override void SetDefaultUI()
    {
        SoldaRoProfile profile = Info as SoldaRoProfile;
        if (profile == null)
        {
            return;
        }
        PlayerScript player = GetComponentInChildren<PlayerScript>();
        if (player != null)
        {
            player.ItemInfo = profile;
        }
        FriendScript friend = GetComponentInChildren<FriendScript>();
        if (friend != null)
        {
            friend.FriendId = profile.Id;
        }
    }
}
