/*
 * Guide step that opens the Main/GuideModifyName UI on entering and destroys the GuideModifyName
 * panel under the base UI root on leaving. From Start until it is destroyed it listens to
 * KBEngine's loadUIEnd event, and fires a guide event whenever a loaded UI's name contains
 * GuideModifyName.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;

/*
 * 引导 -修改名称
 */
public class GuideModifyName : GuideBase
{
	// Use this for initialization
	void Start ()
	{
	    KBEngine.Event.registerOut("loadUIEnd", this, "loadUIEnd");
	}

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    public void loadUIEnd(string uiName)
    {
        if (uiName.Contains("GuideModifyName") == true)
        {
            // 发送事件
            string eventName = "guide_event_load_modify_name_perfab";
            GuideSectionManager.instance.fireOutGuideEvent(eventName);
        }
    }

    public override void onEnter()
    {
        base.onEnter();
        UIManager.instance.showUI("Main/GuideModifyName");
    }

    public override void onLeave()
    {
        base.onLeave();

        Transform baseUIRoot = UIManager.instance.getBaseUIRoot();
        Transform panelTrans = baseUIRoot.Find("GuideModifyName");
        if (panelTrans != null)
        {
            GameObject.Destroy(panelTrans.gameObject);
        }
    }

    // Update is called once per frame
    void Update () {
		
	}
}
