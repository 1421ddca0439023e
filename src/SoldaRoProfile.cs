/*
 * Holds one player's profile and keeps it in sync with PlayFab. LoadOrRefresh requests the
 * combined player info, and OnCombinedAccountInfoLoaded feeds the account info, user data,
 * read-only data and statistics into properties that raise change events. For the local player it
 * also sets the link flags, processes inventory, and pushes the display name and avatar to the
 * server. The avatar is kept as encoded bytes in picture and turned back into a texture on demand,
 * while setting AvatarUrl starts a download whose result is cropped to 512x512. IsLoading blocks
 * overlapping requests and is cleared by a successful result, a lost connection, or a 60-second
 * timeout.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

[Serializable]
public class SoldaRoProfile : ObservableInfo
{
	/// <summary>
	/// Subscribes to the static internet-status event so a dropped connection ends a pending load;
	/// the finalizer unsubscribes.
	/// </summary>
	public SoldaRoProfile()
	{
		InternetWatchdog.InternetStatusChanged += InternetWatchdogOnInternetStatusChanged;
	}

	/// <summary>
	/// True only when Id is set and equals the logged-in player's PlayFab id.
	/// </summary>
	public bool IsLocal
	{
		get
		{
			return !Id.IsNullOrEmpty() && Id.Equals(ProfileManager.LocalPlayFabId);
		}
	}

	[NonSerialized]
	private float loadingStartTime;
	[NonSerialized]
	private bool isLoading;
	/// <summary>
	/// The timeout is checked lazily in this getter. A load started at Time.time 10 reads as not
	/// loading once Time.time passes 70, and a warning is logged, even if no reply came.
	/// </summary>
	public bool IsLoading
	{
		get
		{
			if (isLoading && Time.time - loadingStartTime > 60f)
			{
				Debug.LogWarningFormat("LoadingTimeOut for SoldaRoProfile={0}", Id);
				isLoading = false;
			}

			return isLoading;
		}

		// Records the start time only when the value goes from false to true, so assigning true
		// again does not extend the 60-second window.
		private set
		{
			if (value == isLoading)
			{
				return;
			}

			if (value)
			{
				loadingStartTime = Time.time;
			}

			isLoading = value;
		}
	}

	public string Id { get; set; }
	public const string PLAYER_NAME = "NAME";
	private string playerName = string.Empty;

	public string PlayerName
	{
		get
		{
			return playerName;
		}

		set
		{
			if (playerName == value)
			{
				return;
			}

			playerName = value;
			OnPropertyChanged(PLAYER_NAME);
		}
	}

	public const string PLAYER_AVATAR = "AVATAR";
	private byte[] picture;
	[NonSerialized]
	private Texture2D playerAvatar;

	/// <summary>
	/// picture holds the encoded image and is serialized; the texture is NonSerialized and is
	/// rebuilt here from the bytes on first read. LoadImage resizes the 2x2 texture to the image's
	/// size; if decoding fails, an error is logged and the getter returns null.
	/// </summary>
	public Texture2D PlayerAvatar
	{
		get
		{
			if (playerAvatar == null && picture != null)
			{
				playerAvatar = new Texture2D(2,2);
				if (!playerAvatar.LoadImage(picture))
				{
					Debug.LogErrorFormat("Error loading Texture2D from byte[] for user id={0} name{1}", Id, PlayerName);
					playerAvatar = null;
				}
			}
			else if (picture == null)
			{
				playerAvatar = null;
			}

			return playerAvatar;
		}

		// Compares against the getter rather than the field, so the bytes are decoded first when
		// needed. The image is stored as PNG when the URL ends in .png (case-insensitive) and as
		// JPG otherwise; null clears the bytes.
		set
		{
			if (PlayerAvatar == value)
			{
				return;
			}

			playerAvatar = value;
			if (playerAvatar != null)
			{
				if (!avatarUrl.IsNullOrEmpty() && avatarUrl.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
				{
					picture = playerAvatar.EncodeToPNG();
				}
				else
				{
					picture = playerAvatar.EncodeToJPG();
				}
			}
			else
			{
				picture = null;
			}
			
			OnPropertyChanged(PLAYER_AVATAR);
		}
	}

	public const string PLAYER_LEVEL = "LEVEL";
	private int playerLevel = 1;

	public int PlayerLevel
	{
		get
		{
			return playerLevel;
		}

		set
		{
			if (playerLevel == value)
			{
				return;
			}

			playerLevel = value;
			OnPropertyChanged(PLAYER_LEVEL);
		}
	}

	private DateTime avatarTimeStamp;
	private string avatarUrl = string.Empty;

	/// <summary>
	/// The same URL is ignored only within GameConstants.AvatarLifeTime of the last set. After
	/// that, setting the same URL again restarts the download.
	/// </summary>
	public string AvatarUrl
	{
		get
		{
			return avatarUrl;
		}

		set
		{
			if (avatarUrl == value && DateTime.UtcNow - avatarTimeStamp < GameConstants.AvatarLifeTime)
			{
				return;
			}

			avatarTimeStamp = DateTime.UtcNow;
			avatarUrl = value;
			HandleAvatar(avatarUrl);
		}
	}

	public PlayerStatsInfo Stats { get; set; }

	/// <summary>
	/// A string that passes IsUrl is downloaded asynchronously and the result arrives in
	/// OnProfilePictureLoaded; anything else, such as "default", clears the avatar.
	/// </summary>
	private void HandleAvatar(string avatar)
	{
		if (avatar.IsUrl())
		{
			Singleton<DownloadManager>.Instance.DownloadTexture2DAsync(avatar, OnProfilePictureLoaded);
		}
		else
		{
			PlayerAvatar = null;
		}
	}

	/// <summary>
	/// Handles the Graph API reply. A name that differs from PlayerName is sent to PlayFab as the
	/// display name, and the picture url is sent as the avatar only for the local player. Neither
	/// PlayerName nor AvatarUrl is assigned here.
	/// </summary>
	public void OnFacebookDataLoaded(IGraphResult result)
	{
		if (result.Error.IsNullOrEmpty())
		{
			if (result.ResultDictionary.IsNull())
			{
				return;
			}

			if (result.ResultDictionary.ContainsKey("name"))
			{
				string fName = result.ResultDictionary["name"] as string;
				if (!PlayerName.Equals(fName))
				{
					PlayFabLogic.Instance.UpdateDisplayName(fName);
				}
			}

			if (result.ResultDictionary.ContainsKey("data"))
			{
				Dictionary<string, object> pictureInfoDictionary = result.ResultDictionary["data"] as Dictionary<string, object>;
				if (pictureInfoDictionary.ContainsKey("url"))
				{
					string fUrl = pictureInfoDictionary["url"] as string;
					if (IsLocal && !AvatarUrl.Equals(fUrl))
					{
						PlayFabLogic.Instance.SetAvatar(fUrl);
					}
				}
			}
		}
		else
		{
			Debug.LogErrorFormat("Facebook Graph API error: {0}", result.Error);
		}
	}

	/// <summary>
	/// Every downloaded texture is resampled and cropped to 512x512 before it becomes the avatar.
	/// </summary>
	public void OnProfilePictureLoaded(Texture2D texture)
	{
		PlayerAvatar = TextureUtils.ResampleAndCrop(texture, 512, 512);
	}

	public void GetFacebookProfilePicture()
	{
		string query = Utils.GetFBProfilePicture(AccessToken.CurrentAccessToken.UserId, 512, 512, false);
		FB.API(query, HttpMethod.GET, OnFacebookDataLoaded);
	}

	/// <summary>
	/// The shared request from ProfileManager gets this profile's Id written into it before
	/// sending. IsLoading is set after the call is issued, and any call made while loading returns
	/// at once.
	/// </summary>
	public void LoadOrRefresh()
	{
		if (IsLoading)
		{
			return;
		}

		GetPlayerCombinedInfoRequest request = ProfileManager.PlayerCombinedInfoRequest;
		request.PlayFabId = Id;

		PlayFabClientAPI.GetPlayerCombinedInfo(request, OnCombinedAccountInfoLoaded, OnPlayFabError);
		IsLoading = true;
	}

	/// <summary>
	/// Order matters: account info is processed first and sets Id, so IsLocal is correct for the
	/// data, inventory and avatar steps that follow. User data and read-only data go through the
	/// same handler, so a key present in both ends up with the read-only value.
	/// </summary>
	public void OnCombinedAccountInfoLoaded(GetPlayerCombinedInfoResult result)
	{
		ProcessAccountInfo(result.InfoResultPayload.AccountInfo);
		ProcessPlayerData(result.InfoResultPayload.UserData);
		ProcessPlayerData(result.InfoResultPayload.UserReadOnlyData);
		ProcessPlayerStats(result.InfoResultPayload.PlayerStatistics);

		if (IsLocal)
		{
			PurchaseManager.Instance.ProcessPlayerInventory(result.InfoResultPayload.UserInventory,
				result.InfoResultPayload.UserVirtualCurrency);
		}

		IsLoading = false;
	}

	/// <summary>
	/// ServiceUnavailable triggers an immediate connectivity check instead of a log entry.
	/// IsLoading is not cleared here; it stays set until the timeout or a connectivity drop.
	/// </summary>
	private void OnPlayFabError(PlayFabError error)
	{
		if (error.Error == PlayFabErrorCode.ServiceUnavailable)
		{
			InternetWatchdog.CheckNow();
		}
		else
		{
			Debug.LogErrorFormat("error {0} message {1} details {2}",
				error.Error.Stringify(),
				error.ErrorMessage,
				error.ErrorDetails.Stringify());
		}
	}

	/// <summary>
	/// Recognises three keys: "avatar", LONGEST_WORD and HI_SCORE_WORD; all other keys are ignored.
	/// </summary>
	public void ProcessPlayerData(Dictionary<string, UserDataRecord> data)
	{
		if (data.IsNullOrEmpty())
		{
			return;
		}

		foreach (string key in data.Keys)
		{
			switch (key)
			{
				// For the local player, an "avatar" user-data value other than "default" is copied
				// to PlayFab's avatar URL, and afterwards its user-data entry is written as null.
				// The value "default" is not copied; its entry is written as null, and AvatarUrl
				// is set to null once that write succeeds.
				case "avatar":
					AvatarUrl = data[key].Value;
					if (IsLocal)
					{
						if (!"default".Equals(AvatarUrl))
						{
							UpdateAvatarUrlRequest avatarUrlRequest = new UpdateAvatarUrlRequest();
							avatarUrlRequest.ImageUrl = data[key].Value;
							PlayFabClientAPI.UpdateAvatarUrl(avatarUrlRequest, avatarUrlResult =>
							{
								UpdateUserDataRequest userDataRequest = new UpdateUserDataRequest();
								userDataRequest.Data = new Dictionary<string, string>();
								userDataRequest.Data.Add("avatar", null);
								PlayFabClientAPI.UpdateUserData(userDataRequest, result =>
								{
								}, error =>
								{
									Debug.LogErrorFormat("UpdateUserData: error {0} message {1} details {2}",
										error.Error.Stringify(),
										error.ErrorMessage,
										error.ErrorDetails.Stringify());
								});
							}, error =>
							{
								Debug.LogErrorFormat("UpdateAvatarUrl: error {0} message {1} details {2} ImageUrl={3}",
									error.Error.Stringify(),
									error.ErrorMessage,
									error.ErrorDetails.Stringify(),
									AvatarUrl.Stringify());
							});
						}
						else
						{
							var userDataRequest = new UpdateUserDataRequest {Data = new Dictionary<string, string>()};
							userDataRequest.Data.Add("avatar", null);
							PlayFabClientAPI.UpdateUserData(userDataRequest,
								result =>
								{
									AvatarUrl = null;
								}, error =>
								{
									Debug.LogErrorFormat("UpdateUserData: error {0} message {1} details {2}",
										error.Error.Stringify(),
										error.ErrorMessage,
										error.ErrorDetails.Stringify());
								});
						}
					}

					break;
				case PlayerStatsInfo.LONGEST_WORD:
					Stats.LongestWord = data[key].Value;
					break;
				case PlayerStatsInfo.HI_SCORE_WORD:
					Stats.HiScoreMoveWord = data[key].Value;
					break;
			}
		}
	}

	public void ProcessAccountInfo(UserAccountInfo accountInfo)
	{
		if (accountInfo.IsNull())
		{
			return;
		}

		// Picks the name in this order: the title display name, then the username (also saved as
		// the display name for the local player), then "u" followed by the PlayFab id, so id
		// ABC123 gives "uABC123".
		string id = accountInfo.PlayFabId;
		Id = id;

		if (string.IsNullOrEmpty(accountInfo.TitleInfo.DisplayName))
		{
			if (string.IsNullOrEmpty(accountInfo.Username))
			{
				PlayerName = string.Format("{0}{1}", "u", id);
			}
			else
			{
				PlayerName = accountInfo.Username;
				if (IsLocal)
				{
					PlayFabLogic.Instance.UpdateDisplayName(accountInfo.Username);
				}
			}
		}
		else
		{
			PlayerName = accountInfo.TitleInfo.DisplayName;
		}

		// The link flags are static, so they are set only from the local player's own account
		// info.
		if (IsLocal)
		{
			PlayFabLogic.IsEmailLinked = (accountInfo.PrivateInfo != null) &&
			                             (!accountInfo.PrivateInfo.Email.IsNullOrEmpty());
			PlayFabLogic.IsFacebookLinked = (accountInfo.FacebookInfo != null);
			PlayFabLogic.IsGoogleLinked = (accountInfo.GoogleInfo != null);
			PlayFabLogic.IsAndroidLinked = (accountInfo.AndroidDeviceInfo != null);
		}

		// Assigned last, once Id is known, so any avatar handling that depends on IsLocal sees the
		// correct value.
		AvatarUrl = accountInfo.TitleInfo.AvatarUrl;
	}

	public void ProcessPlayerStats(List<StatisticValue> stats)
	{
		if (stats.IsNullOrEmpty())
		{
			return;
		}

		// Maps each statistic by name to the matching Stats property and skips unknown names. Each
		// setter's equality check keeps unchanged values from raising events.
		for (int i = 0; i < stats.Count; i++)
		{
			switch (stats[i].StatisticName)
			{
				case PlayerStatsInfo.AVG_LENGTH_MOVE:
					Stats.AvgLengthMove = stats[i].Value;
					break;
				case PlayerStatsInfo.AVG_SCORE_MOVE:
					Stats.AvgScoreMove = stats[i].Value;
					break;
				case PlayerStatsInfo.HI_MULTIPLIER:
					Stats.HiMultiplier = stats[i].Value;
					break;
				case PlayerStatsInfo.HI_SCORE_GAME:
					Stats.HiScoreGame = stats[i].Value;
					break;
				case PlayerStatsInfo.HI_SCORE_MOVE:
					Stats.HiScoreMove = stats[i].Value;
					break;
				case PlayerStatsInfo.MAX_LENGTH_MOVE:
					Stats.MaxLengthMove = stats[i].Value;
					break;
			}
		}
	}

	~SoldaRoProfile()
	{
		InternetWatchdog.InternetStatusChanged -= InternetWatchdogOnInternetStatusChanged;
	}

	/// <summary>
	/// Only a lost connection ends a load; regaining the connection does nothing, so the next
	/// LoadOrRefresh has to start a new request.
	/// </summary>
	private void InternetWatchdogOnInternetStatusChanged(bool internet)
	{
		if (!internet)
		{
			IsLoading = false;
		}
	}
}
