/*
 * Runs the client's top-level state machine: Awake builds one object per GameState, changeState
 * leaves the current state and enters the next, and Update forwards each frame to the active
 * state. Server events bound at startup move the game into Gaming when a room is joined, and
 * onLoginSuccessfully starts the guide prefab load. The state objects share the manager as owner.
 * They load scenes through its coroutines and report progress to its loading panel, which is
 * created on demand and then reused.
 */
using UnityEngine;
using System.Collections;

public class GameStateManager : MonoBehaviour
{
    public static GameStateManager instance;
    private GameStateBase[] states;
    private GameStateBase currentStateBase;
    /// <summary>
    /// State that was active before the last switch; it keeps its default until the first
    /// transition out of Init.
    /// </summary>
    public GameState preState;
    [HideInInspector]
    public bool isDownLoadNewVersion;
    [HideInInspector]
    public int playerNum;
    [HideInInspector]
    public string guideSceneName;
    public LoadingPanelCtrl loadingPanel;
    [HideInInspector]
    public string statusMsg = string.Empty;
    [HideInInspector]
    public string randomSceneName = string.Empty;
    [HideInInspector]
    public bool needAutoLogin = true;

    public GameState currentState
    {
        get { return currentStateBase.state; }
    }

    void Awake()
    {
        // A second manager only logs an error and still takes over the static reference.
        if (instance != null) {
            Debug.LogError("only one instance !");
        }
        instance = this;
        initStates();
        installEvent();
    }

    void initStates()
    {
        // The array order must match the numeric values of GameState, because changeState picks
        // the entry at (int)state.
        states = new GameStateBase[] {
            new GameStateInit(this),
            new GameStateLogin(this),
            new GameStateStart(this),
            new GameStateGaming(this),
            new GameStateFail(this)
        };
        // No state is current yet, so Init is entered without any onLeave and preState is left
        // untouched.
        changeState(GameState.Init);
    }

    public void changeState(GameState state)
    {
        Debug.Log("changeState " + state);
        if (currentStateBase != null) {
            Debug.Log("currentStateBase " + currentStateBase.state);
            // Switching to the state that is already current is ignored, so onLeave and onEnter
            // never run twice in a row for the same state.
            if (currentStateBase.state == state) {
                return;
            }
            // The old state is left first, clearing tips and cached resources, before the new
            // state's onEnter starts its own loading.
            currentStateBase.onLeave();
            preState = currentStateBase.state;
        }
        GameStateBase next = states[(int)state];
        if (next != null) {
            // currentStateBase changes only after onEnter returns, so during onEnter currentState
            // still reports the state being left.
            next.onEnter();
            currentStateBase = next;
        }
    }

