/// <summary>
/// Game states as the server sends them ("s"). GameInfo adds to and offsets these values:
/// UnmatchedPlaying to P2Waiting are consecutive (+2 on the opponent's join, Playing + player
/// number), every P1 state is directly followed by its P2 state (P1Canceled by P2Rejected), and
/// the states that end a game come after Blocked.
/// </summary>
public enum GameStates
{
    Undefined = 0,
    UnmatchedPlaying = 1,
    UnmatchedWaiting = 2,
    Playing = 3,
    P1Waiting = 4,
    P2Waiting = 5,
    Blocked = 6,
    P1Resigned = 7,
    P2Resigned = 8,
    P1Canceled = 9,
    P2Rejected = 10,
    MatchmakingTimedOut = 11,
    EndedDraw = 12,
    EndedP1Won = 13,
    EndedP2Won = 14,
    TimedOutDraw = 15,
    TimedOutP1Won = 16,
    TimedOutP2Won = 17
}
