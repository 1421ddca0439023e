using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's name and picture. The bot and the placeholder of a not yet matched opponent have no
/// profile: they show their own name and the default picture, whatever ItemInfo holds.
/// </summary>
public class PlayerScript : ObservableBehaviour<SoldaRoProfile>
{
    public const string BotName = "SOLDARO";
    public const string DefaultOpponentName = "OPPONENT";

    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image playerAvatar;

    private bool isBot;
    private bool isDefaultOpponent;

    public bool IsBot
    {
        get
        {
            return isBot;
        }
        set
        {
            isBot = value;
            SetDefaultUI();
        }
    }

    public bool IsDefaultOpponent
    {
        get
        {
            return isDefaultOpponent;
        }
        set
        {
            isDefaultOpponent = value;
            SetDefaultUI();
        }
    }

    protected override void SetDefaultUI()
    {
        if (IsBot || IsDefaultOpponent || ItemInfo == null)
        {
            ShowName(IsBot ? BotName : DefaultOpponentName);
            ShowAvatar(null);
            return;
        }
        ShowName(ItemInfo.PlayerName);
        ShowAvatar(ItemInfo.PlayerAvatar);
    }

    protected override void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
        if (IsBot || IsDefaultOpponent)
        {
            return;
        }
        switch (args.PropertyName)
        {
            case SoldaRoProfile.PLAYER_NAME:
                ShowName(ItemInfo.PlayerName);
                break;
            case SoldaRoProfile.PLAYER_AVATAR:
                ShowAvatar(ItemInfo.PlayerAvatar);
                break;
        }
    }

    /// <summary>
    /// Opens the profile of the player shown, unless it is the bot, a placeholder or the local
    /// player.
    /// </summary>
    public void OpenProfile()
    {
        if (IsBot || IsDefaultOpponent || ItemInfo == null || ItemInfo.IsLocal)
        {
            return;
        }
        Singleton<UIManager>.Instance.OpenUserPanel(ItemInfo);
    }

    private void ShowName(string name)
    {
        if (playerName != null)
        {
            playerName.SetText(name);
        }
    }

    private void ShowAvatar(Texture2D avatar)
    {
        if (playerAvatar != null)
        {
            playerAvatar.SetAvatar(avatar);
        }
    }
}
