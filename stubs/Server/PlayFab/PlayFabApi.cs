// Stand-in for PlayFab's Client API of the game's title (the back end that the game reaches at
// https://TITLE.playfabapi.com/Client/METHOD): POST /Client/{Method} with the session ticket in the
// X-Authorization header (or the older X-Authentication) and the request model's JSON as body; it answers
// {"code":200,"status":"OK","data":{...}} or PlayFab's error answer. One handler per method, all of
// them working on the PlayFabStore of the data folder under one lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer;

/// <summary>
/// Serves the title's Client API from local data. The constructor loads the store from the data
/// folder and the catalog from the embedded catalog.json, then builds a table from method name to
/// handler. Handle reads the body and, under a lock on the store, resolves the X-Authorization
/// ticket (or X-Authentication when that is empty) to a player unless the method is in Anonymous.
/// It then runs the handler and saves the store after a handler that returns; a PlayFabException
/// becomes an error answer carrying its HTTP code. Map adds the instance to a static list, and it
/// is taken out when the app stops, so IsValidPhotonToken can check a token against the store of
/// every running instance.
/// </summary>
public class PlayFabApi
{
    /// <summary>A CloudScript function of the title: it runs under the store's lock and answers the FunctionResult.</summary>
    public delegate JToken CloudScriptFunction(PlayFabStore store, PlayerRecord player, JToken functionParameter);

    /// <summary>The title's CloudScript functions by name; register them before the server starts.</summary>
    public static readonly Dictionary<string, CloudScriptFunction> CloudScriptFunctions = new Dictionary<string, CloudScriptFunction>();

    private static readonly List<PlayFabApi> Running = new List<PlayFabApi>();

