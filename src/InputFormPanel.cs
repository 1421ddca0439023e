/*
 * Base for form panels that validate input and submit to PlayFab. Subclasses implement CheckInputs
 * and SubmitAction. This class wires the submit button and manages an error bubble. It also turns
 * PlayFab errors into bubble messages.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class InputFormPanel : PanelScript
{

    [SerializeField]
    protected GameObject bubble;
    protected Text bubbleContentText;

    [SerializeField]
    protected Button submitButton;
    protected Image submitButtonImage;

    [SerializeField]
    protected Color submitInactiveColor;
    [SerializeField]
    protected Color submitActiveColor;

    /// <summary>
    /// A whole-string email pattern for the lowercase letters, digits and symbols it lists.
    /// </summary>
    public const string MatchEmailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";

    protected abstract void CheckInputs();

    protected abstract void SubmitAction();

    /// <summary>
    /// Caches the bubble text and submit image that ShowBubble and ToggleSubmit write to.
    /// </summary>
    protected virtual void Start()
    {
        bubbleContentText = bubble.GetComponentInChildren<Text>();
        submitButton.SetOnClick(SubmitAction);
        submitButtonImage = submitButton.GetComponent<Image>();
    }

    /// <summary>
    /// Every opening starts with submit disabled and no bubble. A subclass has to call
    /// ToggleSubmit(true) once its inputs pass.
    /// </summary>
    protected override void Init()
    {
        ToggleSubmit(false);
        HideBubble();
        base.Init();
    }

    protected override void CleanUp()
    {
        HideBubble();
        base.CleanUp();
    }

    protected virtual void ShowBubble(string content)
    {
        bubbleContentText.text = content;
        bubble.SetActiveSafe(true);
    }

    protected virtual void HideBubble()
    {
        bubble.SetActiveSafe(false);
    }

    /// <summary>
    /// Enabling submit also hides any error bubble, so a fixed input clears the old message.
    /// </summary>
    protected virtual void ToggleSubmit(bool interactable)
    {
        if (interactable)
        {
            HideBubble();
        }

        submitButton.interactable = interactable;
        submitButtonImage.color = interactable ? submitActiveColor : submitInactiveColor;
    }

    /// <summary>
    /// The overlay loader is dismissed first for every error. Most known codes show a message and
    /// disable submit until the input changes. ServiceUnavailable keeps the submit state and
    /// triggers a connectivity check. Unknown codes are logged and get a generic message.
    /// </summary>
    protected virtual void OnPlayFabError(PlayFabError error)
    {

        UIManager.Instance.DismissOverlayLoader();
        switch (error.Error)
        {
            case PlayFabErrorCode.AccountNotFound:
                ShowBubble("There is currently no account with that email address.");
                ToggleSubmit(false);
                break;
            case PlayFabErrorCode.NameNotAvailable:
                ShowBubble("The displayed name you chose appears to be taken.");
                ToggleSubmit(false);
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                ShowBubble("The username is already taken. Try another one.");
                ToggleSubmit(false);
                break;
            case PlayFabErrorCode.InvalidEmailOrPassword:
                ShowBubble("Invalid password. Please check your credentials");
                ToggleSubmit(false);
                break;
            case PlayFabErrorCode.EmailAddressNotAvailable:
                ShowBubble("There is already an account using that email address.");
                ToggleSubmit(false);
                break;
            case PlayFabErrorCode.ServiceUnavailable:
                ShowBubble("It seems that the service is unavailable for now. Please try again later.");
                InternetWatchdog.CheckNow();
                break;
            default:
                Debug.LogErrorFormat("Unhandled PlayFab Auth Error = {0} {1}", error.Error, error.ErrorMessage);
                ShowBubble("An error has occurred. Please try again.");
                break;
        }
    }
}
