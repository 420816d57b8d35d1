using UnityEngine;

public class GuideShowTask : GuideBase {

	// Use this for initialization
	void Start ()
    {
		
	}

    public override void onEnter()
    {
        base.onEnter();

        // 打开时设置
        TaskInfoMgr.Instance.guideShowTaskTips = true;
        KBEngine.Event.fireOut("updateTaskTipInfo");
    }

    public override void onLeave()
    {
        base.onLeave();

        // 关闭时设置
        TaskInfoMgr.Instance.guideShowTaskTips = false;
        KBEngine.Event.fireOut("updateTaskTipInfo");
    }

    // Update is called once per frame
    void Update () {
		
	}
}
