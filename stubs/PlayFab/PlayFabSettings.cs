// Stand-in for the PlayFab client SDK (PlayFab): the title's settings.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>The title the client talks for; requests go to the stand-in server (StandInSettings.ServerUrl).</summary>
        public static string TitleId;
    }
}
