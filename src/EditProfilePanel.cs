/*
 * Drives the profile-editing screen, where the player changes the avatar and links or unlinks
 * Facebook and Google logins. Awake wires the buttons once. Init then draws the link buttons from
 * PlayFabLogic's static flags and subscribes to link changes, image-picker events and the local
 * profile's PropertyChanged. CleanUp removes those subscriptions again. A new avatar image can
 * come from the Android gallery, the Android camera or the iOS picker, and each is handed to
 * avatarManager for upload. The panel then redraws only when the profile reports a PLAYER_AVATAR
 * change.
 */
using System.ComponentModel;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class EditProfilePanel : PanelScript
{
    [SerializeField]
    private Image localProfilePictureHolder;

    [SerializeField]
    private Button setFacebookProfilePictureButton;

    [SerializeField]
    private Button setGooglePlusProfilePictureButton;

    [SerializeField]
    private Button setDefaultProfilePictureButton;

    [SerializeField]
    private Button linkOrUnlinkFacebookButton;

    [SerializeField]
    private Button linkOrUnlinkGoogleButton;

    [SerializeField]
    private Button editLoginButton;

    [SerializeField]
    private Button cameraCaptureButton;

    [SerializeField]
    private Button galleryPickerButton;

    [SerializeField]
    private AvatarManager avatarManager;

    /// <summary>
    /// Set in Init from ProfileManager.LocalSoldaRoProfile. When it is null, Init stops before
    /// subscribing to its PropertyChanged, which is why CleanUp checks it.
    /// </summary>
    private SoldaRoProfile profileToUpdate;

    private Text linkOrUnlinkFacebookButtonText;
    
    private Text linkOrUnlinkGoogleButtonText;

    private PlayFabLogic playFabManager;

    [SerializeField]
    private AndroidPermissionsPlugin androidPermissionsPlugin;

    [SerializeField]
    private AndroidGalleryPlugin androidGalleryPlugin;

    [SerializeField]
    private AndroidCameraPlugin androidCameraPlugin;

    protected override void Init()
    {
        base.Init();
        // These handlers are removed in CleanUp. Opening and closing the panel therefore leaves no
        // extra subscriptions.
        PlayFabLogic.LinkUnlinkEvent += UpdateUI;
        IOSCamera.OnImagePicked += IosImagePicked;
        AndroidGalleryPlugin.ImageReady += AndroidGalleryPluginOnImageReady;
        // The link buttons are drawn from the current static state here. Later changes arrive
        // through LinkUnlinkEvent.
        UpdateFacebookUI(PlayFabLogic.IsFacebookLinked);
        UpdateGoogleUI(PlayFabLogic.IsGoogleLinked);
        SetLoginEditUI(PlayFabLogic.IsEmailLinked);
        profileToUpdate = ProfileManager.LocalSoldaRoProfile;
        // A null profile skips avatar drawing and the PropertyChanged subscription. The link
        // buttons drawn above still show.
        if(profileToUpdate.IsNull())
        {
            Debug.LogError("ProfileToUpdate is null");
            return;
        }
        // The revert-to-default button is only useful when the avatar is a URL, meaning a custom
        // picture is set.
        setDefaultProfilePictureButton.gameObject.SetActiveSafe(profileToUpdate.AvatarUrl.IsUrl());
        if (!profileToUpdate.PlayerAvatar.IsNull())
        {
            localProfilePictureHolder.SetTexture2D(profileToUpdate.PlayerAvatar);
        }
        else
        {
            localProfilePictureHolder.SetSprite(SpriteDpiManager.GetSpriteByName("DefaultAvatar-3x"),true);
        }
        profileToUpdate.PropertyChanged += Local_PropertyChanged;
    }

    protected override void CleanUp()
    {
        base.CleanUp();
        PlayFabLogic.LinkUnlinkEvent -= UpdateUI;
        AndroidGalleryPlugin.ImageReady -= AndroidGalleryPluginOnImageReady;
        IOSCamera.OnImagePicked -= IosImagePicked;
        if (!profileToUpdate.IsNull())
        {
            profileToUpdate.PropertyChanged -= Local_PropertyChanged;
        }
    }


    protected override void Awake()
    {
        base.Awake();
        playFabManager = PlayFabLogic.Instance;
        setFacebookProfilePictureButton.SetOnClick(SetFacebookProfilePicture);
        // The Google picture button goes straight to PlayFabLogic. The Facebook one goes through
        // SetFacebookProfilePicture, which may first have to log in.
        setGooglePlusProfilePictureButton.SetOnClick(playFabManager.SetGooglePlusProfilePicture);
        setDefaultProfilePictureButton.SetOnClick(SetDefaultProfilePicture);
        linkOrUnlinkFacebookButton.SetOnClick(LinkOrUnlinkFacebook);
        linkOrUnlinkGoogleButton.SetOnClick(LinkOrUnlinkGoogle);
        // These label references are written by UpdateFacebookUI and UpdateGoogleUI. Awake has to
        // run before Init, which calls them.
        linkOrUnlinkFacebookButtonText = linkOrUnlinkFacebookButton.GetComponentInChildren<Text>();
        linkOrUnlinkGoogleButtonText = linkOrUnlinkGoogleButton.GetComponentInChildren<Text>();
        galleryPickerButton.SetOnClick(PickImage);
        cameraCaptureButton.SetOnClick(CaptureImage);
    }

    /// <summary>
    /// Receives the result of the gallery pick started in PickImage and uploads the chosen file as
    /// the local avatar.
    /// </summary>
    private void AndroidGalleryPluginOnImageReady(string path, bool deleteAfterUpload)
    {
        avatarManager.UploadLocalProfileAvatar(path, true);
    }

        /// <summary>
        /// Routes a LinkUnlinkEvent to the matching section of the panel. Pathways not listed in
        /// the switch change nothing.
        /// </summary>
        private void UpdateUI(LoginPathways path, bool linked)
    {
        switch (path)
        {
            case LoginPathways.Facebook:
                UpdateFacebookUI(linked);
                break;
            case LoginPathways.Google:
                UpdateGoogleUI(linked);
                break;
            case LoginPathways.Email:
                SetLoginEditUI(linked);
                break;
        }
    }
    
    /// <summary>
    /// The unlink button is shown only when LoginPathwaysCount exceeds 2. With a count of 2 a
    /// linked Facebook button is hidden, and with 3 it shows as "UNLINK FACEBOOK". An unlinked
    /// account always sees "LINK FACEBOOK".
    /// </summary>
    private void UpdateFacebookUI(bool linked)
    {
        linkOrUnlinkFacebookButtonText.text = !linked ? "LINK FACEBOOK" : "UNLINK FACEBOOK";
        setFacebookProfilePictureButton.gameObject.SetActiveSafe(linked);
        linkOrUnlinkFacebookButton.gameObject.SetActiveSafe(!linked || PlayFabLogic.LoginPathwaysCount > 2);
    }

    private void UpdateGoogleUI(bool linked)
    {
        linkOrUnlinkGoogleButtonText.text = !linked ? "LINK GOOGLE" : "UNLINK GOOGLE";
        setGooglePlusProfilePictureButton.gameObject.SetActiveSafe(linked);
        linkOrUnlinkGoogleButton.gameObject.SetActiveSafe(!linked || PlayFabLogic.LoginPathwaysCount > 2);
    }

    /// <summary>
    /// The edit-login button shows only while no email login is linked.
    /// </summary>
    private void SetLoginEditUI(bool linked)
    {
        editLoginButton.gameObject.SetActiveSafe(!linked);
    }

    /// <summary>
    /// Asks for storage permission first. Only when it is granted does the gallery open, keyed by
    /// the PlayFab id. The picked file comes back through AndroidGalleryPlugin.ImageReady.
    /// </summary>
    private void PickImage()
    {
        androidPermissionsPlugin.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE",permission =>
        {
            androidGalleryPlugin.PickImageFromGallery(PlayFabLogic.PlayFabId);
        },permission =>
        {
            UIManager.Instance.DisplayErrorMessage("Permission Denied!",true);
        });
    }

    /// <summary>
    /// Same permission gate as PickImage. Here the camera returns the file path directly to its
    /// callback, which uploads it, and any failing result code shows an error instead.
    /// </summary>
    private void CaptureImage()
    {
        androidPermissionsPlugin.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE", permission =>
        {
            androidCameraPlugin.TakePicture(PlayFabLogic.PlayFabId,
                path => { avatarManager.UploadLocalProfileAvatar(path, true); },
                resultCode => { UIManager.Instance.DisplayErrorMessage("Error Taking Picture!",true); });
        }, permission =>
        {
            UIManager.Instance.DisplayErrorMessage("Permission Denied!",true);
        });
    }


    /// <summary>
    /// Called through IOSCamera.OnImagePicked. The file name joins the profile id with milliseconds
    /// since startup, so id "A1" at 12.5 s gives "A1_12500". The image is resampled and cropped to
    /// 512×512, encoded as JPG and written under persistentDataPath before upload. It relies on
    /// profileToUpdate having been set by Init.
    /// </summary>
    public void IosImagePicked(IOSImagePickResult result)
    {
        if (result.IsSucceeded)
        {
            var fileName = string.Format("{0}_{1}", profileToUpdate.Id, Time.time * 1000);
            var filePath = string.Format("{0}/{1}", Application.persistentDataPath, fileName);
            var compressed = TextureUtils.ResampleAndCrop(result.Image, 512, 512);
            var highQualityImageBytes = compressed.EncodeToJPG();
            System.IO.File.WriteAllBytes(filePath, highQualityImageBytes);
            avatarManager.UploadLocalProfileAvatar(filePath, true);
        }
        else
        {
            Debug.LogWarning("iOS: Failed to load Image");
        }
    }

    private void Local_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only avatar changes refresh this panel; other property names are ignored.
        if (e.PropertyName.Equals(SoldaRoProfile.PLAYER_AVATAR))
        {
            setDefaultProfilePictureButton.gameObject.SetActiveSafe(profileToUpdate.AvatarUrl.IsUrl());
            localProfilePictureHolder.SetAvatar(profileToUpdate.PlayerAvatar);
        }
    }

    /// <summary>
    /// Does nothing unless a URL avatar is set. URLs containing "cloudinary" are removed through
    /// avatarManager. Any other URL is cleared by setting an empty avatar through PlayFab.
    /// </summary>
    public void SetDefaultProfilePicture()
    {
        if (profileToUpdate.AvatarUrl.IsUrl())
        {
            if (profileToUpdate.AvatarUrl.Contains("cloudinary"))
            {
                avatarManager.DeleteLocalProfileAvatar();
            }
            else
            {
                playFabManager.SetAvatar(string.Empty);
            }
        }
    }

    /// <summary>
    /// Handles three cases. If Facebook is not linked, it links first and retries through a
    /// one-shot LinkUnlinkEvent handler. If it is linked but the Facebook SDK is logged out, it
    /// logs in with read permissions and calls itself again on success, which now reaches the fetch
    /// branch. Once logged in, it asks the profile to fetch the Facebook picture.
    /// </summary>
    public void SetFacebookProfilePicture()
    {
        if (!PlayFabLogic.IsFacebookLinked)
        {
            PlayFabLogic.LinkUnlinkEvent += PlayFabLogicOnLinkUnlinkEvent;
            PlayFabLogic.Instance.LoginToFacebook();
        }
        else
        {
            if (!FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(GameConstants.FacebookPermissions, result =>
                {
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        SetFacebookProfilePicture();
                    }
                    else
                    {
                        Debug.LogErrorFormat("FB login failure. error={0}", result.Error);
                    }
                });
            }
            else
            {
                profileToUpdate.GetFacebookProfilePicture();
            }
        }
    }

    /// <summary>
    /// Removes itself after the first LinkUnlinkEvent of any pathway. The retry happens only if
    /// that first event is a successful Facebook link.
    /// </summary>
    private void PlayFabLogicOnLinkUnlinkEvent(LoginPathways path, bool state)
    {
        if (path == LoginPathways.Facebook && state)
        {
            SetFacebookProfilePicture();
        }
        PlayFabLogic.LinkUnlinkEvent -= PlayFabLogicOnLinkUnlinkEvent;
    }

    /// <summary>
    /// A linked account is unlinked. An unlinked one is linked by a Facebook login, but only while
    /// a PlayFab session exists; otherwise only an error is logged.
    /// </summary>
    public void LinkOrUnlinkFacebook()
    {
        if (PlayFabLogic.IsFacebookLinked)
        {
            playFabManager.UnlinkFacebookAccount();
        }
        else if (PlayFabLogic.IsLoggedIn)
        {
            playFabManager.LoginToFacebook();
        }
        else
        {
            Debug.LogError("Unhandled Situation");
        }
    }

    /// <summary>
    /// Mirrors LinkOrUnlinkFacebook for Google.
    /// </summary>
    public void LinkOrUnlinkGoogle()
    {
        if (PlayFabLogic.IsGoogleLinked)
        {
            playFabManager.UnlinkGoogleAccount();
        }
        else if (PlayFabLogic.IsLoggedIn)
        {
            playFabManager.LoginWithGoogle();
        }
        else
        {
            Debug.LogError("Unhandled Situation");
        }
    }
}
