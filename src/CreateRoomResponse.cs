/*
 * Unpacks a create-room operation response into fields, depending on which server answered. A
 * master server reply carries the game server address and the assigned room name. A game server
 * reply carries the local actor number, the player and room properties, and the actor list. Fields
 * belonging to the other server stay at their defaults, so callers must check OriginServer before
 * reading them.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class CreateRoomResponse : PhotonOperationResponseArgs
{
    public string RoomName;
    public int ActorNr;
    public string GameServerAddress;
    public Hashtable PlayerProperties;
    public Hashtable RoomProperties;
    public int[] ActorsList;

    public CreateRoomResponse(OperationResponse operationResponse, ServerConnection server) : base(operationResponse, server)
    {
        if (OriginServer == ServerConnection.MasterServer)
        {
            GameServerAddress = (string)(operationResponse[ParameterCode.Address]);
            RoomName = operationResponse[ParameterCode.RoomName] as string;
        }
        else if (OriginServer == ServerConnection.GameServer)
        {
            ActorNr = (int)(operationResponse[ParameterCode.ActorNr]);
            PlayerProperties = (Hashtable)(operationResponse[ParameterCode.PlayerProperties]);
            RoomProperties = (Hashtable)(operationResponse[ParameterCode.GameProperties]);
            ActorsList = (int[])(operationResponse[ParameterCode.ActorList]);
        }
    }
}
