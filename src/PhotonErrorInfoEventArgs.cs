/*
 * Holds the Info text of an error-info event from the game server; the event is never flagged as
 * the local player's own.
 */
using ExitGames.Client.Photon;

public class PhotonErrorInfoEventArgs : PhotonInGameEventArgs
{
    public string DebugMessage;

    public PhotonErrorInfoEventArgs(EventData eventData, string roomName)
        : base(eventData, roomName, false)
    {
        DebugMessage = (string)eventData[ParameterCode.Info];
    }
}
