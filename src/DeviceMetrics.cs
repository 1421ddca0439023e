using UnityEngine;

/// <summary>
/// Class to handle device metrics.
/// Call GetAndroidMetrics() to get DensityDPI, BaseDpi, HeightPixels and WidthPixels.
/// </summary>

public class DeviceMetrics : Singleton<DeviceMetrics>
{
    // Set to adjust custom scaling based on SpriteDpiRange.
    // scale (0) x1, mdpi (0.33) x1.5, hdpi (0.5) x2, xhdpi (0.66) x2,
    // xxhdpi (1) x3, xxxhdpi (1.5) x4, hdpi-16:9 (0.66*(16/9)=1.17) x5, xhdpi-16:9 (1*(16/9)=1.77 x6).

    public DpiRange dpiRange;

    // Custom inverse DPI scales according to DpiRange.

    private static float[] dpiScales = { 0.33f, 0.5f, 0.66f, 1f };
    public float DpiScale
    {
        // The enum value minus one indexes dpiScales, so only values 1 to 4 are valid and any
        // other throws IndexOutOfRangeException.
        get { return dpiScales[(int)dpiRange - 1]; }
    }

    // Android density dpi.

    public static int DensityDPI { get; protected set; }

    // Android screen height in pixels.

    public static int HeightPixels { get; protected set; }

    // Android screen width in pixels.

    public static int WidthPixels { get; protected set; }

    // Get Android metrics according to https://developer.android.com/reference/android/util/DisplayMetrics.

    private static void GetAndroidMetrics()
    {
        // Each JNI reference is released by its own using block, innermost first.
        using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics"))
            {
                using (AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject manager = activity.Call<AndroidJavaObject>("getWindowManager"))
                    {
                        using (AndroidJavaObject display = manager.Call<AndroidJavaObject>("getDefaultDisplay"))
                        {
                            display.Call("getMetrics", metrics);
                            DensityDPI = metrics.Get<int>("densityDpi");
                            HeightPixels = metrics.Get<int>("heightPixels");
                            WidthPixels = metrics.Get<int>("widthPixels");
                        }
                    }
                }
            }
        }
    }

    private static void GetMetrics()
    {

        DensityDPI = (int)Screen.dpi;
        HeightPixels = Screen.height;
        WidthPixels = Screen.width;
    }

    private void SetAndroidDpiRange()
    {
        // Lower bounds are inclusive: 180 gives hdpi, 320 falls in 270 to 399 and gives xhdpi, and
        // 400 or more gives xxhdpi.
        if (DensityDPI < 180)
            dpiRange = DpiRange.mdpi;
        else if (DensityDPI >= 180 && DensityDPI < 270)
            dpiRange = DpiRange.hdpi;
        else if (DensityDPI >= 270 && DensityDPI < 400)
            dpiRange = DpiRange.xhdpi;
        else
            dpiRange = DpiRange.xxhdpi;
    }

    private void SetDpiRange()
    {
        dpiRange = DpiRange.xxhdpi;
    }

    // Load sprites with dpi.

    private void Awake()
    {
        // Metrics must be read before the range is chosen, and the range must be chosen before any
        // sprites load. Only Android has the Java bridge; elsewhere (the editor too) the screen's
        // metrics and the fixed range are used.
        if (Application.platform == RuntimePlatform.Android)
        {
            GetAndroidMetrics();
            SetAndroidDpiRange();
        }
        else
        {
            GetMetrics();
            SetDpiRange();
        }
        SpriteDpiManager.LoadSprites(dpiRange);
        SpriteDpiManager.LoadAnimatedSprites(dpiRange);
    }
}
