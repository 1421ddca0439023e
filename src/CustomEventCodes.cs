/// <summary>
/// The game's own Photon event codes; codes from 204 up belong to Photon itself.
/// </summary>
public enum CustomEventCodes : byte
{
    Undefined = 0,
    InitGame = 1,
    JoinGame = 2,
    EndOfTurn = 3,
    EndOfRound = 4,
    NewRound = 5,
    EndOfGame = 6,
    WordukenUsed = 7,
    Resign = 8
}
