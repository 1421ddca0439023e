/*
 * Base for game-server event args, adding the room name, the own-event flag and the sender's actor
 * number.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonInGameEventArgs : PhotonEventArgs
{
    public bool IsOwnEvent;
    public string RoomName;
    public int ActorNr;

    public PhotonInGameEventArgs(EventData eventData, string roomName, bool isOwnEvent)
        : base(eventData, ServerConnection.GameServer)
    {
        IsOwnEvent = isOwnEvent;
        RoomName = roomName;
        if (eventData.Parameters.ContainsKey(ParameterCode.ActorNr))
        {
            // ActorNr stays 0 when the event carries no actor number.
            ActorNr = (int)eventData[ParameterCode.ActorNr];
        }
    }
}
