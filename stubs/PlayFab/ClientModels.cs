// Stand-in for the PlayFab client SDK (PlayFab.ClientModels): the requests, results and records of the
// Client API calls the game makes, with the API's member names (they are the JSON names on the wire).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlayFab.SharedModels
{
    /// <summary>
    /// Empty here. The PlayFab SDK's request base class also has an authentication context for
    /// calls made on behalf of a given player.
    /// </summary>
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        /// <summary>The request this result answers.</summary>
        [JsonIgnore]
        public PlayFabRequestCommon Request;
        /// <summary>The customData given with the call.</summary>
        [JsonIgnore]
        public object CustomData;
    }
}

namespace PlayFab.ClientModels
{
    using PlayFab.SharedModels;

    public class EmptyResponse : PlayFabResultCommon
    {
    }

    // Sign-in and accounts

    public class GetPlayerCombinedInfoRequestParams
    {
        /// <summary>
        /// Only six of the flags are declared. The SDK's request parameters also include flags such
        /// as GetPlayerProfile, GetTitleData and GetCharacterList, and name lists such as
        /// UserDataKeys and PlayerStatisticNames.
        /// </summary>
        public bool GetUserAccountInfo;
        public bool GetUserInventory;
        public bool GetUserVirtualCurrency;
        public bool GetUserData;
        public bool GetUserReadOnlyData;
        public bool GetPlayerStatistics;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, UserDataRecord> UserReadOnlyData;
        public List<StatisticValue> PlayerStatistics;
    }

    /// <summary>
    /// The SDK's login result also has members such as EntityToken and SettingsForUser, which are
    /// not declared here.
    /// </summary>
    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public DateTime? LastLoginTime;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class LoginWithEmailAddressRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Email;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AndroidDeviceId;
        public string OS;
        public string AndroidDevice;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithFacebookRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AccessToken;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string ServerAuthCode;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Email;
        public string Password;
        public string DisplayName;
        public bool? RequireBothUsernameAndEmail;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
    }

    public class AddUsernamePasswordRequest : PlayFabRequestCommon
    {
        public string Username;
        public string Email;
        public string Password;
    }

    public class AddUsernamePasswordResult : PlayFabResultCommon
    {
        public string Username;
    }

    public class SendAccountRecoveryEmailRequest : PlayFabRequestCommon
    {
        public string Email;
        public string TitleId;
    }

    public class SendAccountRecoveryEmailResult : PlayFabResultCommon
    {
    }

    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
        public string OS;
        public string AndroidDevice;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult : PlayFabResultCommon
    {
    }

    public class UnlinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
    }

    public class UnlinkAndroidDeviceIDResult : PlayFabResultCommon
    {
    }

    public class LinkFacebookAccountRequest : PlayFabRequestCommon
    {
        public string AccessToken;
        public bool? ForceLink;
    }

    public class LinkFacebookAccountResult : PlayFabResultCommon
    {
    }

    public class UnlinkFacebookAccountRequest : PlayFabRequestCommon
    {
    }

    public class UnlinkFacebookAccountResult : PlayFabResultCommon
    {
    }

    public class LinkGoogleAccountRequest : PlayFabRequestCommon
    {
        public string ServerAuthCode;
        public bool? ForceLink;
    }

    public class LinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class UnlinkGoogleAccountRequest : PlayFabRequestCommon
    {
    }

    public class UnlinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon
    {
        public string PhotonCustomAuthenticationToken;
    }

    // Account and player data

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
        public DateTime? LastLogin;
    }

    public class UserPrivateAccountInfo
    {
        public string Email;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
        public string FullName;
    }

    public class UserGoogleInfo
    {
        public string GoogleId;
        public string GoogleEmail;
        public string GoogleName;
    }

    public class UserAndroidDeviceInfo
    {
        public string AndroidDeviceId;
    }

    /// <summary>
    /// Only these linked-account records are declared. The SDK's account info also has records for
    /// other sign-in kinds, such as custom IDs and Game Center.
    /// </summary>
    public class UserAccountInfo
    {
        public string PlayFabId;
        public DateTime Created;
        public string Username;
        public UserTitleInfo TitleInfo;
        public UserPrivateAccountInfo PrivateInfo;
        public UserFacebookInfo FacebookInfo;
        public UserGoogleInfo GoogleInfo;
        public UserAndroidDeviceInfo AndroidDeviceInfo;
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
        public uint Version;
    }

    public class GetPlayerCombinedInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class UpdateAvatarUrlRequest : PlayFabRequestCommon
    {
        public string ImageUrl;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        /// <summary>Keys to set; a key with a null value is removed.</summary>
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
        public uint DataVersion;
    }

    // Friends

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string Username;
        public string TitleDisplayName;
    }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
    }

    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
        public string FriendUsername;
        public string FriendEmail;
        public string FriendTitleDisplayName;
    }

    public class AddFriendResult : PlayFabResultCommon
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult : PlayFabResultCommon
    {
    }

    public class FacebookPlayFabIdPair
    {
        public string FacebookId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromFacebookIDsRequest : PlayFabRequestCommon
    {
        public List<string> FacebookIDs;
    }

    public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon
    {
        public List<FacebookPlayFabIdPair> Data;
    }

    public class GooglePlayFabIdPair
    {
        public string GoogleId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromGoogleIDsRequest : PlayFabRequestCommon
    {
        public List<string> GoogleIDs;
    }

    public class GetPlayFabIDsFromGoogleIDsResult : PlayFabResultCommon
    {
        public List<GooglePlayFabIdPair> Data;
    }

    // Catalog, store and inventory

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public string DisplayName;
        public string CatalogVersion;
        public string BundleParent;
        public DateTime? PurchaseDate;
        public int? RemainingUses;
        public int? UsesIncrementedBy;
        public uint UnitPrice;
        public string UnitCurrency;
    }

    public class CatalogItemBundleInfo
    {
        public List<string> BundledItems;
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
    }

    public class GetCatalogItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult : PlayFabResultCommon
    {
        public List<CatalogItem> Catalog;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public Dictionary<string, uint> RealCurrencyPrices;
    }

    public class GetStoreItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string StoreId;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public string CatalogVersion;
        public string StoreId;
        public List<StoreItem> Store;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string StoreId;
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
    }

    public class PurchaseItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> Items;
    }

    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        public string ReceiptJson;
        public string Signature;
        public string CurrencyCode;
        public uint? PurchasePrice;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
    {
    }

    // CloudScript

    public enum CloudScriptRevisionOption
    {
        Live,
        Latest,
        Specific
    }

    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
        public CloudScriptRevisionOption? RevisionSelection;
        public int? SpecificRevision;
        public bool? GeneratePlayStreamEvent;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
        public object Data;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    /// <summary>
    /// The SDK's result also reports HttpRequestsIssued, APIRequestsIssued, MemoryConsumedBytes,
    /// ProcessorTimeSeconds, LogsTooLarge and FunctionResultTooLarge, none of which are declared
    /// here.
    /// </summary>
    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public string FunctionName;
        public int Revision;
        public object FunctionResult;
        public List<LogStatement> Logs;
        public ScriptExecutionError Error;
        public double ExecutionTimeSeconds;
    }
}
