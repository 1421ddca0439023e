/*
 * Toggles a player's friendship from a single button. Whether they are a friend is always read
 * live from WCFriendsManager's list. Setting FriendId or enabling the object redraws the button. A
 * click adds or removes the friend, and the completion callback redraws the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendScript: MonoBehaviour
{
    [SerializeField]
    private Button FriendButton;
    [SerializeField]
    private Text FriendButtonText;
    [SerializeField]
    private Image FriendButtonIcon;

    private string _friendId;
    public string FriendId
    {
        get { return _friendId; }
        // The UI is refreshed when the id changes, or when no id was held before. Assigning the
        // same non-empty id again does nothing.
        set
        {
            if (string.IsNullOrEmpty(_friendId)||!_friendId.Equals(value))
            {
                _friendId = value;
                SetButtonUI(IsFriend);
            }
        }
    }

    /// <summary>
    /// Membership test against the manager's list for the current FriendId. It is re-evaluated on
    /// every read.
    /// </summary>
    public bool IsFriend
    {
        get { return WCFriendsManager.Instance.SoldaRoFriendsList.Contains(FriendId); }
    }

    void Start()
    {
        FriendButton.SetOnClick(AddOrRemoveFriend);
    }

    void OnEnable()
    {
        // Without an id there is nothing to look up, so the button keeps its previous look.
        if (!FriendId.IsNullOrEmpty())
        {
            SetButtonUI(IsFriend);
        }
    }

    private void SetButtonUI(bool isFriend)
    {
        if (isFriend)
        {
            FriendButtonText.SetText("REMOVE FROM FRIENDS");
            FriendButtonIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-FriendRemove"));
        }
        else
        {
            FriendButtonText.SetText("ADD AS A FRIEND");
            FriendButtonIcon.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-FriendAdd"));
        }
    }

    /// <summary>
    /// The choice is made on the live IsFriend value at click time.
    /// </summary>
    public void AddOrRemoveFriend()
    {
        if (IsFriend)
        {
            WCFriendsManager.Instance.RemoveFriend(FriendId, OnFriendRemoved);
        }
        else
        {
            WCFriendsManager.Instance.AddFriend(FriendId, OnFriendAdded);
        }
    }

    /// <summary>
    /// Sets the friend state directly instead of re-reading the list.
    /// </summary>
    private void OnFriendAdded()
    {
        SetButtonUI(true);
    }

    private void OnFriendRemoved()
    {
        SetButtonUI(false);
    }
}
