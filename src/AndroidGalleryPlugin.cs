/*
 * Bridges to a native image picker and broadcasts the chosen image through the static ImageReady
 * event. AwakeSingleton creates the Java class, starts it with this GameObject's name and keeps
 * its static instance, which the two public capture methods call. The result comes back as one
 * string, which IntentFinishedWithResult splits before raising the event.
 */
using UnityEngine;

public class AndroidGalleryPlugin : Singleton<AndroidGalleryPlugin>
{
    private AndroidJavaClass pluginClass;
    private AndroidJavaObject pluginInstance;

    public delegate void OnImageReady(string path, bool deleteAfterUpload);

    public static event OnImageReady ImageReady;

    protected override void AwakeSingleton()
    {
        this.pluginClass = new AndroidJavaClass("com.soldaro.androidgalleryplugin.AndroidGallery");
        this.pluginClass.CallStatic("start", name, 512);
        this.pluginInstance = this.pluginClass.GetStatic<AndroidJavaObject>("instance");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.pluginInstance != null)
        {
            this.pluginInstance.Dispose();
        }
        if (this.pluginClass != null)
        {
            this.pluginClass.Dispose();
        }
    }

    private void IntentFinishedWithResult(string parameters)
    {
        // The input is expected as "path|flag". For example, "img.jpg|true" gives path "img.jpg"
        // and deleteAfterUpload true. A string without '|' throws on p[1], and a flag other than
        // true or false (in any case) makes Convert.ToBoolean throw.
        var p = parameters.Split('|');
        var path = p[0];
        var deleteAfterUpload = System.Convert.ToBoolean(p[1]);

        if (ImageReady != null)
        {
            ImageReady(path, deleteAfterUpload);
        }
    }

    public void CaptureImageWithCamera(string userId)
    {
        pluginInstance.Call("captureImageWithCamera", userId);
    }

    public void PickImageFromGallery(string userId)
    {
        pluginInstance.Call("pickImageFromGallery", userId);
    }
}
