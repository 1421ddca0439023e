/// <summary>
/// Result codes of the game server's WebRPCs and webhooks; 0 is success.
/// </summary>
public enum WebErrors
{
    UNKNOWN_ERROR = 1,
    GAME_NOT_FOUND = 2,
    EVENT_FAILURE = 3,
    MAX_GAMES_REACHED = 4
}
