/// <summary>
/// Objects whose animation swaps sprites; the name is the folder under
/// "Spritesheets/Animated/" that holds the sprites of each DpiRange.
/// </summary>
public enum AnimatedObject
{
    Loader = 0,
    Tile = 1,
    Cheer = 2
}
