/*
 * Carries a find-friends operation response and its origin server, passing both to the base class;
 * FriendsList is not set here.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class FindFriendsResponse : PhotonOperationResponseArgs
{
    public List<FriendInfo> FriendsList;

    public FindFriendsResponse(OperationResponse operationResponse,ServerConnection server) : base(operationResponse, server)
    {

    }
}
