/*
 * Fetches textures over HTTP and text assets from an asset bundle, passing results or error text
 * to caller callbacks. Start waits for the bundle loader to initialize, then requests language
 * info for two languages. Work runs as coroutines on this component, so it stops if the component
 * is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadManager : Singleton<DownloadManager>
{
    [SerializeField]
    AssetBundleLoader assetbundleLoader;

    const float timeout = 5f;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the language lookups begin only after
    /// initialization finishes.
    /// </summary>
    IEnumerator Start()
    {
        yield return assetbundleLoader.Initialize();
		LanguageInfo.GetLanguageInfo(Languages.En);
		// Waits one frame between the two lookups.
		yield return null;
		LanguageInfo.GetLanguageInfo(Languages.Fr);
	}

    public void DownloadTexture2DAsync(string url, Action<Texture2D> callback, Action<string> errorCallback = null)
    {
        // An invalid url is only logged, and neither callback runs.
        if (url.IsUrl())
        {
            StartCoroutine( DownloadTexture2DCoroutine(url, callback, errorCallback));
        }
        else
        {
            Debug.LogErrorFormat("invalid url {0}", url);
        }
    }

	public void LoadTextAssetAsync(string assetname, Action<TextAsset> successCallback, Action<string> errorCallback = null)
	{
		StartCoroutine(assetbundleLoader.LoadAssetBundle("dictionary-bundle", assetname, successCallback, errorCallback));
	}

    IEnumerator DownloadTexture2DCoroutine(string url, Action<Texture2D> successCallback, Action<string> errorCallback = null)
    {
        // The using block disposes the request after the callbacks run, on both the success and
        // the error path.
        using (var www = UnityWebRequest.GetTexture(url, true))
        {
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogErrorFormat("error : {0} retrieving URL = {1}", www.error, url);
                if (!errorCallback.IsNull())
                {
                    errorCallback(www.error);
                }
            }
            else
            {
                var myTexture = DownloadHandlerTexture.GetContent(www);
                if (!successCallback.IsNull())
                {
                    successCallback.Invoke(myTexture);
                }
            }
        }
    }

    IEnumerator LoadTextAssetAsyncCoroutine(string path, Action<string> successCallback, Action<string> errorCallback = null)
    {
        var request = Resources.LoadAsync<TextAsset>(path);
        var timer = 0f;
        // Frame deltas add up until the asset loads or 5 seconds pass, about 300 frames at 60 fps.
        while (!request.isDone && timer < timeout)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        // This tests isDone, not the timer, so a load that finishes on the last frame still
        // succeeds.
        if (request.isDone)
        {
            if (successCallback != null)
            {
                successCallback(( request.asset  as TextAsset).text);
            }
        }
        else if (errorCallback != null)
        {
            errorCallback( $"Timeout loading {path}" );
        }
    }
}
