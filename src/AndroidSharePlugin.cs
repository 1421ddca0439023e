/*
 * Opens native share dialogs for text alone or for an image with text. AwakeSingleton creates the
 * Java class, starts it with this GameObject's name and keeps its static instance. The two public
 * methods forward their arguments to that instance in the order given.
 */
using UnityEngine;

public class AndroidSharePlugin : Singleton<AndroidSharePlugin>
{
    private AndroidJavaClass androidSharePluginClass;
    private AndroidJavaObject sharePluginInstance;

    protected override void AwakeSingleton()
    {
        this.androidSharePluginClass = new AndroidJavaClass("com.soldaro.androidshareplugin.AndroidShare");
        this.androidSharePluginClass.CallStatic("start", name);
        this.sharePluginInstance = this.androidSharePluginClass.GetStatic<AndroidJavaObject>("instance");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.androidSharePluginClass != null)
        {
            this.androidSharePluginClass.Dispose();
        }
    }

    public void ShareImageAndText(string filePath, string resultMessage)
    {
        sharePluginInstance.Call("shareGameResultAndScreenshot", filePath, resultMessage);
    }
    
    public void ShareText(string subject, string message)
    {
        sharePluginInstance.Call("shareMessage", subject, message);
    }
}