    void installEvent()
    {
        // Handlers are bound by method-name strings, so these strings must stay in step with the
        // method names below.
        KBEngine.Event.registerOut("onIntoRoom", this, "onIntoRoom");
        KBEngine.Event.registerOut("onOnlineInfo", this, "onOnlineInfo");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    public void onLoginSuccessfully()
    {
        Debug.Log("=====onLoginSuccessfully");
        StartCoroutine(loadGuideManagerPerfab());
    }

    public void onOnlineInfo(bool isCreateRole, ulong showID)
    {
        Debug.Log("--------onOnlineInfo  " + isCreateRole + "   ,showID: " + showID);
        QuickSDKEventHandle.instance.setQuickRole(isCreateRole);
    }

    IEnumerator loadGuideManagerPerfab()
    {
        // Only guide mode does anything here: an existing guide section manager moves on to its
        // next section; otherwise the guide prefab is loaded and kept alive across scene loads.
        if (RoomManager.instance.isGuideMode()) {
            if (GuideSectionManager.instance) {
                StartCoroutine(GuideSectionManager.instance.delayNextSection());
            } else {
                ResourceLoader res = new ResourceLoader("Prefabs/Guide/GuideSection.prefab", typeof(GameObject));
                yield return res;
                DontDestroyOnLoad(res.resource);
            }
        }
    }

    void Update()
    {
        if (currentStateBase != null) {
            currentStateBase.onUpdate();
        }
    }

    public void onIntoRoom(string sceneName, int playerNum, int turnTime)
    {
        Debug.Log("onIntoRoom sceneName:" + sceneName);
        // The name is only stored here; the Gaming state loads its own scene name.
        randomSceneName = sceneName;
        RoomManager.instance.leftPlayerNum = playerNum;
        RoomManager.instance.turnTime = turnTime;
        QuickSDKEventHandle.instance.refreshRoleInfo(false);
        // Entering Gaming starts the async load of the game scene; if Gaming is already current,
        // only the field updates above take effect.
        changeState(GameState.Gaming);
    }

    public void showLoadingPanel()
    {
        StartCoroutine(showLoadingPanelAsync());
    }

    public IEnumerator showLoadingPanelAsync()
    {
        if (loadingPanel) {
            loadingPanel.show();
            yield break;
        }
        ResourceLoader res = new ResourceLoader("Prefabs/UI/Common/LoadingPanel.prefab", typeof(GameObject));
        // A resource that is already available is used at once, without waiting.
        if (res.resource) {
            loadingPanel = (res.resource as GameObject).AddComponent<LoadingPanelCtrl>();
            yield break;
        }
        yield return res;
        // Another call may have created the panel during the wait; this copy is then destroyed, so
        // only one panel remains.
        if (loadingPanel) {
            Destroy(res.resource);
            yield break;
        }
        loadingPanel = (res.resource as GameObject).AddComponent<LoadingPanelCtrl>();
    }

    public void hideLoadingPanel()
    {
        if (loadingPanel) {
            loadingPanel.hide();
        }
    }
}

/// <summary>
/// Base class for every state: it holds the owning manager and the scene name, runs the resource
/// hooks on enter and leave, and drives an async scene load from onUpdate.
/// </summary>
class GameStateBase
{
    protected GameStateManager owner;
    protected string sceneName;
    /// <summary>
    /// Non-null only while a load started by loadAsync is running; onUpdate does nothing without
    /// it.
    /// </summary>
    private AsyncOperation asyncOperation;
    private float progress;

    public GameStateBase (GameStateManager mgr)
    {
        owner = mgr;
    }

    public GameState state { get; protected set; }

    public virtual void onEnter()
    {
        if(ResourceHelper.instance){
            ResourceHelper.instance.onSceneEnter(state);
        }
    }

    public virtual void onLeave()
    {
        if(UIManager.instance){
            UIManager.instance.clearTip();
        }

        if(ResourceManager.instance){
            ResourceManager.instance.clear ();
        }
        if(ResourceHelper.instance){
            ResourceHelper.instance.onSceneLeave(state);
        }
    }

    public virtual void onUpdate ()
    {
        if(asyncOperation == null){
            return;
        }

        //从0%加载到90%，变化的十分快，而从90%做最后的加载花的时间反而最长。 
        //所以我们将0%-90%的加载过程的处理，做一个百分比的平滑过渡，给玩家0%-50%真实的场景加载百分比，
        //但做最后的处理用了假的剩余50%，需要告知玩家游戏还在继续运行，直到整个场景加载完毕，我们再把进度条增长到实际的100%位置。
        if (progress < 0.9f) {
            // Real progress stops at 0.9 while activation is held back, so dividing by 0.9 maps it
            // onto 0 to 1, and Min keeps the displayed value from running ahead. For example, a
            // real 0.45 gives 0.5, so a displayed 0.58 drops back to 0.5 before the step below
            // adds 0.08 again.
            progress = Mathf.Min (progress, Mathf.Clamp01 (asyncOperation.progress / 0.9f));
        }else if(!asyncOperation.allowSceneActivation){
            // When the displayed value reaches 0.9, it jumps to full and activation is allowed, so
            // Unity can finish the load and report isDone.
            progress = 1.0f;
            asyncOperation.allowSceneActivation = true;
        }
        if (owner.loadingPanel) {
            owner.loadingPanel.updateProgressForLoadScene (progress);
        }
        if(asyncOperation.isDone){
            loadComplete();
        }else{
            // Grows by at most 0.08 per frame, so the bar climbs in steps even when real progress
            // jumps.
            progress += 0.08f;
        }
    }

