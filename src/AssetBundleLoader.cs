/*
 * Coroutine helpers for asset bundles under StreamingAssets. Initialize must finish first. It
 * keeps the loader alive across scene loads, points AssetBundleManager at the streaming assets
 * folder and waits for its initialize request. LoadAssetBundle then loads one typed asset, passes
 * it to the success callback and unloads the bundle.
 */
using System;
using System.Collections;
using AssetBundles;
using UnityEngine;

public class AssetBundleLoader : MonoBehaviour
{
    public IEnumerator Initialize()
    {
        DontDestroyOnLoad(gameObject);
        
        AssetBundleManager.SetSourceAssetBundleURL(Application.streamingAssetsPath + "/");
        var request = AssetBundleManager.Initialize();
        if (request != null)
        {
            yield return StartCoroutine(request);
        }
    }

    public IEnumerator LoadAssetBundle<T>(string assetBundleName, string assetName, Action<T> successCallback, Action<string> errorCallback = null) where T : UnityEngine.Object
    {
        var request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(T));
        if (request == null)
        {
            // When there is no request, neither callback runs, so the caller gets no result at
            // all.
            yield break;
        }
            
        yield return StartCoroutine(request);
               
        if (request.IsDone())
        {
            var asset = request.GetAsset<T>();
            
            if (successCallback != null)
            {
                successCallback(asset);
            }

            // Unloading happens only after the callback has received the asset.
            AssetBundleManager.UnloadAssetBundle(assetBundleName);
        }
        else if (errorCallback != null)
        {
            // A request whose coroutine ended without IsDone is reported as a timeout.
            errorCallback(string.Format("Timeout loading {0}", assetName));
        }
    }
}
