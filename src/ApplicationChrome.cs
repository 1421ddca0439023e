/*
 * Turns the wanted status bar and navigation bar states into three values: window flags to add,
 * window flags to clear, and a system UI visibility mask. It then applies them to the current
 * Android activity's window through Java calls. The status bar cases decide fullscreen against
 * force-not-fullscreen. The navigation bar cases change only translucency and visibility. A bar
 * left Unknown adds nothing to any of the three values.
 */
using UnityEngine;

/// <summary>
/// The Android status bar (top) and navigation bar (bottom): shown, shown over the content,
/// translucent over the content, or hidden. The states go to the activity's window as its flags
/// and system UI visibility.
/// </summary>
public static class ApplicationChrome
{
    /// <summary>
    /// Unknown is the default value, so both properties read Unknown until setBarStates first runs.
    /// </summary>
    public enum States
    {
        Unknown,
        Visible,
        VisibleOverContent,
        TranslucentOverContent,
        Hidden
    }

    // android.view.View system UI visibility flags
    private const int SYSTEM_UI_FLAG_LAYOUT_STABLE = 0x100;
    private const int SYSTEM_UI_FLAG_HIDE_NAVIGATION = 0x2;
    private const int SYSTEM_UI_FLAG_FULLSCREEN = 0x4;
    private const int SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION = 0x200;
    private const int SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN = 0x400;
    private const int SYSTEM_UI_FLAG_IMMERSIVE_STICKY = 0x1000;

    // android.view.WindowManager.LayoutParams flags
    private const int FLAG_FULLSCREEN = 0x400;
    /// <summary>
    /// FLAG_FULLSCREEN and SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN are both 0x400, but they go to
    /// different calls, so they never mix.
    /// </summary>
    private const int FLAG_FORCE_NOT_FULLSCREEN = 0x800;
    private const int FLAG_LAYOUT_IN_SCREEN = 0x100;
    private const int FLAG_TRANSLUCENT_STATUS = 0x4000000;
    private const int FLAG_TRANSLUCENT_NAVIGATION = 0x8000000;

    /// <summary>
    /// Holds the last requested state, set before any flag is worked out; it does not read the
    /// window's real state.
    /// </summary>
    public static States StatusBarState { get; private set; }

    public static States NavigationBarState { get; private set; }

    public static void setBarStates(States statusBar, States navigationBar)
    {
        StatusBarState = statusBar;
        NavigationBarState = navigationBar;

        int windowFlags = 0;
        int clearedFlags = 0;
        // Every combination keeps LAYOUT_STABLE. Example: Hidden for both bars gives visibility
        // 0x1706, added flags 0x500 and cleared flags 0xC000800.
        int visibility = SYSTEM_UI_FLAG_LAYOUT_STABLE;

        // Unknown matches no case, so the status bar's flags on the window stay as an earlier call
        // left them.
        switch (statusBar)
        {
            case States.Visible:
                windowFlags |= FLAG_FORCE_NOT_FULLSCREEN;
                clearedFlags |= FLAG_FULLSCREEN | FLAG_TRANSLUCENT_STATUS;
                break;
            case States.VisibleOverContent:
                windowFlags |= FLAG_FORCE_NOT_FULLSCREEN | FLAG_LAYOUT_IN_SCREEN;
                clearedFlags |= FLAG_FULLSCREEN | FLAG_TRANSLUCENT_STATUS;
                visibility |= SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN;
                break;
            case States.TranslucentOverContent:
                windowFlags |= FLAG_FORCE_NOT_FULLSCREEN | FLAG_LAYOUT_IN_SCREEN | FLAG_TRANSLUCENT_STATUS;
                clearedFlags |= FLAG_FULLSCREEN;
                visibility |= SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN;
                break;
            case States.Hidden:
                windowFlags |= FLAG_FULLSCREEN | FLAG_LAYOUT_IN_SCREEN;
                clearedFlags |= FLAG_FORCE_NOT_FULLSCREEN | FLAG_TRANSLUCENT_STATUS;
                visibility |= SYSTEM_UI_FLAG_FULLSCREEN | SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN | SYSTEM_UI_FLAG_IMMERSIVE_STICKY;
                break;
        }

        switch (navigationBar)
        {
            case States.Visible:
                clearedFlags |= FLAG_TRANSLUCENT_NAVIGATION;
                break;
            case States.VisibleOverContent:
                clearedFlags |= FLAG_TRANSLUCENT_NAVIGATION;
                visibility |= SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION;
                break;
            case States.TranslucentOverContent:
                windowFlags |= FLAG_TRANSLUCENT_NAVIGATION;
                visibility |= SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION;
                break;
            case States.Hidden:
                clearedFlags |= FLAG_TRANSLUCENT_NAVIGATION;
                visibility |= SYSTEM_UI_FLAG_HIDE_NAVIGATION | SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION | SYSTEM_UI_FLAG_IMMERSIVE_STICKY;
                break;
        }

        // Each using block releases its Java reference once the window and decor view calls are
        // done.
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaObject window = activity.Call<AndroidJavaObject>("getWindow"))
                {
                    // Clearing drops flags that an earlier call set and the new states do not
                    // want; no flag is both added and cleared in one call.
                    window.Call("clearFlags", clearedFlags);
                    window.Call("addFlags", windowFlags);
                    using (AndroidJavaObject decorView = window.Call<AndroidJavaObject>("getDecorView"))
                    {
                        decorView.Call("setSystemUiVisibility", visibility);
                    }
                }
            }
        }
    }
}
