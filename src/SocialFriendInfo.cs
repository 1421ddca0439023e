/*
 * Observable record of a friend from a social network: id, name, origin, avatar URL and downloaded
 * avatar texture. Only AvatarUrl and Avatar raise change notifications, under URL and AVATAR. The
 * other setters only store the value, so listeners learn only about URL and texture changes.
 */
using System;
using UnityEngine;

[Serializable]
public class SocialFriendInfo : ObservableInfo
{
    private string id;
    private string name;
    public const string URL = "URL";
    private string url;
    private SocialOrigin origin;
    public const string AVATAR = "AVATAR";
    private Texture2D avatar;

    public SocialFriendInfo()
    {
    }

    public string SocialId
    {
        get
        {
            return id;
        }

        set
        {
            // The guard skips only when the stored id is non-null and equal to the new value;
            // assigning null over null simply stores null again.
            if (id != null && id.Equals(value))
            {
                return;
            }

            id = value;
        }
    }

    public string FriendName
    {
        get
        {
            return name;
        }

        set
        {
            if (name != null && name.Equals(value))
            {
                return;
            }

            name = value;
        }
    }

    public string AvatarUrl
    {
        get
        {
            return url;
        }

        set
        {
            if (url != null && url.Equals(value))
            {
                return;
            }

            url = value;
            OnPropertyChanged(URL);
        }
    }

    /// <summary>
    /// Matches the shape of a texture-download callback, and goes through Avatar so the AVATAR
    /// change fires.
    /// </summary>
    public void OnAvatarDownloaded(Texture2D texture)
    {
        Avatar = texture;
    }

    public SocialOrigin Origin
    {
        get
        {
            return origin;
        }

        set
        {
            if (origin == value)
            {
                return;
            }

            origin = value;
        }
    }

    public Texture2D Avatar
    {
        get
        {
            return avatar;
        }

        set
        {
            // Reference comparison on the Unity object, so assigning the same texture again raises
            // nothing.
            if (avatar == value)
            {
                return;
            }

            avatar = value;
            OnPropertyChanged(AVATAR);
        }
    }
}
