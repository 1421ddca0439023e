// Stand-in for the game's PlayFab back end (the title's player data): the accounts, session
// tickets, user data, statistics, currency, inventory and friends that the stand-in server keeps
// in one JSON file of its data folder, across restarts. Callers hold the store's lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace StandInServer;

public class PlayFabStore
{
    public Dictionary<string, PlayerRecord> Players = new Dictionary<string, PlayerRecord>();

    /// <summary>Session ticket to PlayFab id.</summary>
    public Dictionary<string, string> Tickets = new Dictionary<string, string>();

    /// <summary>Account recovery emails that were asked for (none is sent).</summary>
    public List<RecoveryEmailRecord> RecoveryEmails = new List<RecoveryEmailRecord>();

    [JsonIgnore]
    public string FilePath;

    public static PlayFabStore Load(string dataDir)
    {
        Directory.CreateDirectory(dataDir);
        string path = Path.Combine(dataDir, "playfab.json");
        PlayFabStore store = null;
        if (File.Exists(path))
        {
            store = JsonConvert.DeserializeObject<PlayFabStore>(File.ReadAllText(path));
        }
        if (store == null)
        {
            store = new PlayFabStore();
        }
        store.FilePath = path;
        return store;
    }

    public void Save()
    {
        string temp = this.FilePath + ".tmp";
        File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.Indented));
        File.Move(temp, this.FilePath, true);
    }

    public PlayerRecord Find(Func<PlayerRecord, bool> match)
    {
        return this.Players.Values.FirstOrDefault(match);
    }

    public PlayerRecord ByUsername(string username)
    {
        return string.IsNullOrEmpty(username) ? null : this.Find(p => string.Equals(p.Username, username, StringComparison.OrdinalIgnoreCase));
    }

    public PlayerRecord ByEmail(string email)
    {
        return string.IsNullOrEmpty(email) ? null : this.Find(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    public PlayerRecord ByDisplayName(string displayName)
    {
        return string.IsNullOrEmpty(displayName) ? null : this.Find(p => string.Equals(p.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
    }

    public PlayerRecord Get(string playFabId)
    {
        PlayerRecord player;
        return playFabId != null && this.Players.TryGetValue(playFabId, out player) ? player : null;
    }

    public PlayerRecord NewPlayer(string origination)
    {
        var player = new PlayerRecord();
        do
        {
            player.PlayFabId = RandomHex(8);
        }
        while (this.Players.ContainsKey(player.PlayFabId));
        player.Created = DateTime.UtcNow;
        player.Origination = origination;
        player.VirtualCurrency["WC"] = 0;
        this.Players.Add(player.PlayFabId, player);
        return player;
    }

    /// <summary>
    /// Tickets carry no expiry time in this stub, unlike PlayFab, whose session tickets expire
    /// after a day.
    /// </summary>
    public string NewTicket(PlayerRecord player)
    {
        string ticket = player.PlayFabId + "-" + RandomHex(16);
        this.Tickets[ticket] = player.PlayFabId;
        return ticket;
    }

    public static string RandomHex(int bytes)
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));
    }

    public static string HashPassword(string password, string salt)
    {
        return Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromHexString(salt), 10000, HashAlgorithmName.SHA256, 32));
    }
}

public class PlayerRecord
{
    public string PlayFabId;
    public string Username;
    public string Email;
    public string PasswordSalt;
    public string PasswordHash;
    public string DisplayName;
    public string AvatarUrl;
    public string Origination;
    public string AndroidDeviceId;
    public DateTime Created;
    public DateTime? FirstLogin;
    public DateTime? LastLogin;
    public string PhotonToken;
    public Dictionary<string, DataRecord> UserData = new Dictionary<string, DataRecord>();
    public uint UserDataVersion;
    public Dictionary<string, DataRecord> ReadOnlyData = new Dictionary<string, DataRecord>();
    public uint ReadOnlyDataVersion;
    public Dictionary<string, int> Statistics = new Dictionary<string, int>();
    public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
    public List<ItemRecord> Inventory = new List<ItemRecord>();
    public List<string> Friends = new List<string>();

    public void SetPassword(string password)
    {
        this.PasswordSalt = PlayFabStore.RandomHex(16);
        this.PasswordHash = PlayFabStore.HashPassword(password, this.PasswordSalt);
    }

    public bool CheckPassword(string password)
    {
        return this.PasswordHash != null && password != null && this.PasswordHash == PlayFabStore.HashPassword(password, this.PasswordSalt);
    }
}

/// <summary>A user data value as PlayFab's UserDataRecord names its fields.</summary>
public class DataRecord
{
    public string Value;
    public DateTime LastUpdated;
    public string Permission;
}

/// <summary>An inventory item as PlayFab's ItemInstance names its fields.</summary>
public class ItemRecord
{
    public string ItemId;
    public string ItemInstanceId;
    public string ItemClass;
    public DateTime PurchaseDate;
    public int? RemainingUses;
    public int? UsesIncrementedBy;
    public string BundleParent;
    public string CatalogVersion;
    public string DisplayName;
    public string UnitCurrency;
    public uint UnitPrice;
}

public class RecoveryEmailRecord
{
    public string Email;
    public string PlayFabId;
    public string TitleId;
    public DateTime Requested;
}
