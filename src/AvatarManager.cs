/*
 * Uploads or deletes the local player's avatar through a Cloudinary handler and mirrors the
 * outcome into PlayFab via PlayFabLogic.SetAvatar. The handler is created lazily on first use and
 * then reused. Each call passes a callback that inspects the response dictionary: on an error
 * message it logs and stops; otherwise it sets the new image URL, or an empty avatar after
 * deletion.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AvatarManager : MonoBehaviour {
    
    private CloudinaryHandler _cloudinary;
    private CloudinaryHandler cloudinary
    {
        get
        {
            // Created on first access with the local PlayFab id as it is at that moment. The
            // cached handler keeps that value afterwards.
            if (_cloudinary.IsNull())
                _cloudinary = new CloudinaryHandler(this, "YOUR_CLOUDINARY_API_KEY", "YOUR_CLOUDINARY_API_SECRET", "YOUR_CLOUDINARY_CLOUD_NAME", ProfileManager.LocalPlayFabId);
            return _cloudinary;
        }
    }

    private PlayFabLogic playFabManager;



    //====================================================================================================================
    // UNITY METHODS
    //====================================================================================================================
    private void Start() {
        playFabManager = Singleton<PlayFabLogic>.Instance;
    }

    //====================================================================================================================
    // CLOUDINARY CLIENT METHODS
    //====================================================================================================================
    public void UploadLocalProfileAvatar(string path, bool deleteAfterUpload) {
        BackgroundAvatarUpload(path, deleteAfterUpload);
    }
    //====================================================================================================================
    private void BackgroundAvatarUpload(string path, bool deleteAfterUpload) {
        // The handler hands path and deleteAfterUpload back to HandleUploadResponse together with
        // the result dictionary.
        cloudinary.Upload(path, HandleUploadResponse, deleteAfterUpload);
    }
    //====================================================================================================================
    private void HandleUploadResponse(Dictionary<string, object> uploadResult, string path, bool deleteAfterUpload) {
        object response;
        //Check error message in response
        if (uploadResult.TryGetValue("error", out response)) {
            // The error may be a nested object with a message or a plain string, so {"error":
            // {"message": "m"}} and {"error": "m"} both give "m". An empty or missing message lets
            // processing continue as if there were no error.
            string errorMessage = response is IDictionary<string, object> ? ((IDictionary<string, object>)response)["message"] as string : response as string;
            if (!string.IsNullOrEmpty(errorMessage)) {
                Debug.LogErrorFormat("Error while uploading avatar with error message {0}", errorMessage);
                return;
            }
        }
        // Reached only when there is no error message, so a failed upload keeps the local file.
        // The file is deleted even when no secure_url comes back.
        if (deleteAfterUpload)
            File.Delete(path);

        //If no error message
        if (uploadResult.TryGetValue("secure_url", out response)) {
            string url = response as string;
            // The secure URL returned by Cloudinary becomes the player's avatar in PlayFab.
            playFabManager.SetAvatar(url);
        }
    }

    //====================================================================================================================
    public void DeleteLocalProfileAvatar() {
        cloudinary.Delete(HandleDeleteResponse);
    }

    //====================================================================================================================
    private void HandleDeleteResponse(Dictionary<string, object> deletionResult) {
        object response;
        //Check error message in response
        if (deletionResult.TryGetValue("error", out response)) {
            // Only a plain string error is read here. Any other error value gives null and
            // continues to the empty-avatar update.
            string errorMessage = response as string;
            if (!string.IsNullOrEmpty(errorMessage)) {
                Debug.LogErrorFormat("Error while deleting avatar with error message {0}", errorMessage);
                return;
            }
        }
        //If no error message
        playFabManager.SetAvatar(string.Empty);
    }
}
