// Stand-in for Unity's asset bundles and WWW: a bundle is a folder under StreamingAssets/<platform>/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>An asset read from a text file of its bundle (placeholder data such as Spine skeletons).</summary>
    internal interface ITextLoadedAsset { void LoadText(string text); }

    public class AssetBundle : Object
    {
        string folder;
        string manifestText;

        /// <summary>The Android player's "&lt;dataPath&gt;!assets/&lt;path&gt;" form points into StreamingAssets.</summary>
        static string Resolve(string path)
        {
            int cut = path.IndexOf("!assets/", StringComparison.Ordinal);
            return cut < 0 ? path : Path.Combine(Application.streamingAssetsPath, path.Substring(cut + "!assets/".Length));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            string folder = Resolve(path);
            return Directory.Exists(folder) ? new AssetBundle { folder = folder, name = Path.GetFileName(folder) } : null;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Finishes at once, with isDone true and progress 1, while Unity loads the bundle over
            // later frames.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true, progress = 1 };
        }
        /// <summary>Only the manifest bundle is loaded from memory here: a text file, "bundle: dep dep" a line.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return new AssetBundle { manifestText = Encoding.UTF8.GetString(binary), name = "manifest" };
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (type == typeof(AssetBundleManifest)) return AssetBundleManifest.Parse(manifestText);
            if (folder == null) return null;
            string file = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                && AssetFiles.Fits(Path.GetExtension(f), type));
            return file == null ? null : AssetFiles.Load(file, type);
        }
        /// <summary>
        /// Empty body in this stub: nothing is released, unlike Unity, which unloads the bundle
        /// and, when the argument is true, the assets loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();

        internal static AssetBundleManifest Parse(string text)
        {
            var m = new AssetBundleManifest { name = "AssetBundleManifest" };
            foreach (string line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                m.deps[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return m;
        }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Stack<string>(new[] { assetBundleName });
            while (todo.Count > 0)
            {
                string[] d;
                if (!deps.TryGetValue(todo.Pop(), out d)) continue;
                foreach (string s in d) if (!all.Contains(s)) { all.Add(s); todo.Push(s); }
            }
            return all.ToArray();
        }
    }

    /// <summary>Turns a file of a bundle folder into the asset the code asks for.</summary>
    internal static class AssetFiles
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly string[] art = { ".png", ".jpg", ".psd", ".tga" };

        internal static bool Fits(string ext, Type type)
        {
            ext = ext.ToLowerInvariant();
            if (type == typeof(GameObject)) return ext == ".prefab";
            if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type)) return art.Contains(ext);
            if (type == typeof(Material)) return ext == ".mat";
            if (type == typeof(TextAsset)) return ext == ".txt" || ext == ".json" || ext == ".xml" || ext == ".bytes";
            return ext == ".asset";
        }

        internal static Object Load(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(GameObject))
            {
                GameObject go;
                if (!prefabs.TryGetValue(file, out go) || !go) prefabs[file] = go = PrefabLoader.Load(file);
                return go;
            }
            if (type == typeof(TextAsset)) return new TextAsset { name = name, text = File.ReadAllText(file) };
            if (type == typeof(Sprite) || type == typeof(Texture2D))
            {
                // Blank art: an empty file is 64x64 pixels; a file may give "width height".
                string[] size = File.ReadAllText(file).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                Sprite s = Sprite.Blank(name, size.Length == 2 ? int.Parse(size[0]) : 64, size.Length == 2 ? int.Parse(size[1]) : 64);
                return type == typeof(Sprite) ? (Object)s : s.texture;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            var textLoaded = asset as ITextLoadedAsset;
            if (textLoaded != null) textLoaded.LoadText(File.ReadAllText(file));
            return asset;
        }

        /// <summary>An asset named by its path in the bundles, e.g. "Prefabs/UI/Main/RoomInfoPanel.prefab".</summary>
        internal static Object LoadByPath(string assetPath, Type type)
        {
            foreach (string platform in Directory.GetDirectories(Application.streamingAssetsPath))
                foreach (string bundle in Directory.GetDirectories(platform))
                {
                    string file = Path.Combine(bundle, assetPath);
                    if (File.Exists(file)) return Load(file, type);
                }
            Debug.LogError("Placeholder asset not found: " + assetPath);
            return null;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Only local files are read in this stub; any other URL, such as http, is treated as a
        /// path and ends in the error below, whereas Unity's WWW downloads it.
        /// </summary>
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
        }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public string error { get; private set; }
        /// <summary>
        /// Done at creation in this stub, unlike Unity's WWW, which completes later and keeps a
        /// yield waiting until then.
        /// </summary>
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Unity's networking is not stood in for; the namespace is imported by AssetBundleInfo.</summary>
    internal static class NoNetworking { }
}
