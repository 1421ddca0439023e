/*
 * Adds a password field to the password-reset panel's email form. Submit is enabled only when both
 * the email and the password checks pass, and it sends the pair to PlayFabLogic for email login.
 * Start hooks the password field before base.Start, and Init clears the field before the base
 * initialisation runs.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

public class EmailSignInPanel : PasswordResetPanel 
{
    [SerializeField]
    protected InputField passwordField;
    protected bool validPassword;

    protected override void Start()
    {
        passwordField.SetOnValueChanged(CheckForPasswordInput);
        base.Start();
    }

    protected override void Init()
    {
        passwordField.text = string.Empty;
        base.Init();
    }

    /// <summary>
    /// Shows one message at a time, email first: with both an invalid email and an invalid
    /// password, only the email bubble appears.
    /// </summary>
    protected override void CheckInputs()
    {
        if (!validEmail)
        {
            ShowBubble("The email address appears to be not valid. Please enter a valid one.");
        }
        else if (!validPassword)
        {
            ShowBubble("The password requires a minimum of 6 characters.");
        }
        else
        {
            HideBubble();
        }
        ToggleSubmit(validEmail && validPassword);
    }

    protected override void SubmitAction()
    {
        PlayFabLogic.Instance.LoginWithEmail(mailField.text, passwordField.text, OnPlayFabError);
    }

    protected virtual void CheckForPasswordInput (string password)
    {
        // Accepts 6 to 100 characters inclusive, so a 5-character password fails. Each change
        // re-runs CheckInputs to update the bubble and the submit button.
        validPassword = !password.IsNullOrEmpty() && password.Length >= 6 && password.Length <= 100;
        CheckInputs();
    }

    public void OpenPasswordResetPanel()
    {
        Singleton<UIManager>.Instance.OpenPasswordResetPanel();
    }
}
