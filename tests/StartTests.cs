/*
 * Checks the first start, the back button, and how device metrics are derived. The start and quit
 * tests drive a separate host process with no server URL and read what its show commands print.
 * The metrics test builds the component in this process under a faked platform, restoring the
 * shared setting afterwards.
 */
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartShowsTheTutorialOnceThenSignIn()
    {
        var host = new HostProcess();
        string first = host.Run(null, "wait 3", "show", "click NextButton", "wait 2", "show", "click SkipButton", "wait 1", "show");
        Assert.Contains("panel: TutorialPanel", first);
        Assert.Contains("SelectionContent: PLAN - 6", first);
        // The text before the first SignIn line must end with the AuthPanel header, so SignIn sits
        // directly under the panel reached after skipping the tutorial.
        Assert.EndsWith("panel: AuthPanel", first.Substring(0, first.IndexOf("  SignIn")).TrimEnd());

        // A second run on the same host goes straight to sign-in, so the tutorial is shown only
        // once.
        string second = host.Run(null, "wait 3", "show");
        Assert.StartsWith("panel: AuthPanel", second);
    }

    [Fact]
    public void OffAndroidTheDeviceMetricsComeFromTheScreenAndTheRangeIsTheFixedOne()
    {
        UnityEngine.RuntimePlatform platform = StandInSettings.Platform;
        // The platform is a shared static setting, so it is saved above and restored in finally.
        StandInSettings.Platform = UnityEngine.RuntimePlatform.LinuxEditor;
        var go = new UnityEngine.GameObject("DeviceMetrics-Test");
        try
        {
            DeviceMetrics metrics = go.AddComponent<DeviceMetrics>();
            Assert.Equal(DpiRange.xxhdpi, metrics.dpiRange);
            Assert.Equal(StandInSettings.ScreenWidth, DeviceMetrics.WidthPixels);
        }
        finally
        {
            StandInSettings.Platform = platform;
            UnityEngine.Object.Destroy(go);
        }
    }

    [Fact]
    public void BackOnARootPanelAsksBeforeQuitting()
    {
        var host = new HostProcess();
        string output = host.Run(null, "wait 3", "click SkipButton", "wait 1", "back", "wait 1", "show", "click NO", "wait 1", "show", "back", "wait 1", "click YES", "wait 1", "show");
        string[] panels = output.Split('\n').Where(line => line.StartsWith("panel:")).ToArray();
        // Only two panel lines: the quit dialog, then AuthPanel after NO; the show after YES
        // prints none.
        Assert.Equal(new[] { "panel: GenericDialogPanel (over AuthPanel)", "panel: AuthPanel" }, panels);
        Assert.Contains("ContentText: ARE YOU SURE YOU WANT TO QUIT?", output);
    }
}
