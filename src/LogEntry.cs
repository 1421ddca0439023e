using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// One captured log entry; every field stays null until set, since nothing here initializes them.
/// </summary>
internal class LogEntry
{
    /// <summary>
    /// A human-readable error message.
    /// </summary>
    public string Message;
    /// <summary>
    /// A trace of where the error occurred.
    /// </summary>
    public string StackTrace;
    /// <summary>
    /// The type of log that was captured.
    /// </summary>
    public string Type;
    /// <summary>
    /// The player's PlayFab identifier, suitable for looking up in PlayStream event data.
    /// </summary>
    public string PlayFabId;
    /// <summary>
    /// The game build version issuing the log.
    /// </summary>
    public string BuildVersion;
}
