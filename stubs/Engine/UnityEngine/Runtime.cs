// Stand-in for Unity's runtime services: Application, Debug, PlayerPrefs, Input, Screen, SystemInfo, scenes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum KeyCode { None = 0, Escape = 27, Alpha1 = 49 }

    public static class Application
    {
        public static string dataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static string persistentDataPath { get; set; }
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever machine runs it; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Fixed to the local network in this stub; Unity reports the device's current
        /// reachability.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Only sets a flag for the engine loop here; Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
        /// <summary>
        /// Only logs the URL here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public interface ILogger { bool logEnabled { get; set; } }

    public static class Debug
    {
        class Logger : ILogger { public bool logEnabled { get; set; } }
        static readonly Logger log = new Logger { logEnabled = true };
        public static ILogger logger { get { return log; } }
        /// <summary>Where the log goes (the host may point it elsewhere).</summary>
        public static TextWriter Output = Console.Out;
        /// <summary>Exceptions caught in scripts, as Unity logs them; the host and tests read the count.</summary>
        public static int ExceptionCount { get; private set; }

        static void Write(string kind, object message)
        {
            if (log.logEnabled) Output.WriteLine("[" + kind + "] " + message);
        }
        public static void Log(object message) { Write("log", message); }
        public static void Log(object message, Object context) { Write("log", message); }
        public static void LogWarning(object message) { Write("warning", message); }
        public static void LogError(object message) { Write("error", message); }
        public static void LogException(Exception e)
        {
            ExceptionCount++;
            Write("exception", e);
        }
    }

    /// <summary>Kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                    }
                return values;
            }
        }
        static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var kv in Values) lines.Add(kv.Key + "\t" + kv.Value.Replace("\n", "\\n"));
            File.WriteAllLines(FilePath, lines);
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int i;
            return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
        /// <summary>
        /// Each Set and DeleteKey here rewrites the file at once; Unity keeps changes in memory
        /// until PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
    }

    /// <summary>Keys and the mouse, set by the host for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouse, mouseDown, mouseUp;
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// A held mouse counts as one touch here; Unity's touchCount does not count the mouse.
        /// </summary>
        public static int touchCount { get { return mouse ? 1 : 0; } }

        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        /// <summary>The host presses (true) or releases (false) the mouse at a screen point.</summary>
        public static void SetMouse(bool pressed, Vector3 position)
        {
            mousePosition = position;
            if (pressed && !mouse) mouseDown = true;
            if (!pressed && mouse) mouseUp = true;
            mouse = pressed;
        }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is ever true here; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        internal static void EndFrame() { keysDown.Clear(); mouseDown = mouseUp = false; }
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless"; } }
        public static string deviceUniqueIdentifier { get; set; }
    }

    /// <summary>
    /// Deletes nothing and always returns true here, unlike Unity, which clears the asset bundle
    /// cache.
    /// </summary>
    public static class Caching { public static bool CleanCache() { return true; } }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Scenes are not files here: loading one destroys the scene's objects and runs the builder the host registered.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;
        static AsyncOperation pendingOp;

        public static void RegisterBuilder(string sceneName, Action build) { builders[sceneName] = build; }
        public static string ActiveSceneName { get; private set; }

        public static void LoadScene(string sceneName) { pending = sceneName; pendingOp = null; }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pending = sceneName;
            pendingOp = new AsyncOperation();
            return pendingOp;
        }

        internal static void ProcessPending()
        {
            if (pending == null) return;
            if (pendingOp != null)
            {
                pendingOp.progress = Mathf.Min(0.9f, pendingOp.progress + 0.3f);
                if (pendingOp.progress < 0.9f || !pendingOp.allowSceneActivation) return;
            }
            string name = pending;
            AsyncOperation op = pendingOp;
            pending = null;
            pendingOp = null;
            Action build;
            if (!builders.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            EngineLoop.ClearScene();
            ActiveSceneName = name;
            build();
            if (op != null) { op.progress = 1f; op.isDone = true; }
        }
    }
}
