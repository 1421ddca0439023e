/// <summary>
/// Cheers drawn at random (1 to 3); the name picks the sprite "Cheer-{name}Move".
/// </summary>
public enum CheerTypes
{
    Good = 1,
    Great = 2,
    Awesome = 3
}
