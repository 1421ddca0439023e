/// <summary>
/// Kinds of game; a game id ends with "-" and the name, and every type after Practice is played
/// online.
/// </summary>
public enum GameTypes
{
    Undefined = 0,
    Practice = 1,
    Random = 2,
    Challenge = 3
}
