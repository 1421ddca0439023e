/*
 * Sign-up form that adds a username and a password confirmation to the email sign-in panel, then
 * registers through PlayFabLogic.RegisterWithPlayFab. Each field's value-change callback updates
 * its own flag and calls CheckInputs. CheckInputs shows the first failing rule in the bubble and
 * enables submit only when the email, username, password and match flags all hold. The password
 * and confirmation checks call each other, so editing either one keeps passwordMatch in step.
 */
using UnityEngine;
using UnityEngine.UI;

using PlayFab;
using PlayFab.ClientModels;
using ExitGames.Client.Photon;

public class SignUpPanel : EmailSignInPanel {

    //====================================================================================================================
    // SERIALIZED VARIABLES
    //====================================================================================================================
    [SerializeField]
    protected InputField userNameField;
    [SerializeField]
    protected InputField passwordVerifyField;

    //====================================================================================================================
    // NON-SERIALIZED VARIABLES
    //====================================================================================================================
    protected bool passwordMatch;
    protected bool validUsername;

    //====================================================================================================================
    // UNITY METHODS
    //====================================================================================================================
    protected override void Start() {
        base.Start();
        // Add ConfirmPassword inputs ValueChanged callbacks
        passwordVerifyField.SetOnValueChanged(CheckPasswordMatch);
    }

    //====================================================================================================================
    /// <summary>
    /// Method that clear all the sign in fields.
    /// </summary>
    protected override void Init() {
        // The username callback is attached in Init, so it is set again on every reset.
        userNameField.SetOnValueChanged(CheckForUserNameInput);
        userNameField.text = string.Empty;
        passwordVerifyField.text = string.Empty;
        base.Init();
    }

    //====================================================================================================================
    protected override void CheckInputs() {
        // Field tests are Unity object checks, so an unassigned field skips its message. Its flag
        // still blocks submit, because ToggleSubmit ignores the fields.
        if (mailField && !validEmail)
            ShowBubble("The email address appears to be not valid. Please enter a valid one.");
        else if (userNameField && !validUsername)
            ShowBubble("The username should contain between 3 and 20 characters.");
        else if (passwordField && !validPassword)
            ShowBubble("The password require a minimum of 6 characters.");
        else if (passwordVerifyField && !passwordMatch) {
            ShowBubble("Password verification does not match your initial password.");
        } else
            HideBubble();

        ToggleSubmit(validEmail && validPassword && validUsername && passwordMatch);
    }
    //====================================================================================================================
    protected override void SubmitAction() {
        // The typed values go straight to PlayFabLogic, and registration failures come back
        // through the inherited OnPlayFabError.
        Singleton<PlayFabLogic>.Instance.RegisterWithPlayFab(userNameField.text, mailField.text, passwordField.text, OnPlayFabError);
    }
    //====================================================================================================================
    protected void CheckForUserNameInput(string username) {
        // Null check
        validUsername = !username.IsNullOrEmpty();
        // Length check
        validUsername = validUsername && ((username.Length >= 3) && (username.Length <= 20));
        // Bounds are inclusive: "ab" fails, "abc" up to 20 characters pass, and 21 characters
        // fail.
        CheckInputs();
    }
    //====================================================================================================================
    protected void CheckPasswordMatch(string pass) {
        // Null check
        passwordMatch = !pass.IsNullOrEmpty();
        // Equality check
        passwordMatch = passwordMatch && pass.Equals(passwordField.text);
        // The back-call happens only while the password is not yet valid. If that check succeeds,
        // it calls back here with validPassword now true, so the pair goes at most one round trip.
        // Typing a matching confirmation before the password was checked therefore validates the
        // password too.
        if (passwordMatch && !validPassword) {
            CheckForPasswordInput(passwordField.text);
        }
        CheckInputs();
    }
    //====================================================================================================================
    protected override void CheckForPasswordInput(string password)
    {
        validPassword = !password.IsNullOrEmpty();
        validPassword = validPassword && ((password.Length >= 6) && (password.Length <= 100));
        // Accepts 6 to 100 characters. Only a valid password rechecks the confirmation; an invalid
        // one leaves passwordMatch as it was, and submit stays off through validPassword.
        if (validPassword)
        {
            CheckPasswordMatch(passwordVerifyField.text);
        }
        CheckInputs();
    }
}
