/*
 * Lets the player change their displayed name through PlayFab. Each edit of the field is checked
 * for length, and the result toggles both the submit button and a hint bubble. Init pre-fills the
 * field with the local profile's name. A successful update copies the name the server returns into
 * the local profile and the Photon nickname, then returns to the previous panel.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

public class EditDisplayedNamePanel : InputFormPanel
{
    [SerializeField]
    InputField displayNameField;

    bool validDisplayName;

    UIManager uiManager;

    SoldaRoProfile localProfile;

    /// <summary>
    /// Shared by all instances. Only DisplayName is set, and each submit overwrites it.
    /// </summary>
    public static UpdateUserTitleDisplayNameRequest Request = new UpdateUserTitleDisplayNameRequest();

    protected override void Awake()
    {
        base.Awake();
        uiManager = UIManager.Instance;
        displayNameField.SetOnValueChanged(CheckDisplayNameInput);
    }

    protected override void Init()
    {
        localProfile = ProfileManager.LocalSoldaRoProfile;
        displayNameField.text = localProfile.PlayerName;
        base.Init();
    }

    void CheckDisplayNameInput(string displayNameText)
    {
        // Accepts lengths 4 to 24: a 3-character name fails, while names of 4 and 24 characters
        // pass.
        validDisplayName = !displayNameText.IsNullOrEmpty() &&
            ( displayNameText.Length < 25 && displayNameText.Length > 3);
        CheckInputs();
    }

    protected override void SubmitAction()
    {
        uiManager.DisplayOverlayLoader("UPDATING...");

        Request.DisplayName = displayNameField.text;

        PlayFabClientAPI.UpdateUserTitleDisplayName(Request, OnDisplayNameUpdated, OnPlayFabError);
    }

    void OnDisplayNameUpdated(UpdateUserTitleDisplayNameResult result)
    {
        uiManager.DismissOverlayLoader();
        localProfile.PlayerName = result.DisplayName;
        PhotonManager.Instance.PhotonClient.NickName = result.DisplayName;
        uiManager.BackToPreviousPanel();
    }

    protected override void CheckInputs()
    {
        if (!validDisplayName)
        {
            ShowBubble("The display name should be between 3 and 25 characters.");
        }
        else
        {
            HideBubble();
        }
        ToggleSubmit(validDisplayName);
    }
}
