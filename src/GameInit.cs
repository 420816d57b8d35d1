/*
 * Prepares the fight scene: it queues and shows the panels the mode needs, loads the scene prefab
 * in a coroutine, and uses InitBase's totalTask and completedTask counters to track readiness.
 * Guide mode loads the guide scene with its round panel and disables UI raycasting; otherwise a
 * random scene with chat and round panels is used. Besides the panels, two tasks are counted here:
 * the scene load and the server's onGameStart event.
 */
using UnityEngine;
using System;
using System.Collections;
using KBEngine;
using DG.Tweening;
using System.Collections.Generic;

public class GameInit : InitBase
{

	protected override void Awake()
	{
		//设置预加载界面
		preLoadPanel.Add("ControlPanel");

		UIManager.instance.showUI("Fight/ControlPanel");

		if (RoomManager.instance.isGuideMode())
		{
			// The coroutine runs up to its first yield at once, so its totalTask increment happens
			// before base.Awake.
			StartCoroutine(loadSceneRoot(GameStateManager.instance.guideSceneName));
			preLoadPanel.Add("GuideRoundPanel");
			UIManager.instance.showUI("Fight/GuideRoundPanel");

			//先禁掉UI渲染，等ControlPanel面板出来以后可以操作
			if (UIManager.instance != null)
				UIManager.instance.disableGraphicRaycater();

		}
		else
		{
			StartCoroutine(loadSceneRoot(GameStateManager.instance.randomSceneName));

			preLoadPanel.Add("GameChatPanel");
			preLoadPanel.Add("RoundPanel");//战斗开始进度标识面板
			UIManager.instance.showUI("Fight/GameChatPanel");
			UIManager.instance.showUI("Fight/RoundPanel");
		}

		// Panels are queued before base.Awake, which counts preLoadPanel into its task total.
		base.Awake();

		// Counts the onGameStart event as a task, completed when the server fires it.
		totalTask++;
		KBEngine.Event.registerOut("onGameStart", this, "onGameStart");
	}


	private IEnumerator loadSceneRoot(string sceneName)
	{
		Debug.Log (" 开始加载场景 "+sceneName);
		totalTask++;
		sceneName = "Prefabs/Scenes/" + sceneName + ".prefab";
		ResourceLoader res = new ResourceLoader(sceneName, typeof(GameObject));
		yield return res;
		Debug.Log (" 结束加载场景 "+sceneName);
		// A missing prefab is only logged; the task is still counted as complete.
		if (res.resource == null)
		{
			Debug.LogError("无效的场景文件 " + sceneName);
		}
		
		KBEngine.Event.fireOut("onSceneLoaded");

		//场景加载完毕，driver 执行完任务
		if (RoomManager.instance.isGuideMode())
		{
			string eventName = "guide_event_scene_loaded";
			GuideSectionManager.instance.fireOutGuideEvent(eventName);
		}

		completedTask++;
	}

	public void onGameStart()
	{
		//计算完成的任务次数
		completedTask++;
	}

	protected override void loadUIComplete(string uiName)
	{
		if (!RoomManager.instance.isGuideMode()) return;

		// The dialogue panel is placed under the guide_Dialogue object and chosen by language;
		// other languages get none.
		if (uiName.Contains("ControlPanel"))
		{
			GameObject dialogueParent = GameObject.Find("guide_Dialogue");
			LanguageType language = GlobalConfig.instance.Language;
			if (language == LanguageType.en_US)
				UIManager.instance.showUI("Fight/DialoguePanelEN", dialogueParent.transform);
			else if (language == LanguageType.zh_CN)
				UIManager.instance.showUI("Fight/DialoguePanelCN", dialogueParent.transform);

		}	
	}

}
