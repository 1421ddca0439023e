/// <summary>
/// Sprite density ranges; DeviceMetrics indexes its scales with the value minus one.
/// </summary>
public enum DpiRange
{
    mdpi = 1,
    hdpi = 2,
    xhdpi = 3,
    xxhdpi = 4
}
