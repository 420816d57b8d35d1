// The start: does the host's part for the game's scripts (what the Unity player and its scenes do),
// steps the frame loop and reads typed commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Printed on a bad argument and after an unknown command, so it doubles as the only help text.
    /// </summary>
    const string Usage = @"Host [--server host:port] [--lang en_US|zh_CN] [--device id] [--data dir] [--assets dir] [--log] [--published]
Commands: click|press|release <path>, type <path> <text>, swipe <dx> [dy], key <Escape|Alpha1>,
          wait <seconds>, screen, quit.  A path is an object's name or the end of its path (a/b/c).";

    /// <summary>
    /// Actions queued here run only inside a frame step, when BeforeUpdate drains the queue, never
    /// straight from the command reader.
    /// </summary>
    static readonly Queue<Action> input = new Queue<Action>();

    static int Main(string[] args)
    {
        var opt = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            // Every argument must be an option; a bare word ends the program with exit code 2.
            if (!args[i].StartsWith("--")) { Console.Error.WriteLine(Usage); return 2; }
            // An option takes the next word as its value unless that word is another option or
            // there is none, in which case it is "true". So "--log --data x" gives log=true and
            // data=x, and a repeated option keeps its last value.
            opt[args[i].Substring(2)] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
        }
        string server = Get(opt, "server", "127.0.0.1:20022");
        string device = Get(opt, "device", Environment.MachineName);
        // Resolved first because dataPath is taken as the parent directory of the assets path.
        string assets = Path.GetFullPath(Get(opt, "assets", FindAssets()));
        Application.dataPath = Path.GetDirectoryName(assets);
        Application.streamingAssetsPath = assets;
        // Defaults to hostdata/<device> under the current directory, so each device id keeps its
        // own saved data.
        Application.persistentDataPath = Path.GetFullPath(Get(opt, "data", Path.Combine("hostdata", device)));
        Directory.CreateDirectory(Application.persistentDataPath);
        SystemInfo.deviceUniqueIdentifier = device;
        // Engine logging goes to standard output only with --log; otherwise it is dropped so the
        // output holds just the command transcript.
        Debug.Output = opt.ContainsKey("log") ? Console.Out : TextWriter.Null;
        // Each step drains the whole queue before the update runs.
        EngineLoop.BeforeUpdate += () => { while (input.Count > 0) input.Dequeue()(); };

        Scenes.Register();
        // The server must be "host:port". A missing or non-numeric port throws here, outside the
        // command try block. Any --lang other than zh_CN means en_US.
        Scenes.BuildBoot(server.Split(':')[0], int.Parse(server.Split(':')[1]),
            Get(opt, "lang", "en_US") == "zh_CN" ? LanguageType.zh_CN : LanguageType.en_US, opt.ContainsKey("published"));
        // One frame runs so the boot scene exists before the first command is read.
        EngineLoop.Step();

        string line;
        // Stops on a quit request or at end of input.
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without an echo.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // A failing command prints its error and still prints "ok", so the output of every
            // command ends with "ok".
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            Console.WriteLine("ok");
        }
        Console.WriteLine(EngineLoop.QuitRequested ? "quit" : "end of input");
        return 0;
    }

    static string Get(Dictionary<string, string> opt, string key, string fallback)
    {
        string v;
        return opt.TryGetValue(key, out v) ? v : fallback;
    }

    static string FindAssets()
    {
        // Walks up from the executable's directory to the root and takes the first StreamingAssets
        // found. Otherwise it uses a relative StreamingAssets folder.
        for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            if (Directory.Exists(Path.Combine(dir, "StreamingAssets"))) return Path.Combine(dir, "StreamingAssets");
        return "StreamingAssets";
    }

    static void Run(string line)
    {
        // Splits into at most three words, so the text for "type" keeps its inner spaces. words[0]
        // always exists because the line was trimmed and is not empty.
        string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click": Touch(arg, PointerInput.Click); break;
            case "press": Touch(arg, PointerInput.Press); break;
            case "release": Touch(arg, PointerInput.Release); break;
            case "type":
                // Find throws before anything is queued, so a bad path leaves the queue untouched.
                InputField field = Find(arg).GetComponent<InputField>();
                if (field == null) throw new Exception(arg + " is not an input field");
                string text = words.Length > 2 ? words[2] : "";
                input.Enqueue(() => field.Type(text));
                EngineLoop.Step();
                break;
            case "swipe":
                // dy defaults to 0. The swipe always starts at the centre of the screen.
                var delta = new Vector2(float.Parse(arg), words.Length > 2 ? float.Parse(words[2]) : 0);
                input.Enqueue(() => EasyTouch.Swipe(new Vector2(Screen.width / 2f, Screen.height / 2f), delta));
                EngineLoop.Step();
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg);
                input.Enqueue(() => Input.PressKey(key));
                EngineLoop.Step();
                break;
            // Invariant culture, so "0.5" parses the same in every locale.
            case "wait": EngineLoop.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "screen": Console.Write(ScreenText()); break;
            // One more frame runs before Application.Quit.
            case "quit": EngineLoop.Step(); Application.Quit(); break;
            default: throw new Exception("unknown command; " + Usage);
        }
    }

    static void Touch(string path, Action<GameObject> touch)
    {
        // The object is resolved when the command is read, not when the queued action runs.
        GameObject go = Find(path);
        input.Enqueue(() => touch(go));
        EngineLoop.Step();
    }

    /// <summary>The active object whose path ends with the given names; "path#2" is the second of several, in screen order.</summary>
    static GameObject Find(string path)
    {
        // A # at index 0 is part of the name, not a suffix. "#0" counts as no index. "bt_ok#2"
        // gives path "bt_ok" and nth 2, and a non-numeric suffix throws.
        int hash = path.LastIndexOf('#'), nth = hash > 0 ? int.Parse(path.Substring(hash + 1)) : 0;
        if (hash > 0) path = path.Substring(0, hash);
        // Matching on "/" + path keeps whole names, so "ok" does not match "bt_ok".
        // FindObjectsOfType returns active objects only.
        var found = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>()
            .Where(go => PathOf(go.transform).EndsWith("/" + path) || PathOf(go.transform) == path).ToList();
        if (found.Count == 0) throw new Exception("no active object " + path);
        // nth counts from 1, in sibling order from the root.
        if (nth > 0) return found.OrderBy(go => Order(go.transform)).ElementAtOrDefault(nth - 1) ?? throw new Exception("no " + path + "#" + nth);
        // Without #n, more than one match is an error listing every full path.
        if (found.Count > 1) throw new Exception(path + " is ambiguous: " + string.Join(", ", found.Select(go => PathOf(go.transform))));
        return found[0];
    }

    /// <summary>Sibling indexes from the root, so objects sort as the screen lists them.</summary>
    static string Order(Transform t) { return (t.parent == null ? "" : Order(t.parent)) + t.GetSiblingIndex().ToString("D4"); }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>The active UI tree with its texts and states.</summary>
    static string ScreenText()
    {
        var sb = new StringBuilder();
        // Only active root objects that carry a RectTransform are printed.
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>())
            if (root.transform.parent == null && root.GetComponent<RectTransform>() != null) Print(root.transform, 0, sb);
        return sb.ToString();
    }

    static void Print(Transform t, int depth, StringBuilder sb)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        sb.Append(' ', depth * 2).Append(t.name);
        Text text = t.GetComponent<Text>();
        // Newlines are escaped so each object stays on one output line.
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        Image image = t.GetComponent<Image>();
        if (image != null && image.sprite != null) sb.Append(" <").Append(image.sprite.name).Append('>');
        InputField field = t.GetComponent<InputField>();
        if (field != null) sb.Append(" [input \"").Append(field.text).Append("\"]");
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null) sb.Append(toggle.isOn ? " [on]" : " [off]");
        Slider slider = t.GetComponent<Slider>();
        if (slider != null) sb.Append(" [").Append(slider.value.ToString("0.00")).Append(']');
        Selectable sel = t.GetComponent<Selectable>();
        // Only non-interactable selectables are marked.
        if (sel != null && !sel.interactable) sb.Append(" [disabled]");
        sb.Append('\n');
        foreach (Transform child in t) Print(child, depth + 1, sb);
    }
}
