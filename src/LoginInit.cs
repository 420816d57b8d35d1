/*
 * Sets up the login scene. On the first arrival from Init, it shows the health notice, suspends
 * sound and preloads main-menu prefabs until the fade finishes; on later arrivals it shows the
 * login panel directly. Both paths then wait for the login panel and run its auto-login check.
 */
using System.Collections;
using UnityEngine;

public class LoginInit:MonoBehaviour
{
    void Awake()
    {
        if (GameStateManager.instance.preState == GameState.Init) {
            UIManager.instance.showUI ("Login/HealthGamePanel", UIManager.instance.getCoverUIRoot ());
            StartCoroutine (preLoadRes ());
        } else {
            UIManager.instance.showUI ("Login/LoginPanel", null);
            StartCoroutine (checkAutoLogin ());
        }

        if (GuideSectionManager.instance) {
            GuideSectionManager.instance.resetData ();
        }
    }

    IEnumerator preLoadRes()
    {
        FadeEffect fadeEffect;
        do {
            fadeEffect = UIManager.instance.getPanelInCover<FadeEffect>();
            yield return null;
        } while (!fadeEffect);

        // When the fade ends, auto-login starts, sound resumes, and the message box and chat
        // managers are added, so they exist only after this first fade.
        fadeEffect.onComplete += () => {
            StartCoroutine (checkAutoLogin ());
            AkSoundEngine.WakeupFromSuspend ();
            Global.instance.gameObject.AddComponent<MsgboxManager>();
            Global.instance.gameObject.AddComponent<ChatManager>();
        };

        AkSoundEngine.Suspend();

        UIManager.instance.showUI ("Login/LoginPanel", null);
        preLoadRes ("Prefabs/UI/Main/MainPanel.prefab");
        preLoadRes ("Prefabs/UI/Main/RoomInfoPanel.prefab");
        preLoadRes ("Prefabs/UI/Main/LevelUpgradePanel.prefab");
        preLoadRes ("Prefabs/UI/Main/DailytaskTipsPanel.prefab");
    }

	void preLoadRes(string resName)
	{
		// Each loaded instance is placed at x = 1000 and destroyed 1.5 seconds later; a null
		// result is skipped.
		ResourceManager.instance.loadResource (resName, typeof(GameObject), delegate(object go) {
			if (go != null) {
				Destroy (go as UnityEngine.Object, 1.5f);
			}
        }, new UnityEngine.Vector3(1000f,0,0));
	}

    IEnumerator checkAutoLogin(){
        LoginPanelCtrl loginPanel;
        do {
            loginPanel = UIManager.instance.getPanelInBase<LoginPanelCtrl>();
            yield return new WaitForFixedUpdate();
        } while (!loginPanel);
        loginPanel.checkAutoLogin ();
    }
}
