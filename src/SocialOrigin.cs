/// <summary>
/// Social network a friend entry comes from.
/// </summary>
public enum SocialOrigin
{
    Undefined = 0,
    Facebook = 1,
    Google = 2
}
