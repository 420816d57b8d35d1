// The host's part of the Unity scenes: the objects each scene holds when the game loads it.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Scenes
{
    /// <summary>The first scene: camera and the Global object with its GlobalConfig. Global keeps every
    /// root object of this scene for good, so the UI roots belong to each later scene instead, and its
    /// camera (kept for the device's SDK) is no MainCamera: Camera.main is the camera of the scene.</summary>
    public static void BuildBoot(string serverIP, int serverPort, LanguageType language, bool published)
    {
        Camera().tag = "Untagged";
        var global = new GameObject("Global");
        global.SetActive(false);
        GlobalConfig config = global.AddComponent<GlobalConfig>();
        config.servers[config.debugServer].IP = serverIP;
        config.servers[config.debugServer].port = serverPort;
        config.Language = language;
        config.published = published;
        global.AddComponent<Global>();
        global.SetActive(true);
    }

    public static void Register()
    {
        SceneManager.RegisterBuilder("login", () => { Camera(); Gui(); new GameObject("LoginInit").AddComponent<LoginInit>(); });
        SceneManager.RegisterBuilder("start", () => { Camera(); Gui(); new GameObject("StartInit").AddComponent<StartInit>(); });
        SceneManager.RegisterBuilder("fail", () => { Camera(); Gui(); });
        // The battle camera (CameraController) comes with the map prefab, which holds the SceneInfo it reads.
        SceneManager.RegisterBuilder("game", () =>
        {
            Gui();
            var map = new GameObject("SmallMapCamera");
            map.AddComponent<Camera>();
            map.AddComponent<SmallMapCamera>();
            var managers = new GameObject("GameManager");
            managers.AddComponent<SkillCache>();
            managers.AddComponent<PillarGenerator>();
            Stretch(Ui("guide_Dialogue", null)).gameObject.AddComponent<Canvas>();
            new GameObject("GameInit").AddComponent<GameInit>();
        });
    }

    /// <summary>The scene's UI roots: gui_root with its layers.</summary>
    static void Gui()
    {
        var gui = Ui("gui_root", null);
        gui.gameObject.AddComponent<Canvas>();
        gui.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280, 720);
        gui.gameObject.AddComponent<GraphicRaycaster>();
        gui.sizeDelta = new Vector2(1280, 720);
        foreach (string layer in new[] { "base", "main", "tip", "cover" }) Stretch(Ui(layer, gui));
        Stretch(Ui("guide_dialog", Stretch(Ui("guide_panel", gui))));
    }

    static Camera Camera()
    {
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }

    static RectTransform Ui(string name, Transform parent)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        if (parent != null) rt.SetParent(parent, false);
        return rt;
    }

    static RectTransform Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }
}
