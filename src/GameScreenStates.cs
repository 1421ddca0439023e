/// <summary>
/// What the game screen is doing; input on the grid is enabled only while Playing.
/// </summary>
public enum GameScreenStates
{
    Undefined = 0,
    MainMenu,
    SelectingWorduken,
    Generating,
    Playing,
    Paused,
    Clearing,
    Replay,
    WaitingForOpponent,
    GameOver,
    Quitting
}