    private static readonly HashSet<string> Anonymous = new HashSet<string>
    {
        "RegisterPlayFabUser", "LoginWithEmailAddress", "LoginWithPlayFab", "LoginWithAndroidDeviceID", "SendAccountRecoveryEmail"
    };

    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'"
    };

    public readonly PlayFabStore Store;

    private readonly JObject catalog;

    private readonly Dictionary<string, Func<Call, object>> methods;

    public PlayFabApi(string dataDir)
    {
        this.Store = PlayFabStore.Load(dataDir);
        using (var stream = typeof(PlayFabApi).Assembly.GetManifestResourceStream("catalog.json"))
        using (var reader = new StreamReader(stream))
        {
            this.catalog = JObject.Parse(reader.ReadToEnd());
        }
        // In this stub, the Facebook and Google ID lookups answer an empty Data list whatever IDs
        // are sent, and GetUserInventory always answers an empty VirtualCurrencyRechargeTimes.
        // PlayFab returns a mapping for each requested ID that is linked to a player of the title,
        // and recharge times for currencies that recharge.
        this.methods = new Dictionary<string, Func<Call, object>>
        {
            { "RegisterPlayFabUser", this.RegisterPlayFabUser },
            { "LoginWithEmailAddress", this.LoginWithEmailAddress },
            { "LoginWithPlayFab", this.LoginWithPlayFab },
            { "LoginWithAndroidDeviceID", this.LoginWithAndroidDeviceID },
            { "LinkAndroidDeviceID", this.LinkAndroidDeviceID },
            { "UnlinkAndroidDeviceID", this.UnlinkAndroidDeviceID },
            { "AddUsernamePassword", this.AddUsernamePassword },
            { "SendAccountRecoveryEmail", this.SendAccountRecoveryEmail },
            { "UpdateUserTitleDisplayName", this.UpdateUserTitleDisplayName },
            { "GetAccountInfo", this.GetAccountInfo },
            { "GetPlayerCombinedInfo", this.GetPlayerCombinedInfo },
            { "GetPlayerProfile", this.GetPlayerProfile },
            { "GetUserData", c => this.GetData(c, false) },
            { "GetUserReadOnlyData", c => this.GetData(c, true) },
            { "UpdateUserData", this.UpdateUserData },
            { "UpdateAvatarUrl", this.UpdateAvatarUrl },
            { "GetPlayerStatistics", this.GetPlayerStatistics },
            { "UpdatePlayerStatistics", this.UpdatePlayerStatistics },
            { "GetFriendsList", this.GetFriendsList },
            { "AddFriend", this.AddFriend },
            { "RemoveFriend", this.RemoveFriend },
            { "GetPlayFabIDsFromFacebookIDs", c => new { Data = new object[0] } },
            { "GetPlayFabIDsFromGoogleIDs", c => new { Data = new object[0] } },
            { "GetPhotonAuthenticationToken", this.GetPhotonAuthenticationToken },
            { "ExecuteCloudScript", this.ExecuteCloudScript },
            { "GetCatalogItems", c => new { Catalog = this.catalog["Catalog"] } },
            { "GetStoreItems", this.GetStoreItems },
            { "PurchaseItem", this.PurchaseItem },
            { "GetUserInventory", c => new { Inventory = c.Player.Inventory, VirtualCurrency = c.Player.VirtualCurrency, VirtualCurrencyRechargeTimes = new object() } },
            { "ConsumeItem", this.ConsumeItem },
            { "ValidateGooglePlayPurchase", this.ValidateGooglePlayPurchase },
        };
    }

    /// <summary>Maps POST /Client/{Method} on the app.</summary>
    public void Map(WebApplication app)
    {
        lock (Running)
        {
            Running.Add(this);
        }
        app.Lifetime.ApplicationStopped.Register(() =>
        {
            lock (Running)
            {
                Running.Remove(this);
            }
        });
        app.MapPost("/Client/{method}", (HttpContext context, string method) => this.Handle(context, method));
    }

    /// <summary>True when the token is the one that GetPhotonAuthenticationToken issued to that player.</summary>
    public static bool IsValidPhotonToken(string playFabId, string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return false;
        }
        lock (Running)
        {
            foreach (PlayFabApi api in Running)
            {
                lock (api.Store)
                {
                    PlayerRecord player = api.Store.Get(playFabId);
                    if (player != null && token == player.PhotonToken)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Adds to a player's virtual currency, as the title's own back end would (for tests).</summary>
    public int AddVirtualCurrency(string playFabId, string currency, int amount)
    {
        lock (this.Store)
        {
            PlayerRecord player = this.Store.Get(playFabId);
            int balance;
            player.VirtualCurrency.TryGetValue(currency, out balance);
            player.VirtualCurrency[currency] = balance + amount;
            this.Store.Save();
            return balance + amount;
        }
    }

    private async Task Handle(HttpContext context, string method)
    {
        string body;
        using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
        {
            body = await reader.ReadToEndAsync();
        }
        Dictionary<string, object> answer;
        lock (this.Store)
        {
            string ticket = context.Request.Headers["X-Authorization"];
            answer = this.Run(method, body, string.IsNullOrEmpty(ticket) ? context.Request.Headers["X-Authentication"] : ticket);
        }
        context.Response.StatusCode = (int)answer["code"];
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(JsonConvert.SerializeObject(answer, JsonSettings));
    }

    private Dictionary<string, object> Run(string method, string body, string ticket)
    {
        try
        {
            Func<Call, object> handler;
            if (!this.methods.TryGetValue(method, out handler))
            {
                throw new PlayFabException(404, "NotFound", "APINotEnabledForGameClientAccess", "The stand-in server has no Client API method " + method + ".", null);
            }
            var call = new Call();
            try
            {
                call.Request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            }
            catch (JsonException)
            {
                throw PlayFabException.BadRequest("InvalidParams", "The request body is not a JSON object.");
            }
            if (!Anonymous.Contains(method))
            {
                string playFabId;
                if (string.IsNullOrEmpty(ticket) || !this.Store.Tickets.TryGetValue(ticket, out playFabId) || (call.Player = this.Store.Get(playFabId)) == null)
                {
                    throw new PlayFabException(401, "Unauthorized", "NotAuthenticated", "This API method does not allow anonymous callers.", null);
                }
            }
            object data = handler(call);
            this.Store.Save();
            return new Dictionary<string, object> { { "code", 200 }, { "status", "OK" }, { "data", data } };
        }
        catch (PlayFabException e)
        {
            var answer = new Dictionary<string, object>
            {
                { "code", e.HttpCode }, { "status", e.HttpStatus }, { "error", e.Error }, { "errorCode", e.ErrorCode }, { "errorMessage", e.Message }
            };
            if (e.Details != null)
            {
                answer["errorDetails"] = e.Details;
            }
            return answer;
        }
    }

    #region Accounts

    private object RegisterPlayFabUser(Call c)
    {
        string username = c.Str("Username"), email = c.Str("Email"), password = c.Str("Password"), displayName = c.Str("DisplayName");
        bool requireBoth = c.Bool("RequireBothUsernameAndEmail", true);
        var details = new Dictionary<string, string[]>();
        if (string.IsNullOrEmpty(username) && (requireBoth || string.IsNullOrEmpty(email)))
        {
            details["Username"] = new[] { "The Username field is required." };
        }
        if (string.IsNullOrEmpty(email) && requireBoth)
        {
            details["Email"] = new[] { "The Email field is required." };
        }
        CheckAccountFields(details, username, email, password, displayName);
        if (this.Store.ByUsername(username) != null)
        {
            throw PlayFabException.BadRequest("UsernameNotAvailable", "Username not available");
        }
        if (this.Store.ByEmail(email) != null)
        {
            throw PlayFabException.BadRequest("EmailAddressNotAvailable", "Email address not available");
        }
        if (this.Store.ByDisplayName(displayName) != null)
        {
            throw PlayFabException.BadRequest("NameNotAvailable", "Name not available");
        }
        PlayerRecord player = this.Store.NewPlayer("Organic");
        player.Username = string.IsNullOrEmpty(username) ? null : username;
        player.Email = string.IsNullOrEmpty(email) ? null : email;
        player.DisplayName = displayName;
        player.SetPassword(password);
        Dictionary<string, object> login = this.LoginResult(player, c, true);
        return new { PlayFabId = player.PlayFabId, SessionTicket = login["SessionTicket"], Username = player.Username };
    }

    private static void CheckAccountFields(Dictionary<string, string[]> details, string username, string email, string password, string displayName)
    {
        if (!string.IsNullOrEmpty(username) && (username.Length < 3 || username.Length > 20))
        {
            details["Username"] = new[] { "Username must be between 3 and 20 characters." };
        }
        if (!string.IsNullOrEmpty(email) && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            details["Email"] = new[] { "Email address is not valid." };
        }
        if (password == null || password.Length < 6 || password.Length > 100)
        {
            details["Password"] = new[] { "Password must be between 6 and 100 characters." };
        }
        if (displayName != null && (displayName.Length < 3 || displayName.Length > 25))
        {
            details["DisplayName"] = new[] { "Display name must be between 3 and 25 characters." };
        }
        if (details.Count > 0)
        {
            throw PlayFabException.BadRequest("InvalidParams", "Invalid input parameters", details);
        }
    }

    private Dictionary<string, object> LoginResult(PlayerRecord player, Call c, bool newlyCreated)
    {
        DateTime? lastLogin = player.LastLogin;
        player.LastLogin = DateTime.UtcNow;
        if (player.FirstLogin == null)
        {
            player.FirstLogin = player.LastLogin;
        }
        var result = new Dictionary<string, object>
        {
            { "SessionTicket", this.Store.NewTicket(player) }, { "PlayFabId", player.PlayFabId },
            { "NewlyCreated", newlyCreated }, { "LastLoginTime", lastLogin }
        };
        JObject infoParameters = c.Request.GetValue("InfoRequestParameters", StringComparison.OrdinalIgnoreCase) as JObject;
        if (infoParameters != null)
        {
            result["InfoResultPayload"] = this.CombinedInfo(player, player, infoParameters);
        }
        return result;
    }

    private object LoginWithEmailAddress(Call c)
    {
        string email = c.Required("Email"), password = c.Required("Password");
        PlayerRecord player = this.Store.ByEmail(email);
        if (player == null)
        {
            throw PlayFabException.BadRequest("AccountNotFound", "User not found");
        }
        if (!player.CheckPassword(password))
        {
            throw PlayFabException.BadRequest("InvalidEmailOrPassword", "Invalid email address or password");
        }
        return this.LoginResult(player, c, false);
    }

    private object LoginWithPlayFab(Call c)
    {
        string username = c.Required("Username"), password = c.Required("Password");
        PlayerRecord player = this.Store.ByUsername(username);
        if (player == null)
        {
            throw PlayFabException.BadRequest("AccountNotFound", "User not found");
        }
        if (!player.CheckPassword(password))
        {
            throw PlayFabException.BadRequest("InvalidUsernameOrPassword", "Invalid username or password");
        }
        return this.LoginResult(player, c, false);
    }

    private object LoginWithAndroidDeviceID(Call c)
    {
        string deviceId = c.Required("AndroidDeviceId");
        PlayerRecord player = this.Store.Find(p => p.AndroidDeviceId == deviceId);
        bool created = false;
        if (player == null)
        {
            if (!c.Bool("CreateAccount", false))
            {
                throw PlayFabException.BadRequest("AccountNotFound", "User not found");
            }
            player = this.Store.NewPlayer("Android");
            player.AndroidDeviceId = deviceId;
            created = true;
        }
        return this.LoginResult(player, c, created);
    }

    private object LinkAndroidDeviceID(Call c)
    {
        string deviceId = c.Required("AndroidDeviceId");
        PlayerRecord other = this.Store.Find(p => p.AndroidDeviceId == deviceId && p != c.Player);
        if (other != null)
        {
            if (!c.Bool("ForceLink", false))
            {
                throw PlayFabException.BadRequest("LinkedDeviceAlreadyClaimed", "This device is already linked to another account");
            }
            other.AndroidDeviceId = null;
        }
        c.Player.AndroidDeviceId = deviceId;
        return new object();
    }

    private object UnlinkAndroidDeviceID(Call c)
    {
        string deviceId = c.Str("AndroidDeviceId");
        if (c.Player.AndroidDeviceId == null || (deviceId != null && deviceId != c.Player.AndroidDeviceId))
        {
            throw PlayFabException.BadRequest("AccountNotLinked", "No Android device is linked to this account");
        }
        c.Player.AndroidDeviceId = null;
        return new object();
    }

    private object AddUsernamePassword(Call c)
    {
        string username = c.Required("Username"), email = c.Required("Email"), password = c.Required("Password");
        if (c.Player.Email != null && c.Player.PasswordHash != null)
        {
            throw PlayFabException.BadRequest("AccountAlreadyLinked", "The account already has an email address and password");
        }
        CheckAccountFields(new Dictionary<string, string[]>(), username, email, password, null);
        PlayerRecord other = this.Store.ByUsername(username);
        if (other != null && other != c.Player)
        {
            throw PlayFabException.BadRequest("UsernameNotAvailable", "Username not available");
        }
        other = this.Store.ByEmail(email);
        if (other != null && other != c.Player)
        {
            throw PlayFabException.BadRequest("EmailAddressNotAvailable", "Email address not available");
        }
        c.Player.Username = username;
        c.Player.Email = email;
        c.Player.SetPassword(password);
        return new { Username = username };
    }

    /// <summary>
    /// No email is sent in this stub: a RecoveryEmailRecord is only appended to the store. PlayFab
    /// sends an account recovery email to the player's address.
    /// </summary>
    private object SendAccountRecoveryEmail(Call c)
    {
        string email = c.Required("Email");
        PlayerRecord player = this.Store.ByEmail(email);
        if (player == null)
        {
            throw PlayFabException.BadRequest("AccountNotFound", "User not found");
        }
        this.Store.RecoveryEmails.Add(new RecoveryEmailRecord { Email = player.Email, PlayFabId = player.PlayFabId, TitleId = c.Str("TitleId"), Requested = DateTime.UtcNow });
        return new object();
    }

    private object UpdateUserTitleDisplayName(Call c)
    {
        string displayName = c.Required("DisplayName");
        if (displayName.Length < 3 || displayName.Length > 25)
        {
            throw PlayFabException.BadRequest("InvalidParams", "Invalid input parameters", new Dictionary<string, string[]> { { "DisplayName", new[] { "Display name must be between 3 and 25 characters." } } });
        }
        PlayerRecord other = this.Store.ByDisplayName(displayName);
        if (other != null && other != c.Player)
        {
            throw PlayFabException.BadRequest("NameNotAvailable", "Name not available");
        }
        c.Player.DisplayName = displayName;
        return new { DisplayName = displayName };
    }

    #endregion

    #region Player information

    /// <summary>The player that the request names by PlayFabId (or the other ways given), else the caller.</summary>
    private PlayerRecord Target(Call c, params string[] ways)
    {
        foreach (string way in ways)
        {
            string value = c.Str(way);
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }
            PlayerRecord player = way == "PlayFabId" || way == "FriendPlayFabId" ? this.Store.Get(value)
                : way.EndsWith("Username") ? this.Store.ByUsername(value)
                : way.EndsWith("Email") ? this.Store.ByEmail(value)
                : this.Store.ByDisplayName(value);
            if (player == null)
            {
                throw PlayFabException.BadRequest("AccountNotFound", "User not found");
            }
            return player;
        }
        return c.Player;
    }

    private static object AccountInfo(PlayerRecord player, bool own)
    {
        // isBanned is always false in this stub, whereas PlayFab reports whether the player is
        // banned.
        return new
        {
            PlayFabId = player.PlayFabId,
            Created = player.Created,
            Username = player.Username,
            TitleInfo = new
            {
                DisplayName = player.DisplayName,
                Origination = player.Origination,
                Created = player.Created,
                LastLogin = player.LastLogin,
                FirstLogin = player.FirstLogin,
                isBanned = false,
                AvatarUrl = player.AvatarUrl
            },
            PrivateInfo = own && player.Email != null ? new { Email = player.Email } : null,
            AndroidDeviceInfo = own && player.AndroidDeviceId != null ? new { AndroidDeviceId = player.AndroidDeviceId } : null
        };
    }

    private static object Profile(PlayerRecord player)
    {
        return new
        {
            PlayerId = player.PlayFabId,
            DisplayName = player.DisplayName,
            AvatarUrl = player.AvatarUrl,
            Created = player.Created,
            LastLogin = player.LastLogin
        };
    }

    /// <summary>The data records asked for; another player sees only the public ones.</summary>
    private static Dictionary<string, DataRecord> DataFor(Dictionary<string, DataRecord> data, List<string> keys, bool own)
    {
        return data.Where(d => (keys == null || keys.Contains(d.Key)) && (own || d.Value.Permission == "Public"))
            .ToDictionary(d => d.Key, d => d.Value);
    }

    private static List<object> StatisticsFor(PlayerRecord player, List<string> names)
    {
        // Every statistic reports Version 0 in this stub, and no update changes it. PlayFab gives
        // each statistic's current version, which advances when the statistic is reset.
        return player.Statistics.Where(s => names == null || names.Contains(s.Key))
            .Select(s => (object)new { StatisticName = s.Key, Value = s.Value, Version = 0 }).ToList();
    }

    private Dictionary<string, object> CombinedInfo(PlayerRecord caller, PlayerRecord player, JObject parameters)
    {
        bool own = caller == player;
        var payload = new Dictionary<string, object>();
        if (Flag(parameters, "GetUserAccountInfo"))
        {
            payload["AccountInfo"] = AccountInfo(player, own);
        }
        if (Flag(parameters, "GetUserData"))
        {
            payload["UserData"] = DataFor(player.UserData, Strings(parameters, "UserDataKeys"), own);
            payload["UserDataVersion"] = player.UserDataVersion;
        }
        if (Flag(parameters, "GetUserReadOnlyData"))
        {
            payload["UserReadOnlyData"] = DataFor(player.ReadOnlyData, Strings(parameters, "UserReadOnlyDataKeys"), own);
            payload["UserReadOnlyDataVersion"] = player.ReadOnlyDataVersion;
        }
        if (Flag(parameters, "GetPlayerStatistics"))
        {
            payload["PlayerStatistics"] = StatisticsFor(player, Strings(parameters, "PlayerStatisticNames"));
        }
        if (own && Flag(parameters, "GetUserVirtualCurrency"))
        {
            payload["UserVirtualCurrency"] = player.VirtualCurrency;
            payload["UserVirtualCurrencyRechargeTimes"] = new object();
        }
        if (own && Flag(parameters, "GetUserInventory"))
        {
            payload["UserInventory"] = player.Inventory;
        }
        if (Flag(parameters, "GetPlayerProfile"))
        {
            payload["PlayerProfile"] = Profile(player);
        }
        return payload;
    }

    private object GetAccountInfo(Call c)
    {
        PlayerRecord player = this.Target(c, "PlayFabId", "Username", "Email", "TitleDisplayName");
        return new { AccountInfo = AccountInfo(player, player == c.Player) };
    }

    private object GetPlayerCombinedInfo(Call c)
    {
        JObject parameters = c.Request.GetValue("InfoRequestParameters", StringComparison.OrdinalIgnoreCase) as JObject;
        if (parameters == null)
        {
            throw PlayFabException.BadRequest("InvalidParams", "Invalid input parameters", new Dictionary<string, string[]> { { "InfoRequestParameters", new[] { "The InfoRequestParameters field is required." } } });
        }
        PlayerRecord player = this.Target(c, "PlayFabId");
        return new { PlayFabId = player.PlayFabId, InfoResultPayload = this.CombinedInfo(c.Player, player, parameters) };
    }

    private object GetPlayerProfile(Call c)
    {
        return new { PlayerProfile = Profile(this.Target(c, "PlayFabId")) };
    }

    private object GetData(Call c, bool readOnly)
    {
        PlayerRecord player = this.Target(c, "PlayFabId");
        return new
        {
            Data = DataFor(readOnly ? player.ReadOnlyData : player.UserData, Strings(c.Request, "Keys"), player == c.Player),
            DataVersion = readOnly ? player.ReadOnlyDataVersion : player.UserDataVersion
        };
    }

    private object UpdateUserData(Call c)
    {
        string permission = c.Str("Permission") ?? "Private";
        JObject data = c.Request.GetValue("Data", StringComparison.OrdinalIgnoreCase) as JObject;
        if (data != null)
        {
            foreach (JProperty property in data.Properties())
            {
                if (property.Value.Type == JTokenType.Null)
                {
                    c.Player.UserData.Remove(property.Name);
                }
                else
                {
                    c.Player.UserData[property.Name] = new DataRecord { Value = (string)property.Value, LastUpdated = DateTime.UtcNow, Permission = permission };
                }
            }
        }
        foreach (string key in Strings(c.Request, "KeysToRemove") ?? new List<string>())
        {
            c.Player.UserData.Remove(key);
        }
        c.Player.UserDataVersion++;
        return new { DataVersion = c.Player.UserDataVersion };
    }

    private object UpdateAvatarUrl(Call c)
    {
        string url = c.Str("ImageUrl");
        c.Player.AvatarUrl = string.IsNullOrEmpty(url) ? null : url;
        return new object();
    }

    private object GetPlayerStatistics(Call c)
    {
        return new { Statistics = StatisticsFor(c.Player, Strings(c.Request, "StatisticNames")) };
    }

    private object UpdatePlayerStatistics(Call c)
    {
        JArray statistics = c.Request.GetValue("Statistics", StringComparison.OrdinalIgnoreCase) as JArray;
        if (statistics == null || statistics.Any(s => string.IsNullOrEmpty((string)s["StatisticName"])))
        {
            throw PlayFabException.BadRequest("InvalidParams", "Invalid input parameters", new Dictionary<string, string[]> { { "Statistics", new[] { "Each statistic needs a StatisticName." } } });
        }
        foreach (JToken statistic in statistics)
        {
            c.Player.Statistics[(string)statistic["StatisticName"]] = (int?)statistic["Value"] ?? 0;
        }
        return new object();
    }

    #endregion

    #region Friends

    private object GetFriendsList(Call c)
    {
        bool withProfile = c.Request.GetValue("ProfileConstraints", StringComparison.OrdinalIgnoreCase) is JObject;
        var friends = new List<object>();
        foreach (string id in c.Player.Friends)
        {
            PlayerRecord friend = this.Store.Get(id);
            if (friend != null)
            {
                friends.Add(new
                {
                    FriendPlayFabId = friend.PlayFabId,
                    Username = friend.Username,
                    TitleDisplayName = friend.DisplayName,
                    Profile = withProfile ? Profile(friend) : null
                });
            }
        }
        return new { Friends = friends };
    }

    private object AddFriend(Call c)
    {
        PlayerRecord friend = this.Target(c, "FriendPlayFabId", "FriendUsername", "FriendEmail", "FriendTitleDisplayName");
        if (friend == c.Player)
        {
            throw PlayFabException.BadRequest("InvalidParams", "A player can not add themselves as a friend");
        }
        if (c.Player.Friends.Contains(friend.PlayFabId))
        {
            throw PlayFabException.BadRequest("UsersAlreadyFriends", "The users are already friends");
        }
        c.Player.Friends.Add(friend.PlayFabId);
        return new { Created = true };
    }

    private object RemoveFriend(Call c)
    {
        c.Player.Friends.Remove(c.Required("FriendPlayFabId"));
        return new object();
    }

    #endregion

    #region Photon and CloudScript

    private object GetPhotonAuthenticationToken(Call c)
    {
        if (c.Player.PhotonToken == null)
        {
            c.Player.PhotonToken = PlayFabStore.RandomHex(16);
        }
        return new { PhotonCustomAuthenticationToken = c.Player.PhotonToken };
    }

    private object ExecuteCloudScript(Call c)
    {
        string name = c.Required("FunctionName");
        CloudScriptFunction function;
        if (!CloudScriptFunctions.TryGetValue(name, out function))
        {
            return new
            {
                FunctionName = name, Revision = 0, Logs = new object[0], ExecutionTimeSeconds = 0.0,
                Error = new { Error = "CloudScriptNotFound", Message = "No function named " + name + " was found to execute", StackTrace = "" }
            };
        }
        try
        {
            // This runs a C# delegate registered in CloudScriptFunctions instead of the title's
            // deployed JavaScript revision, as PlayFab does. Logs stay empty, ExecutionTimeSeconds
            // is 0.0 and Revision is fixed at 1, and a .NET exception is reported as
            // JavascriptException with the .NET message and stack trace.
            JToken result = function(this.Store, c.Player, c.Request.GetValue("FunctionParameter", StringComparison.OrdinalIgnoreCase));
            return new { FunctionName = name, Revision = 1, FunctionResult = result, Logs = new object[0], ExecutionTimeSeconds = 0.0 };
        }
        catch (Exception e)
        {
            return new
            {
                FunctionName = name, Revision = 1, Logs = new object[0], ExecutionTimeSeconds = 0.0,
                Error = new { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace }
            };
        }
    }

    #endregion

    #region Catalog, store, inventory

    private JObject CatalogItem(string itemId)
    {
        return this.catalog["Catalog"].Children<JObject>().FirstOrDefault(i => (string)i["ItemId"] == itemId);
    }

    private object GetStoreItems(Call c)
    {
        string storeId = c.Required("StoreId");
        JToken store = this.catalog["Stores"][storeId];
        if (store == null)
        {
            throw PlayFabException.BadRequest("InvalidParams", "Store " + storeId + " not found");
        }
        return new { Store = store, StoreId = storeId, CatalogVersion = this.catalog["CatalogVersion"], Source = "Store" };
    }

    private object PurchaseItem(Call c)
    {
        string itemId = c.Required("ItemId"), currency = c.Required("VirtualCurrency"), storeId = c.Str("StoreId");
        int price = (int?)c.Request.GetValue("Price", StringComparison.OrdinalIgnoreCase) ?? -1;
        JObject item = this.CatalogItem(itemId);
        JObject priced = storeId == null ? item : this.catalog["Stores"][storeId]?.Children<JObject>().FirstOrDefault(i => (string)i["ItemId"] == itemId);
        if (item == null || priced == null)
        {
            throw PlayFabException.BadRequest("ItemNotFound", "Item " + itemId + " not found");
        }
        JToken listed = priced["VirtualCurrencyPrices"]?[currency];
        if (listed == null)
        {
            throw PlayFabException.BadRequest("WrongVirtualCurrency", "Item " + itemId + " is not sold for " + currency);
        }
        if ((int)listed != price)
        {
            throw PlayFabException.BadRequest("WrongPrice", "The price of " + itemId + " is " + (int)listed + " " + currency);
        }
        int balance;
        c.Player.VirtualCurrency.TryGetValue(currency, out balance);
        if (balance < price)
        {
            throw PlayFabException.BadRequest("InsufficientFunds", "Insufficient funds");
        }
        c.Player.VirtualCurrency[currency] = balance - price;

        // A bundle gives its contents; the bundle itself is not kept in the inventory.
        var granted = new List<ItemRecord>();
        JObject bundle = item["Bundle"] as JObject;
        if (bundle == null)
        {
            this.Grant(c.Player, item, null, currency, (uint)price, granted);
        }
        else
        {
            string bundleInstanceId = PlayFabStore.RandomHex(8);
            foreach (JToken bundled in bundle["BundledItems"] ?? new JArray())
            {
                this.Grant(c.Player, this.CatalogItem((string)bundled), bundleInstanceId, currency, 0, granted);
            }
            foreach (JProperty amount in (bundle["BundledVirtualCurrencies"] as JObject)?.Properties() ?? new JProperty[0])
            {
                int current;
                c.Player.VirtualCurrency.TryGetValue(amount.Name, out current);
                c.Player.VirtualCurrency[amount.Name] = current + (int)amount.Value;
            }
        }
        return new { Items = granted };
    }

    /// <summary>Grants one catalog item: a consumable adds its uses to the instance the player has.</summary>
    private void Grant(PlayerRecord player, JObject item, string bundleParent, string currency, uint price, List<ItemRecord> granted)
    {
        if (item == null)
        {
            return;
        }
        string itemId = (string)item["ItemId"];
        int? uses = (int?)item.SelectToken("Consumable.UsageCount");
        ItemRecord instance = uses.HasValue ? player.Inventory.FirstOrDefault(i => i.ItemId == itemId && i.RemainingUses.HasValue) : null;
        if (instance == null)
        {
            instance = new ItemRecord
            {
                ItemId = itemId, ItemInstanceId = PlayFabStore.RandomHex(8), ItemClass = (string)item["ItemClass"],
                DisplayName = (string)item["DisplayName"], CatalogVersion = (string)this.catalog["CatalogVersion"],
                PurchaseDate = DateTime.UtcNow, RemainingUses = uses.HasValue ? 0 : null
            };
            player.Inventory.Add(instance);
        }
        if (uses.HasValue)
        {
            instance.RemainingUses += uses.Value;
        }
        instance.BundleParent = bundleParent;
        instance.UnitCurrency = currency;
        instance.UnitPrice = price;
        if (!granted.Contains(instance))
        {
            granted.Add(instance);
        }
    }

    private object ConsumeItem(Call c)
    {
        string instanceId = c.Required("ItemInstanceId");
        int count = (int?)c.Request.GetValue("ConsumeCount", StringComparison.OrdinalIgnoreCase) ?? 0;
        if (count < 1)
        {
            throw PlayFabException.BadRequest("InvalidParams", "ConsumeCount must be at least 1");
        }
        ItemRecord instance = c.Player.Inventory.FirstOrDefault(i => i.ItemInstanceId == instanceId);
        if (instance == null)
        {
            throw PlayFabException.BadRequest("ItemNotFound", "Item instance " + instanceId + " not found");
        }
        if (!instance.RemainingUses.HasValue || instance.RemainingUses.Value < count)
        {
            throw PlayFabException.BadRequest("NoRemainingUses", "The item has not that many uses left");
        }
        instance.RemainingUses -= count;
        if (instance.RemainingUses == 0)
        {
            c.Player.Inventory.Remove(instance);
        }
        return new { ItemInstanceId = instanceId, RemainingUses = instance.RemainingUses.Value };
    }

    /// <summary>The stand-in issues no store receipts, so it accepts none.</summary>
    private object ValidateGooglePlayPurchase(Call c)
    {
        c.Required("ReceiptJson");
        // Every receipt is refused with InvalidReceipt. PlayFab checks the receipt with Google
        // Play and grants the purchased items when it is valid.
        throw PlayFabException.BadRequest("InvalidReceipt", "The receipt was not issued by the store");
    }

    #endregion

    #region Request helpers

    private static bool Flag(JObject parameters, string name)
    {
        return (bool?)parameters.GetValue(name, StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static List<string> Strings(JObject request, string name)
    {
        JArray array = request.GetValue(name, StringComparison.OrdinalIgnoreCase) as JArray;
        return array == null ? null : array.Select(t => (string)t).ToList();
    }

    /// <summary>One request: its JSON body and the signed-in player (null for the anonymous methods).</summary>
    private class Call
    {
        public JObject Request;
        public PlayerRecord Player;

        public string Str(string name)
        {
            JToken value = this.Request.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null ? null : (string)value;
        }

        public bool Bool(string name, bool fallback)
        {
            JToken value = this.Request.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null ? fallback : (bool)value;
        }

        public string Required(string name)
        {
            string value = this.Str(name);
            if (string.IsNullOrEmpty(value))
            {
                throw PlayFabException.BadRequest("InvalidParams", "Invalid input parameters", new Dictionary<string, string[]> { { name, new[] { "The " + name + " field is required." } } });
            }
            return value;
        }
    }

    #endregion
}
