/*
 * Extracts the fields of a join-room or join-random-room response, whose parameters depend on
 * which server answered. A master server reply yields the game server address, Secret and
 * UnknownParam, while a reply from any other server yields the actor number, player and room
 * properties and the actor list. The fields of the branch not taken keep their defaults.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

public class JoinRoomResponse : PhotonOperationResponseArgs
{
    public bool IsRandom;
    public string RoomName;
    public int ActorNr;
    public string GameServerAddress;
    public Hashtable PlayerProperties;
    public Hashtable RoomProperties;
    public int[] ActorsList;
    public byte UnknownParam;
    public string Secret;

    public JoinRoomResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
        // Only a random join reads RoomName from the response; for any other op code it stays
        // null.
        IsRandom = OpCode == OperationCode.JoinRandomGame;
        if (IsRandom)
        {
            RoomName = operationResponse[ParameterCode.RoomName] as string;
        }

        if (OriginServer == ServerConnection.MasterServer)
        {
            // 226 : MatchMaking
            GameServerAddress = operationResponse[ParameterCode.Address] as string;
            // param #219
            UnknownParam = (byte)operationResponse[(byte)219];
            Secret = operationResponse[ParameterCode.Secret] as string;
            // A nonzero UnknownParam is only logged as a warning, and parsing carries on.
            if (UnknownParam != 0)
            {
                Debug.LogWarningFormat("(byte)(225/226@master).219 = {0} !=0 ", UnknownParam);
            }
        }
        else
        {
            ActorNr = (int)operationResponse[ParameterCode.ActorNr];
            PlayerProperties = (Hashtable)operationResponse[ParameterCode.PlayerProperties];
            RoomProperties = (Hashtable)operationResponse[ParameterCode.GameProperties];
            ActorsList = (int[])operationResponse[ParameterCode.ActorList];
        }
    }
}
