/*
 * Pairs each region name in the response with the server address at the same index, building
 * RegionServers keyed by region.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class GetRegionsResponse : PhotonOperationResponseArgs
{
    public Dictionary<string, string> RegionServers;

    public GetRegionsResponse(OperationResponse operationResponse, ServerConnection server)
        : base(operationResponse, server)
    {
        string[] regions = operationResponse[ParameterCode.Region] as string[];
        string[] servers = operationResponse[ParameterCode.Address] as string[];
        int count = regions.Length;
        this.RegionServers = new Dictionary<string, string>(count);
        for (int i = 0; i < count; i++)
        {
            // Dictionary.Add throws on a repeated key, so each region name must appear once;
            // servers[i] must exist for every regions[i].
            this.RegionServers.Add(regions[i], servers[i]);
        }
    }
}
