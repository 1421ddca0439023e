/*
 * Base args for operation responses, keeping the op code, return code, debug message and answering
 * server; subclasses read further parameters in their own constructors.
 */
using ExitGames.Client.Photon;
using System;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonOperationResponseArgs : EventArgs
{
    public PhotonOperationResponseArgs(OperationResponse operationResponse, ServerConnection server)
    {
        this.OriginServer = server;
        this.OpCode = operationResponse.OperationCode;
        this.DebugMessage = operationResponse.DebugMessage;
        this.ReturnCode = operationResponse.ReturnCode;
    }

    /// <summary>
    /// Protected setters let subclasses such as WebRpcResponse overwrite these after the base
    /// constructor has run.
    /// </summary>
    public byte OpCode { get; protected set; }

    public int ReturnCode { get; protected set; }

    public string DebugMessage { get; protected set; }

    public ServerConnection OriginServer { get; protected set; }
}
