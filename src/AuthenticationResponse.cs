/*
 * Wraps the operation response to an authentication request, together with the server that sent
 * it.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class AuthenticationResponse : PhotonOperationResponseArgs
{
    public AuthenticationResponse(OperationResponse response, ServerConnection server) : base(response, server)
    {

    }
}
