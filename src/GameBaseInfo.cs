using System;

/// <summary>
/// What every game has: its id (the room name), when it was created and last updated (UTC), its
/// language and the region of its server.
/// </summary>
[Serializable]
public class GameBaseInfo : ObservableInfo
{
    public string Id { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime LastUpdatedTimeStamp { get; set; }

    public Languages Language { get; set; }

    public string Region { get; set; }
}
