/*
 * Wraps a join-lobby response; all it carries is the base op code, return code, message and
 * server.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class JoinLobbyResponse : PhotonOperationResponseArgs
{
    public JoinLobbyResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
    }
}
