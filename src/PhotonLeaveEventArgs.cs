/*
 * Leave event args that copy the IsInactive parameter into IsComingBack.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class PhotonLeaveEventArgs : PhotonInGameEventArgs
{
    /// <summary>
    /// Stays true when the event has no IsInactive parameter.
    /// </summary>
    public bool IsComingBack = true;

    public PhotonLeaveEventArgs(EventData eventData, string roomName)
        : base(eventData, roomName, false)
    {
        if (eventData.Parameters.ContainsKey(ParameterCode.IsInactive))
        {
            IsComingBack = (bool)eventData[ParameterCode.IsInactive];
        }
    }
}
