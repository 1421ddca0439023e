/// <summary>
/// The dialogs that DialogUIScript fills.
/// </summary>
public enum DialogTypes
{
    /// <summary>
    /// Undefined is 0 and each later member takes the next integer, so PurchaseConfirmation is 19;
    /// inserting a member renumbers every member after it.
    /// </summary>
    Undefined = 0,
    Quit,
    LogOut,
    Errors,
    InternetAccessLost,
    ChallengeOpponent,
    PlayerInvitation,
    CancelInvitation,
    CancelRandom,
    GameDeletion,
    GameResignation,
    GameLimitReached,
    ValidationConfirmation,
    UseWorduken,
    WordukenLimitReached,
    LoseWordukenOnQuit,
    LoseWordukenOnJump,
    LoseWordukenOnClearAll,
    LoseWordukenOnClearLast,
    PurchaseConfirmation
}
