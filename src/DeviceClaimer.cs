/*
 * Claims an Android device ID for PlayFab in three steps: it logs in with that ID over plain HTTP
 * POSTs to the client API and keeps the session ticket, uses the ticket to unlink the same ID, and
 * then calls PlayFabLogic to link the device. The two requests must run in that order, since
 * unlink needs the ticket as its authentication header. Any failure logs the error, passes the
 * response body to HandleError and stops the chain.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Text;
using PlayFab.ClientModels;
using PlayFab.Json;
using System.Collections.Generic;
using PlayFab;

// Use to claim or unclaim a anroid device id.

[DisallowMultipleComponent]
public class DeviceClaimer : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance: login sets it, unlink reads it, and a successful unlink clears it
    /// to empty.
    /// </summary>
    private static string sessionTicket;

    public void ClaimAndroidDevice()
    {
        StartCoroutine(LoginWithDevice());
    }

    // Authenticate a new session ticket with an device id.

    private IEnumerator LoginWithDevice()
    {
        string loginWithDeviceIdurl = ConstructURL("LoginWithAndroidDeviceID");
        // Doubled braces are literal JSON braces; the title ID and device ID are placed into the
        // text as is.
        string loginRequestData = string.Format("{{\"TitleId\":\"{0}\",\"AndroidDeviceId\":\"{1}\"}}", "YOUR_PLAYFAB_TITLE_ID", Utils.GetDeviceId());
        using (UnityWebRequest loginWithDeviceRequest = new UnityWebRequest(loginWithDeviceIdurl, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(loginRequestData);
            loginWithDeviceRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            loginWithDeviceRequest.downloadHandler = new DownloadHandlerBuffer();
            loginWithDeviceRequest.SetRequestHeader("Content-Type", "application/json");
            yield return loginWithDeviceRequest.Send();
            // Both transport errors and HTTP status 400 or above count as failure; the error body,
            // if any, goes to HandleError.
            if (loginWithDeviceRequest.isError || loginWithDeviceRequest.responseCode >= 400)
            {
                Debug.LogErrorFormat("DeviceClaimer: error {0}", loginWithDeviceRequest.error);
                HandleError(loginWithDeviceRequest.downloadHandler.text);
                yield break;
            }
            Dictionary<string, object> response = JsonWrapper.DeserializeObject<Dictionary<string, object>>(loginWithDeviceRequest.downloadHandler.text);
            Debug.Log("LoginWithDeviceId response received.");
            // The reply wraps its payload in a data entry, which is turned back into text and
            // parsed as LoginResult to take the session ticket.
            LoginResult responseData = JsonWrapper.DeserializeObject<LoginResult>(response["data"].ToString());
            sessionTicket = responseData.SessionTicket;
            // Unlink runs inside this coroutine only after the ticket is stored, so the login
            // request is disposed only once unlink has finished.
            yield return StartCoroutine(UnlinkDevice());
        }
    }

    // Unlink an device id.

    private IEnumerator UnlinkDevice()
    {
        if (string.IsNullOrEmpty(sessionTicket))
        {
            Debug.LogError("DeviceClaimer: unexpected error, sessionTicket is null or empty.");
            yield break;
        }
        string unlinkDeviceIdurl = ConstructURL("UnlinkAndroidDeviceID");
        string unlinkRequestData = string.Format("{{\"AndroidDeviceId\":\"{0}\"}}", Utils.GetDeviceId());
        using (UnityWebRequest unlinkDeviceRequest = new UnityWebRequest(unlinkDeviceIdurl, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(unlinkRequestData);
            unlinkDeviceRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            unlinkDeviceRequest.downloadHandler = new DownloadHandlerBuffer();
            // The ticket from login authenticates this call.
            unlinkDeviceRequest.SetRequestHeader("X-Authentication", sessionTicket);
            unlinkDeviceRequest.SetRequestHeader("Content-Type", "application/json");
            yield return unlinkDeviceRequest.Send();
            if (unlinkDeviceRequest.isError || unlinkDeviceRequest.responseCode >= 400)
            {
                Debug.LogErrorFormat("DeviceClaimer: error {0}", unlinkDeviceRequest.error);
                HandleError(unlinkDeviceRequest.downloadHandler.text);
                yield break;
            }
            Singleton<PlayFabLogic>.Instance.LinkAndroidDevice();
            // Cleared only after success, so a failed unlink leaves the ticket set until the next
            // login overwrites it.
            sessionTicket = string.Empty;
        }
    }

    // Handle playfab error

    private void HandleError(string response)
    {
        PlayFabError errorResponse = JsonUtility.FromJson<PlayFabError>(response);
        // A transport failure has no body, and its error was logged already.
        if (errorResponse == null)
        {
            return;
        }
        Debug.LogErrorFormat(
            "DeviceClaimer: error {0} message {1} details {2}",
            errorResponse.Error.Stringify(),
            errorResponse.ErrorMessage,
            errorResponse.ErrorDetails.Stringify());
    }

    private string ConstructURL(string methodName)
    {
        return string.Format("https://{0}{1}{2}", "YOUR_PLAYFAB_TITLE_ID", ".playfabapi.com/Client/", methodName);
    }
}
