// Stand-in for the Unity engine (UnityEngine): Resources loading from the folder "Resources" beside the
// program (text files as TextAsset, .png/.jpg as Texture2D or Sprite, a ScriptableObject from the JSON
// file of its fields), TextAsset, ScriptableObject and ResourceRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text)
        {
            this.data = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            this.data = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(this.data); }
        }

        public byte[] bytes
        {
            get { return this.data; }
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)CreateInstanceOf(type);
            instance.name = string.Empty;
            Messages.CallLifecycle(instance, "Awake");
            Messages.CallLifecycle(instance, "OnEnable");
            return instance;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        private readonly Object loaded;

        internal ResourceRequest(Object loaded)
        {
            this.loaded = loaded;
            // The request is already done when it is made, because the asset is loaded
            // synchronously in LoadAsync. Unity's ResourceRequest instead loads in the background
            // and reports done on a later frame.
            this.done = true;
        }

        public Object asset
        {
            get { return this.loaded; }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static string folder;

        /// <summary>The folder of the game's resources: "Resources" beside the program unless set.</summary>
        public static string Folder
        {
            get { return folder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set { folder = value; }
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>The asset at the path (without extension), of the type; null when there is none.</summary>
        private static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(directory))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                {
                    Object asset = LoadFile(file, systemTypeInstance);
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object asset in LoadAll(path, typeof(T)))
            {
                result.Add((T)asset);
            }
            return result.ToArray();
        }

        /// <summary>Every asset of the type in the folder at the path and its subfolders.</summary>
        private static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string directory = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            if (Directory.Exists(directory))
            {
                string[] files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Object asset = LoadFile(file, systemTypeInstance);
                    if (asset != null)
                    {
                        result.Add(asset);
                    }
                }
            }
            else
            {
                Object single = Load(path, systemTypeInstance);
                if (single != null)
                {
                    result.Add(single);
                }
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load(path, typeof(T)));
        }

        /// <summary>Every object of the type, also on inactive objects and on prefabs kept out of view.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] found = SceneRegistry.FindAll(typeof(T), true);
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        /// <summary>One file as an asset of the type (the same object on each load), or null.</summary>
        private static Object LoadFile(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".meta")
            {
                return null;
            }
            string key = file + "|" + type.FullName;
            Object asset;
            if (cache.TryGetValue(key, out asset))
            {
                return asset;
            }
            asset = null;
            string name = Path.GetFileNameWithoutExtension(file);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && extension == ".json")
            {
                ScriptableObject instance = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), instance);
                asset = instance;
            }
            else if (IsImage(extension) && type == typeof(Sprite))
            {
                Texture2D texture = (Texture2D)LoadFile(file, typeof(Texture2D));
                if (texture != null)
                {
                    // In this stub, any .png or .jpg loads as a Sprite that covers the whole
                    // texture with a centred pivot. Unity gives a Sprite from Resources only for
                    // textures imported as sprites.
                    asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            else if (IsImage(extension) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D texture = new Texture2D(2, 2);
                if (texture.LoadImage(File.ReadAllBytes(file)))
                {
                    asset = texture;
                }
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)) && !IsImage(extension))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            if (asset != null)
            {
                asset.name = name;
                cache[key] = asset;
            }
            return asset;
        }

        private static bool IsImage(string extension)
        {
            return extension == ".png" || extension == ".jpg" || extension == ".jpeg";
        }
    }
}
