/*
 * Builds RoomsList from the event's GameList hashtable, turning each key and its property
 * hashtable into a PhotonRoomInfo keyed by room name, always tagged as coming from the master
 * server.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

public class PhotonGameListEventArgs : PhotonEventArgs
{
    public Dictionary<string, PhotonRoomInfo> RoomsList;

    public PhotonGameListEventArgs(EventData eventData)
        : base(eventData, ServerConnection.MasterServer)
    {
        Hashtable gameList = eventData.Parameters[ParameterCode.GameList] as Hashtable;
        this.RoomsList = new Dictionary<string, PhotonRoomInfo>(gameList.Count);
        foreach (object k in gameList.Keys)
        {
            string key = k as string;
            Hashtable values = gameList[key] as Hashtable;
            // The same name serves as the dictionary key and as the room name passed to RoomInfo.
            this.RoomsList.Add(key, new PhotonRoomInfo(key, values));
        }
    }
}
