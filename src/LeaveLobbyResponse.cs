/*
 * Wraps a leave-lobby response; all it carries is the base op code, return code, message and
 * server.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class LeaveLobbyResponse : PhotonOperationResponseArgs
{
    public LeaveLobbyResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
    }
}
