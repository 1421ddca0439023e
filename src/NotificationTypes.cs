/// <summary>
/// Kinds of in-game notification banners.
/// </summary>
public enum NotificationTypes
{
    NoInternet = 0,
    OpponentJoined,
    OpponentResigned,
    RoundEnded,
    GameTimeOut,
    GameEnded,
    InvitationReceived,
    InvitationUpdated
}