    protected void loadSync()
    {
        if (string.IsNullOrEmpty(sceneName)) {
            return;
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene (sceneName);
    }

    protected void loadAsync()
    {
        // The owner starts the coroutine because this class is not a MonoBehaviour.
        owner.StartCoroutine (loadAsyncInternal ());
    }

    IEnumerator loadAsyncInternal()
    {
        if (string.IsNullOrEmpty (sceneName)) {
            yield break;
        }
        progress = 0f;
        // Waits until the loading panel exists, so the progress that onUpdate reports has a panel
        // to go to.
        yield return owner.StartCoroutine (owner.showLoadingPanelAsync());
        asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync (sceneName);
        // Holding activation back keeps the old scene until onUpdate allows the switch.
        asyncOperation.allowSceneActivation = false;
    }

    void loadComplete()
    {
        asyncOperation = null;
        // preState is the state left before this load, so returning from Gaming refreshes the chat
        // auto-buy setting.
        if(owner.preState == GameState.Gaming && ChatManager.instance){
            ChatManager.instance.updateAutoBuy();
        }

        progress = 0f;
    }
}

class GameStateInit : GameStateBase
{
    public GameStateInit(GameStateManager mgr) : base(mgr)
    {
        state = GameState.Init;
        sceneName = "init";
    }

    /// <summary>
    /// Init does nothing on enter, update or leave: it loads no scene, runs no resource hooks and
    /// clears nothing when left.
    /// </summary>
    public override void onEnter()
    {
    }

    public override void onUpdate()
    {
    }

    public override void onLeave()
    {
    }

}

class GameStateLogin : GameStateBase
{
    public GameStateLogin (GameStateManager mgr) : base(mgr)
    {
        state = GameState.Login;
        sceneName = "login";
    }

    /// <summary>
    /// Runs the resource hook, then points the client at the server and loads the login scene
    /// synchronously.
    /// </summary>
    public override void onEnter()
    {
        base.onEnter();
        fetchIpAndOpenLogin ();
    }

    clientapp getKBEClient()
    {
        // The client component lives on the Global object and is created once; later logins reuse
        // it with its earlier settings.
        clientapp app = Global.instance.gameObject.GetComponent<clientapp> ();
        if (app == null) {
            app = Global.instance.gameObject.AddComponent<clientapp> ();
            app.syncPlayer = true;
            app.SEND_BUFFER_MAX = 8172;
            app.RECV_BUFFER_MAX = 8172;
        }
        return app;
    }

    void fetchIpAndOpenLogin()
    {
        string ip = string.Empty;
        int port = 0;

        // The address always comes from GlobalConfig's debugServer entry.
        ip = GlobalConfig.instance.debugServerIP;
        port = GlobalConfig.instance.debugServerPort;

        clientapp app = getKBEClient ();
        app.ip = ip;
        app.port = port;
        loadSync ();
    }
}

class GameStateStart : GameStateBase
{
    public GameStateStart (GameStateManager mgr) : base(mgr)
    {
        state = GameState.Start;
        sceneName = "start";
    }

    public override void onEnter()
    {
        // Unlike the other states, Start begins its async load before the base hook runs.
        loadAsync ();
        setPlayerName ();
        base.onEnter();
    }

    void setPlayerName()
    {
        // The stored name is sent as setName once and then cleared, so later entries into Start do
        // not send it again.
        if (!(KBEngine.KBEngineApp.app.playerName == string.Empty)) {
            KBEngine.Event.fireIn ("setName", KBEngine.KBEngineApp.app.playerName);
            KBEngine.KBEngineApp.app.playerName = string.Empty;
        }
    }
}

class GameStateGaming : GameStateBase
{
    public GameStateGaming (GameStateManager mgr) : base(mgr)
    {
        state = GameState.Gaming;
        sceneName = "game";
    }

    public override void onEnter()
    {
        base.onEnter();
        loadAsync ();
    }
}

class GameStateFail : GameStateBase
{
    public GameStateFail (GameStateManager mgr) : base(mgr)
    {
        state = GameState.Fail;
        sceneName = "fail";
    }

    public override void onEnter()
    {
        base.onEnter();
        loadAsync ();
    }
}
