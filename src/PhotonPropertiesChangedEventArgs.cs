/*
 * Carries the Properties hashtable of a properties-changed event; UpdatedProperties is null when
 * that parameter is not a Hashtable.
 */
using ExitGames.Client.Photon;

public class PhotonPropertiesChangedEventArgs : PhotonInGameEventArgs
{
    public Hashtable UpdatedProperties;

    public PhotonPropertiesChangedEventArgs(EventData eventData, string roomName, bool isOwnEvent)
        : base(eventData, roomName, isOwnEvent)
    {
        UpdatedProperties = eventData[ParameterCode.Properties] as Hashtable;
    }
}
