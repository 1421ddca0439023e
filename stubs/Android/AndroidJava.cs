// Stand-in for the Unity engine's Android bridge (AndroidJavaObject/AndroidJavaClass): the Android device.
// One dispatcher answers each call the game makes, in the plainest way: display metrics from
// StandInSettings, the window (bar flags) accepting anything, permissions granted, camera and gallery
// answering with StandInSettings.PicturePath, share printing to standard output. Answers to a named
// object go by SendMessage in a later frame. Calls it does not know return default values. Off Android
// (StandInSettings.Platform) its objects cannot be made, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, object>> StaticFields = new Dictionary<string, Dictionary<string, object>>();

        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        private readonly string className;

        /// <summary>Off Android there is no Java VM: as in Unity, the bridge throws.</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                throw new Exception("JNI: no Java VM on " + Application.platform);
            }
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Answer(this, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Cast<T>(Answer(this, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer(this, methodName, args);
        }

        public T Get<T>(string fieldName)
        {
            object value;
            return Cast<T>(this.fields.TryGetValue(fieldName, out value) ? value : null);
        }

        /// <summary>A plugin's "instance" is its class's one object; the player's "currentActivity" is the activity.</summary>
        public T GetStatic<T>(string fieldName)
        {
            Dictionary<string, object> statics = StaticsOf(this.className);
            object value;
            if (!statics.TryGetValue(fieldName, out value))
            {
                if (fieldName == "instance")
                {
                    value = new AndroidJavaObject(this.className);
                }
                else if (fieldName == "currentActivity")
                {
                    value = new AndroidJavaObject("android.app.Activity");
                }
                statics[fieldName] = value;
            }
            return Cast<T>(value);
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }

        private static object Answer(AndroidJavaObject target, string methodName, object[] args)
        {
            switch (methodName)
            {
                case "start":
                    // The gallery and share plugins name the object that their answers go to.
                    if (args.Length > 0)
                    {
                        StaticsOf(target.className)["receiver"] = args[0];
                    }
                    return null;
                case "getWindowManager":
                    return new AndroidJavaObject("android.view.WindowManager");
                case "getDefaultDisplay":
                    return new AndroidJavaObject("android.view.Display");
                case "getWindow":
                    return new AndroidJavaObject("android.view.Window");
                case "getDecorView":
                    return new AndroidJavaObject("android.view.View");
                case "getMetrics":
                    AndroidJavaObject metrics = (AndroidJavaObject)args[0];
                    metrics.fields["widthPixels"] = StandInSettings.ScreenWidth;
                    metrics.fields["heightPixels"] = StandInSettings.ScreenHeight;
                    metrics.fields["densityDpi"] = StandInSettings.DensityDpi;
                    return null;
                case "requestPermission":
                    // (permission, object, success method, error method): granted.
                    SendLater((string)args[1], (string)args[2], (string)args[0]);
                    return null;
                case "takePicture":
                    // (file name, object, success method, error method): the picture, or cancelled ("0").
                    string taken = CopyPicture((string)args[0]);
                    SendLater((string)args[1], taken != null ? (string)args[2] : (string)args[3], taken ?? "0");
                    return null;
                case "captureImageWithCamera":
                case "pickImageFromGallery":
                    // (user id): "path|deleteAfterUpload" to the object named at start; nothing if cancelled.
                    string picked = CopyPicture((string)args[0]);
                    object receiver;
                    if (picked != null && StaticsOf(target.className).TryGetValue("receiver", out receiver))
                    {
                        SendLater((string)receiver, "IntentFinishedWithResult", picked + "|true");
                    }
                    return null;
                case "shareGameResultAndScreenshot":
                    Console.WriteLine("[share] text: {0}", args[1]);
                    Console.WriteLine("[share] file: {0}", args[0]);
                    return null;
                case "shareMessage":
                    Console.WriteLine("[share] subject: {0}", args[0]);
                    Console.WriteLine("[share] text: {0}", args[1]);
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A copy of the picture file under the device's storage, as a camera or picker makes one
        /// (the game deletes it after the upload); null when there is no picture.
        /// </summary>
        private static string CopyPicture(string fileName)
        {
            string picture = StandInSettings.PicturePath;
            if (string.IsNullOrEmpty(picture) || !File.Exists(picture))
            {
                return null;
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            string copy = Path.Combine(Application.persistentDataPath, fileName + Path.GetExtension(picture));
            File.Copy(picture, copy, true);
            return copy;
        }

        private static void SendLater(string objectName, string methodName, string argument)
        {
            EngineLoop.Post(() =>
            {
                GameObject receiver = GameObject.Find(objectName);
                if (receiver == null)
                {
                    Debug.LogErrorFormat("Android stand-in: no object {0} for {1}", objectName, methodName);
                    return;
                }
                receiver.SendMessage(methodName, argument);
            });
        }

        private static Dictionary<string, object> StaticsOf(string className)
        {
            Dictionary<string, object> statics;
            if (!StaticFields.TryGetValue(className, out statics))
            {
                statics = new Dictionary<string, object>();
                StaticFields[className] = statics;
            }
            return statics;
        }

        private static T Cast<T>(object value)
        {
            return value is T ? (T)value : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
