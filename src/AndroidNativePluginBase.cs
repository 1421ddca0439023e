/*
 * Shared base for the native plugin components. Subclasses supply a package name and a class name.
 * Start builds the Java class from them and fetches its static instance, and OnDestroy releases
 * both Java references.
 */
using UnityEngine;

[DisallowMultipleComponent]
public abstract class AndroidNativePluginBase : MonoBehaviour
{
    public delegate void AndroidPluginCallback(string result);

    protected AndroidJavaClass pluginClass;
    protected AndroidJavaObject pluginInstance;

    protected abstract string PackageName { get; }

    protected abstract string ClassName { get; }

    protected void Start()
    {
        // ClassName begins with a dot, so PackageName "a.b" and ClassName ".C" give the full name
        // "a.b.C".
        var className = $"{PackageName}{ClassName}";
        pluginClass = new AndroidJavaClass(className);
        pluginClass.CallStatic("start");
        // pluginInstance stays null until Start has run, so any subclass call made earlier throws.
        pluginInstance = pluginClass.GetStatic<AndroidJavaObject>("instance");
    }

    protected void OnDestroy()
    {
        if (pluginInstance != null)
        {
            pluginInstance.Dispose();
        }
        if (pluginClass != null)
        {
            pluginClass.Dispose();
        }
    }
}
