/*
 * Reads a web RPC response's path, return code, parameters and message, each through TryGetValue
 * so that a missing entry gives null. The message replaces the DebugMessage set by the base
 * constructor.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

public class WebRpcResponse : PhotonOperationResponseArgs
{
    public string Name { get; private set; }

    public int WebRpcReturnCode;

    public Dictionary<string, object> Parameters { get; private set; }

    public WebRpcResponse(OperationResponse response, ServerConnection server)
        : base(response, server)
    {
        object value;

        response.Parameters.TryGetValue(ParameterCode.UriPath, out value);
        this.Name = value as string;

        response.Parameters.TryGetValue(ParameterCode.WebRpcReturnCode, out value);
        // The return code arrives boxed as a byte; when absent, WebRpcReturnCode is -1, while a
        // stored 0 gives 0.
        this.WebRpcReturnCode = (value != null ? (byte)value : -1);

        response.Parameters.TryGetValue(ParameterCode.WebRpcParameters, out value);
        this.Parameters = value as Dictionary<string, object>;

        response.Parameters.TryGetValue(ParameterCode.WebRpcReturnMessage, out value);
        this.DebugMessage = value as string;
    }

    public override string ToString()
    {
        // Prints the name, then the return code, then the parameters, then the quoted message, as
        // in name=1: params "message".
        return string.Format("{0}={2}: {1} \"{3}\"", this.Name, this.Parameters.Stringify(), this.WebRpcReturnCode, this.DebugMessage);
    }
}
