/*
 * Wraps a leave-room response; all it carries is the base op code, return code, message and
 * server.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class LeaveRoomResponse : PhotonOperationResponseArgs
{
    public LeaveRoomResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
    }
}
