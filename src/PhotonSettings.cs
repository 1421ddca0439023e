/*
 * A ScriptableObject asset holding Photon connection, region, logging and low-level transport
 * settings as public fields with defaults; the class only stores them and does not apply them
 * itself.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;


public class PhotonSettings : ScriptableObject
{
    public string AppId;

    public string AppVersion;
    
    public string MasterServerAddress;
    
    public ConnectionProtocol UsedProtocol = ConnectionProtocol.Udp;

    public bool ConnectToBestServer;

    public bool AutoJoinDefaultLobby;

    public bool GetLobbiesStats;

    public int LimitOfUnreliableCommands;

    public bool LogEvents;

    public bool LogOpResponse;

    public bool LogClientState;

    public bool LogSatutsCode;

    public bool DispatchAndSendAllInOneFrame = true;

    /// <summary>
    /// With the defaults, outgoing commands go every 100 ms and incoming ones are dispatched every
    /// 10 ms, ten times as often.
    /// </summary>
    public int SendIntervalMilliSeconds = 100;

    public int DispatchIncomingIntervalMilliSeconds = 10;
    /// <summary>
    /// Int32.MaxValue sets no practical cap per frame.
    /// </summary>
    public int MaxDispatchPerFrame = Int32.MaxValue;

    public bool RunInBackground = true;

    public string DefaultPreferredRegion = "eu";
    /// <summary>
    /// Single.MaxValue lets every region through the ping filter.
    /// </summary>
    public float MaxAllowedPingPerRegion = Single.MaxValue;

    public bool AlwaysCreateRoomIfNotFound = true;

    public DebugLevel DebugLevel = DebugLevel.ALL;

    public bool VisualDebugOn = true;

    #region Low-Level traffic setup

    public bool TrafficStatsEnabled = true;

    public bool LogAllTrafficStats = true;

    #endregion

    #region Low-Level Fields

    public bool CrcEnabled = true;

    public bool SendEventsReliableByDefault = true;

    public int DisconnectTimeout = 10000;

    public int SentCountAllowance = 8;

    public byte QuickResendAttempts = 3;

    public int MaximumTransferUnit = 520;

    #endregion
}
