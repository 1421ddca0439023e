// Settings of the stand-ins (not part of any outside product): where the stand-in server is, and
// what the device stand-in answers. The host sets them from its options; tests set them directly.
using System;
using System.Collections.Generic;

public static class StandInSettings
{
    /// <summary>The stand-in server that answers for every outside host the code names.</summary>
    public static string ServerUrl = "http://127.0.0.1:5080";

    /// <summary>The device's storage folder (Application.persistentDataPath, PlayerPrefs).</summary>
    public static string DataPath = "data";

    /// <summary>The picture file that the camera and gallery stand-ins answer with.</summary>
    public static string PicturePath;

    /// <summary>Seed of UnityEngine.Random; null for a time-based seed.</summary>
    public static int? Seed;

    /// <summary>The platform that Application.platform answers; the Android bridge works only on Android.</summary>
    public static UnityEngine.RuntimePlatform Platform = UnityEngine.RuntimePlatform.Android;

    /// <summary>Display metrics that the device stand-in answers.</summary>
    public static int ScreenWidth = 1080, ScreenHeight = 1920, DensityDpi = 420;

    /// <summary>Maps an outside URL (Cloudinary, *.playfabapi.com, picture hosts) onto the stand-in server.</summary>
    public static string MapUrl(string url)
    {
        if (string.IsNullOrEmpty(url) || url.StartsWith(ServerUrl, StringComparison.Ordinal))
        {
            return url;
        }
        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
        {
            return url;
        }
        return ServerUrl.TrimEnd('/') + uri.PathAndQuery;
    }
}
