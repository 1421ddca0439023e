/// <summary>
/// Where the splash screen leads.
/// </summary>
public enum SplashScreenDestination
{
    Tutorial = 0,
    Auth = 1,
    Menu = 2
}
