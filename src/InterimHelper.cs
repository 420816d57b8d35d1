/*
 * Decides which hall controller starts enabled: GuideHallCtrl in guide mode unless the guide
 * section asks for the normal hall, otherwise HallPanelCtrl. Later onRefreshHallCtrl events switch
 * between the two.
 */
using UnityEngine;
using KBEngine;

public class InterimHelper : MonoBehaviour {

	void Awake () {
		bool isGuideMode =  RoomManager.instance.isGuideMode();
		if (isGuideMode 
		    && !GuideSectionManager.instance.normalHall)
		{
			// 引导关卡界面显示修正
			gameObject.GetComponent<GuideHallCtrl>().enabled = true;
		}
		else 
		{
			// 海底大乱斗面板显示
			gameObject.GetComponent<HallPanelCtrl>().enabled = true;
		}
		KBEngine.Event.registerOut("onRefreshHallCtrl", this, "onRefreshHallCtrl");
	}

	void OnDestroy ()
	{
		KBEngine.Event.deregisterOut(this);
	}
	
	public void onRefreshHallCtrl(bool normal)
	{
		// 防止场景销毁后 还收到该消息
		if (this == null 
		    || this.gameObject == null)
		{
			return;
		}

		// True leaves only HallPanelCtrl enabled and false only GuideHallCtrl, whereas Awake
		// enables one without disabling the other.
		if (normal)
		{
			// 刷新主界面显示
			gameObject.GetComponent<GuideHallCtrl>().enabled = false;
			gameObject.GetComponent<HallPanelCtrl>().enabled = true;
		}
		else 
		{
			gameObject.GetComponent<GuideHallCtrl>().enabled = true;
			gameObject.GetComponent<HallPanelCtrl>().enabled = false;
		}
	}
}
