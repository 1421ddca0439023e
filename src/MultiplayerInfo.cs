/*
 * Serializable records for multiplayer state. A pending event pairs an event code with a filter. A
 * player's in-game info holds the id, score, peak, multiplier, wordukens and word statistics, and
 * is built either from a player number alone or from a dictionary read off the network.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

[Serializable]
public class PendingEventInfo
{
    #region Public Fields
    public CustomEventCodes EventCode;
    public int EventFilter;
    #endregion Public Fields
    public override string ToString()
    {
        return string.Format("PendingEvent:Code={0}:Filter={1}",
                             EventCode.Stringify(),
                             EventFilter);
    }
}
[Serializable]
public class PlayerInGameInfo
{
    public string Id = string.Empty;
    public int PlayerNumber;
    public int Score;
    public int Peak;
    public int Multiplier = 1;

    /// <summary>
    /// Never returns null: a missing array is replaced by an empty one, which is then kept.
    /// </summary>
    public WordukenInfo[] Wordukens
    {
        get
        {
            if (this.wordukens.IsNull())
            {
                this.wordukens = new WordukenInfo[0];
            }
            return this.wordukens;
        }
        set
        {
            this.wordukens = value;
        }
    }
    public string BestWord = string.Empty;
    public string LongestWord = string.Empty;
    public int AverageScore = -1;
    public int AverageLength = -1;

    WordukenInfo[] wordukens;

    public PlayerInGameInfo(int actorNr)
    {
        this.PlayerNumber = actorNr;
    }

    /// <summary>
    /// Reads "id" and the "w" list. Each entry in the list becomes a WordukenInfo tagged with this
    /// player and its position in the list.
    /// </summary>
    public PlayerInGameInfo(IDictionary<string, object> data, int actorNr)
    {
        PlayerNumber = actorNr;

        Id = data["id"] as string;

        System.Collections.IList wData = data["w"] as System.Collections.IList;
        Wordukens = new WordukenInfo[wData.Count];
        for (int i = 0; i < wData.Count; i++)
        {
            Wordukens[i] = new WordukenInfo(actorNr, i, wData[i] as IDictionary<string, object>);
        }
    }

    public PlayerInGameInfo(string playerId, int actorNr)
    {
        Id = playerId;
        this.PlayerNumber = actorNr;
    }
}
