/*
 * Bootstraps the client from the first scene. It removes debug tools and logging according to
 * platform and release flag, keeps every active root object alive across scene loads, and attaches
 * the game's manager components to its own object. It then starts resource and table
 * initialisation. Start moves the state machine to Login, and LateUpdate treats the Escape key as
 * a quit request.
 */
using UnityEngine;
using System.Collections;
using System;

public class Global : MonoBehaviour
{
	public static Global instance;

	void Awake ()
	{
        instance = this;

		bool isAndroidPlatform = Application.platform == RuntimePlatform.Android;
		bool isFormalServer = GlobalConfig.instance != null && GlobalConfig.instance.published;

		// The child named Reporter is removed on Android or in a published build; a missing
		// GlobalConfig counts as unpublished.
		if (isAndroidPlatform || isFormalServer) {
			// remove Reporter
			Transform reporter = transform.Find ("Reporter");
			if (reporter) {
				Destroy (reporter.gameObject);
			}
		}

		if (isFormalServer && !isAndroidPlatform) {
			Debug.logger.logEnabled = false;
		}

        UnityEngine.Object[] objs = GameObject.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in objs) {
			if (!go.transform.parent) {
				//做这些操作是为了device的sdk调用camera相关的逻辑，如果杀掉此camera的物体的话，sdk会抛exception
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
		}

        // AddComponent runs each component's Awake at once, so GameStateManager enters Init here,
        // and each component's Awake has already finished before the next one is added.
        gameObject.AddComponent<ResourceManager>();
        gameObject.AddComponent<TableDataManager>();
		gameObject.AddComponent<GameStateManager>();
        gameObject.AddComponent<RoomManager>();
        gameObject.AddComponent<RoomInfoMgr>();
        gameObject.AddComponent<TaskInfoMgr>();
        gameObject.AddComponent<PlayerInfoMgr>();
        gameObject.AddComponent<UIManager>();
        gameObject.AddComponent<ResourceHelper>();
        gameObject.AddComponent<ConnectionManager>();
        gameObject.AddComponent<DisableMultiTouch>();
        gameObject.AddComponent<QuickSDKEventHandle>();
        gameObject.AddComponent<WeightsMgr>();

        initBugly();

		StartCoroutine (init ());

        Application.targetFrameRate = 30;
        // -1 is Unity's never-sleep value, so the screen stays on.
        Screen.sleepTimeout = -1;
	}

	IEnumerator init()
	{	
		// Table data is initialised only after the resource manager has finished.
		yield return StartCoroutine(ResourceManager.instance.init());
		yield return StartCoroutine (TableDataManager.instance.init ());
	}

	void Start ()
	{
      GameStateManager.instance.changeState(GameState.Login);
	}

    void initBugly()
    {
        BuglyAgent.ConfigDebugMode(true);
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler(); // 如果你的游戏是Unity做的， 请加上这一行.
    }

    void LateUpdate()
    {
        // Escape, which Unity also reports for the Android back button, is ignored until Init has
        // been left and the cover UI root and message box manager exist.
        if(Input.GetKeyDown(KeyCode.Escape)){
            if (GameStateManager.instance == null) {
                return;
            }
            if (GameStateManager.instance.currentState == GameState.Init) {
                return;
            }

            if (UIManager.instance == null) {
                return;
            }
            if (UIManager.instance.getCoverUIRoot() == null) {
                return;
            }

            if (MsgboxManager.instance == null) {
                return;
            }

            // A channel SDK with its own exit dialog takes over; otherwise a confirm box quits on
            // confirm and does nothing on cancel.
            if(quicksdk.QuickSDK.getInstance().isChannelHasExitDialog()){
                quicksdk.QuickSDK.getInstance().exit();
                return;
            }

            MsgboxManager.instance.setMsgboxInfo(
                LocalUtil.getText("Common.YesOrNo"),
                LocalUtil.getText("Common.Tip"),
                LocalUtil.getText("Common.EscGame"),
                ()=>{
                    Application.Quit();
            },null);
        }
    }
}
