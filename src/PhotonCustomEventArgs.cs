/*
 * Carries a custom event's Data parameter, with the room name and own-event flag supplied by the
 * caller.
 */
using ExitGames.Client.Photon;

public class PhotonCustomEventArgs : PhotonInGameEventArgs
{
    public object CustomEventData;

    public PhotonCustomEventArgs(EventData eventData, string roomName, bool isOwnEvent)
        : base(eventData, roomName, isOwnEvent)
    {
        CustomEventData = eventData[ParameterCode.Data];
    }
}
