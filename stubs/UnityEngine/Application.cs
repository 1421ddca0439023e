// Stand-in for the Unity engine (UnityEngine): Application (platform and paths from StandInSettings and the build
// output, Quit as a flag the host reads, a blank screenshot), SystemInfo's device id, PlayerPrefs in a
// JSON file of the data folder, Debug to standard error, and JsonUtility handing on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Set by Quit(); the host ends its loop when it sees it.</summary>
        public static bool QuitRequested;

        /// <summary>
        /// Only stores the value here. In Unity it decides whether the player keeps updating while
        /// the app is not in focus.
        /// </summary>
        public static bool runInBackground { get; set; }

        /// <summary>StandInSettings.Platform: Android unless a test says otherwise.</summary>
        public static RuntimePlatform platform
        {
            get { return StandInSettings.Platform; }
        }

        /// <summary>The device's storage: StandInSettings.DataPath (created on first use).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(StandInSettings.DataPath);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>A StreamingAssets folder beside the program if there is one, else the Resources folder.</summary>
        public static string streamingAssetsPath
        {
            get
            {
                string streaming = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                return Directory.Exists(streaming) ? streaming : Resources.Folder;
            }
        }

        public static void Quit()
        {
            QuitRequested = true;
        }

        /// <summary>Writes a blank PNG of the screen's proportions under persistentDataPath (relative names).</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            // Each side is an eighth of Screen.width or Screen.height, at least 1, and every byte
            // is 255, so the image is opaque white. For an 800x600 screen it is 100x75. Unity
            // writes the rendered frame at screen resolution.
            int width = Math.Max(1, Screen.width / 8);
            int height = Math.Max(1, Screen.height / 8);
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 255;
            }
            using (FileStream stream = File.Create(path))
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
            }
        }
    }

    /// <summary>The platforms that the game and its tests name, with Unity's values.</summary>
    public enum RuntimePlatform
    {
        Android = 11,
        LinuxEditor = 16
    }

    public static class SystemInfo
    {
        /// <summary>The device's id: made once and kept in the data folder, so each data folder is one device.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
        }
    }

    /// <summary>Kept in PlayerPrefs.json under StandInSettings.DataPath; each change is written at once.</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store store;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    string path = FilePath;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null;
                    store = store ?? new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteFromAll(key);
            Data.ints[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            DeleteFromAll(key);
            Data.strings[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            DeleteFromAll(key);
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        private static void DeleteFromAll(string key)
        {
            Data.ints.Remove(key);
            Data.strings.Remove(key);
        }

        /// <summary>Forgets the cache, so the next access reads the file of the current data folder.</summary>
        internal static void ResetCache()
        {
            store = null;
        }
    }

    public static class Debug
    {
        private static void Write(string level, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            if (!Object.IsDead(context))
            {
                // The context's name is added to the logged text in brackets here. Unity keeps it
                // out of the message and uses the context only to select the object in the editor.
                text += " [" + context.name + "]";
            }
            Console.Error.WriteLine("[" + level + "] " + text);
        }

        private static string Format(string format, object[] args)
        {
            try
            {
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (FormatException)
            {
                // A malformed format string is logged as its raw text here, while Unity's
                // LogFormat throws the FormatException.
                return format;
            }
        }

        public static void Log(object message) { Write("Log", message, null); }
        public static void LogWarning(object message) { Write("Warning", message, null); }
        public static void LogError(object message) { Write("Error", message, null); }
        public static void LogFormat(string format, params object[] args) { Write("Log", Format(format, args), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", Format(format, args), null); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write("Warning", Format(format, args), context); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", Format(format, args), null); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write("Error", Format(format, args), context); }
        public static void LogException(Exception exception) { Write("Exception", exception, null); }
        public static void LogException(Exception exception, Object context) { Write("Exception", exception, context); }
    }

    /// <summary>Unity's JSON of fields: public fields and [SerializeField] private ones, no properties.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            object target = Object.CreateInstanceOf(type);
            JsonConvert.PopulateObject(json, target, settings);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }

    internal sealed class UnityFieldsResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    // Fields of any type are taken here. Unity's serializer also skips fields
                    // whose custom class lacks [Serializable], and types it cannot serialize, such
                    // as dictionaries.
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    {
                        members.Add(field);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }
}
