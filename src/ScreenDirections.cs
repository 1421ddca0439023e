/// <summary>
/// Panel transition directions; PanelScript caches triggers for values 1 to 4.
/// </summary>
public enum ScreenDirections
{
    Undefined = 0,
    Top = 1,
    Bottom = 2,
    Left = 3,
    Right = 4
}
