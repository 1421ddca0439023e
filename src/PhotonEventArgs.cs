/*
 * Base for the event args types here, keeping the raw event code, its parameter dictionary and the
 * server it came from.
 */
using System;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonEventArgs : EventArgs
{
    public bool IsCustomEvent;
    public byte EventCode;

    public object RawData;

    public ServerConnection Server;

    public PhotonEventArgs(EventData eventData, ServerConnection server)
    {
        EventCode = eventData.Code;
        // Codes below 204 count as custom: 203 gives true, while 204 and above give false.
        IsCustomEvent = EventCode < 204;
        RawData = eventData.Parameters;
        Server = server;
    }
}
