// Stand-in for the AssetBundle manager (AssetBundles): bundles are the folders that the game ships.
// A bundle name such as "dictionary-bundle" is the folder <bundle-name>/ under the source URL set by
// SetSourceAssetBundleURL, or else under Resources/ beside the running program; its assets are the
// files in it, named with or without their extension, and load as TextAsset.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>An operation that a coroutine yields on until it is done.</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    /// <summary>An operation that finished when it was made (the folders are on this device).</summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        private readonly UnityEngine.Object asset;

        public AssetBundleLoadAssetOperationFull(UnityEngine.Object asset, string error)
        {
            this.asset = asset;
            Error = error;
        }

        public string Error { get; private set; }

        public override bool IsDone()
        {
            return true;
        }

        public override T GetAsset<T>()
        {
            return asset as T;
        }
    }

    public static class AssetBundleManager
    {
        public static string BaseDownloadingURL { get; set; }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            BaseDownloadingURL = absolutePath;
        }

        /// <summary>Checks that the bundles' folder is there; the operation is done at once.</summary>
        public static AssetBundleLoadOperation Initialize()
        {
            string source = LocalPath(BaseDownloadingURL);
            if (Directory.Exists(DefaultRoot) || (source != null && Directory.Exists(source)))
            {
                return new AssetBundleLoadAssetOperationFull(null, null);
            }
            return Failed("No asset bundle folder at " + DefaultRoot);
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            string folder = BundleFolder(assetBundleName);
            if (folder == null)
            {
                return Failed(string.Format("No asset bundle {0}", assetBundleName));
            }
            string file = FindAsset(folder, assetName);
            if (file == null)
            {
                return Failed(string.Format("No asset {0} in asset bundle {1}", assetName, assetBundleName));
            }
            if (!type.IsAssignableFrom(typeof(TextAsset)))
            {
                return Failed(string.Format("Asset {0} of bundle {1} is a TextAsset, not a {2}", assetName, assetBundleName, type.Name));
            }
            var textAsset = new TextAsset(File.ReadAllText(file));
            textAsset.name = Path.GetFileNameWithoutExtension(file);
            return new AssetBundleLoadAssetOperationFull(textAsset, null);
        }

        /// <summary>Nothing is held between loads (each load reads its file), so there is nothing to free.</summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
        }

        private static string DefaultRoot
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        private static string BundleFolder(string assetBundleName)
        {
            string source = LocalPath(BaseDownloadingURL);
            if (source != null && Directory.Exists(Path.Combine(source, assetBundleName)))
            {
                return Path.Combine(source, assetBundleName);
            }
            string folder = Path.Combine(DefaultRoot, assetBundleName);
            return Directory.Exists(folder) ? folder : null;
        }

        private static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return uri.IsFile ? uri.LocalPath : null;
            }
            return url;
        }

        private static string FindAsset(string folder, string assetName)
        {
            string exact = Path.Combine(folder, assetName);
            if (File.Exists(exact))
            {
                return exact;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(file), assetName, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return null;
        }

        private static AssetBundleLoadAssetOperation Failed(string error)
        {
            Debug.LogError("AssetBundleManager: " + error);
            return new AssetBundleLoadAssetOperationFull(null, error);
        }
    }
}
