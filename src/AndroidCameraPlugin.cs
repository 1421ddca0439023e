/*
 * Starts a native camera capture for a file name and reports the outcome through two callbacks
 * supplied by the caller. TakePicture stores the callbacks and passes the native side this
 * GameObject's name and the names of the two public callback methods, which the native side calls
 * by name. On success the path is not forwarded at once. A coroutine first waits frame by frame
 * until the file exists, then calls the stored success callback. Errors go straight to the stored
 * error callback.
 */
using System.Collections;
using UnityEngine;

public class AndroidCameraPlugin : AndroidNativePluginBase
{
    private const string MethodName = "takePicture";
    private const string SuccessCallback = "TakePictureSuccessCallback";
    private const string ErrorCallback = "TakePictureErrorCallback";

    private AndroidPluginCallback successCallback;
    private AndroidPluginCallback errorCallback;

    protected override string PackageName
    {
        get { return "xyz.solmero.unity.camera"; }
    }

    protected override string ClassName
    {
        get { return ".CameraFragment"; }
    }

    /// <summary>
    /// Each call overwrites the stored callbacks, so if a second capture starts before the first
    /// reports back, both results go to the newest pair.
    /// </summary>
    public void TakePicture(string filename, AndroidPluginCallback okCallback, AndroidPluginCallback nokCallback)
    {
        this.successCallback = okCallback;
        this.errorCallback = nokCallback;
        
        pluginInstance.Call(MethodName, filename, name, SuccessCallback, ErrorCallback);
    }

    public void TakePictureSuccessCallback(string path)
    {
        Debug.LogFormat("TakePictureSuccessCallback={0}", path);
        StartCoroutine(LoadPictureFileCoroutine(path));
    }

    public void TakePictureErrorCallback(string resultCode)
    {
        Debug.LogErrorFormat("TakePictureErrorCallback={0}", resultCode);
        
        if (this.errorCallback != null)
        {
            this.errorCallback(resultCode);
        }
    }

    private IEnumerator LoadPictureFileCoroutine(string path)
    {
        var time = 0.0f;
        var frames = 0;
        
        // The check runs once per frame, and the loop ends only when the file is found on disk.
        while (!System.IO.File.Exists(path))
        {
            time += Time.deltaTime;
            frames++;
            
            yield return null;
        }
        
        Debug.LogFormat("Picture loaded after {0}ms {1}frames", time, frames);

        if (this.successCallback != null)
        {
            this.successCallback(path);
        }
    }
}
