/*
 * Panel that sends a PlayFab account recovery email. Each edit of the mail field rechecks the
 * address against MatchEmailPattern, updates the hint bubble and enables submit only for a valid
 * address. Submitting shows an overlay loader that the success callback dismisses, while failures
 * go to the inherited OnPlayFabError.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

using PlayFab;
using PlayFab.ClientModels;

public class PasswordResetPanel : InputFormPanel {

    //====================================================================================================================
    // SERIALIZED VARIABLES
    //====================================================================================================================
    [SerializeField]
    protected InputField mailField;

    //====================================================================================================================
    // NON-SERIALIZED VARIABLES
    //====================================================================================================================
    protected bool validEmail;

    //====================================================================================================================
    // UNITY METHODS
    //====================================================================================================================
    protected override void Start() {
        // Add Email input ValueChanged callback
        mailField.SetOnValueChanged(CheckForEmailInput);
        base.Start();
    }

    //====================================================================================================================
    /// <summary>
    /// Method that clear all the sign in fields.
    /// </summary>
    protected override void Init() {
        // Clears the address before the base reset. validEmail itself is not reset here; it only
        // changes through the value-change callback.
        mailField.text = string.Empty;
        base.Init();
    }

    //====================================================================================================================
    protected void CheckForEmailInput(string email) {
        // The match ignores case, and each edit recomputes validity from scratch, so the bubble
        // and submit state always follow the current text.
        validEmail = Regex.IsMatch(email, MatchEmailPattern, RegexOptions.IgnoreCase);
        CheckInputs();
    }
    //====================================================================================================================
    protected override void SubmitAction() {
        ResetPassword(mailField.text);
    }
    //====================================================================================================================
    private void ResetPassword(string email) {
        Singleton<UIManager>.Instance.DisplayOverlayLoader("PROCESSING...");
        // The request names the configured PlayFab title. Only the success path shown here
        // dismisses the loader.
        PlayFabClientAPI.SendAccountRecoveryEmail(new SendAccountRecoveryEmailRequest() {
            Email = email,
            TitleId = PlayFabSettings.TitleId
        }, OnPasswordReset, OnPlayFabError);
    }
    //====================================================================================================================
    void OnPasswordReset(SendAccountRecoveryEmailResult result) {
        Singleton<UIManager>.Instance.DismissOverlayLoader();
    }
    //====================================================================================================================
    protected override void CheckInputs() {
        // The bubble shows whenever the address is invalid, an empty field included, and submit is
        // enabled exactly when the address is valid.
        if (!validEmail)
            ShowBubble("The email address appears to be not valid. Please enter a valid one.");
        else
            HideBubble();

        ToggleSubmit(validEmail);
    }
}
