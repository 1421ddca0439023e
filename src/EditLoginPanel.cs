/*
 * Reuses the sign-up form to add an email and a password to the current PlayFab account, using the
 * local profile's player name as the username. On success it marks the email as linked, removes
 * the loader and returns to the previous panel.
 */
using PlayFab;
using PlayFab.ClientModels;

public class EditLoginPanel : SignUpPanel
{
    protected override void SubmitAction()
    {
        LinkPlayFabAccount(ProfileManager.LocalSoldaRoProfile.PlayerName, mailField.text, passwordField.text);
    }

    public void LinkPlayFabAccount(string userName, string email, string password)
    {
        UIManager.Instance.DisplayOverlayLoader("LINKING...");
        var request = new AddUsernamePasswordRequest { Username = userName, Password = password, Email = email };
        PlayFabClientAPI.AddUsernamePassword(request, OnPlayFabAccountLinked,OnPlayFabError);
    }

    private void OnPlayFabAccountLinked(AddUsernamePasswordResult result)
    {
        PlayFabLogic.IsEmailLinked = true;
        UIManager.Instance.DismissOverlayLoader();
        UIManager.Instance.BackToPreviousPanel();
    }
}
