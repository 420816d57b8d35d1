/*
 * Top-level guide controller that survives scene loads. At Start it instantiates every section
 * prefab under itself; 0.1 seconds later it reads curGuideSection from the KBEngine player entity
 * and starts that section. nextSection(n) reports section changes into KBEngine with freshguide
 * and setCurGuideSection, then runs step 0 of that section's GuideManager. An index past the last
 * section ends the guide, destroying all sections and this object and firing finishGuide.
 * fireOutGuideEvent is the channel the other guide code uses to broadcast named events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KBEngine;

/*
 * 引导模块管理
 */
public class GuideSectionManager : MonoBehaviour 
{
    public static GuideSectionManager instance = null;

    public List<GameObject> guideSection;

    private List<GameObject> instSection = new List<GameObject>();

    // 当前引导的章节
    [HideInInspector]
    public int curSection = 0;

    // 这个用于判断是否进入正常的大厅
    [HideInInspector]
    public bool normalHall = false;

    // 是否显示练习房间
    [HideInInspector]
    public bool showPracticeRoom = true;

    void Awake()
    {
        instance = this;
        // Keeps the manager, and the sections parented under it, alive across scene changes.
        DontDestroyOnLoad(this);
    }

    // Use this for initialization
    void Start ()
    {
        // 初始化章节
        instGuideSection();

        // 开始第几个章节
        StartCoroutine(delayNextSection());
    }

    // 延迟开始页面
    public IEnumerator delayNextSection()
    {
        yield return new WaitForSeconds(0.1f);

        // The property is unboxed straight to int, so it must be present and hold an int.
        curSection = (int)KBEngineApp.app.player().getDefinedProperty("curGuideSection");

        // curSection already equals this value, so nextSection skips the change events and only
        // runs step 0.
        nextSection(curSection);
    }

    // 完成游戏章
    void finishSection()
    {
        foreach(GameObject section in instSection)
        {
            GuideManager manager = section.GetComponent<GuideManager>();
            manager.destroyObj();

            GameObject.Destroy(section);
        }

        // 把自己也去掉
        GameObject.Destroy(gameObject);

        KBEngine.Event.fireIn("finishGuide");
        KBEngine.Event.fireOut("finishGuide");

        EasyTouch.SetEnabled(true);
    }

    // 实例化预制件
    void instGuideSection()
    {
        for(int idx = 0; idx < guideSection.Count; ++idx)
        {
            GameObject section = GameObject.Instantiate(guideSection[idx]);
            section.transform.SetParent(transform);
            instSection.Add(section);
        }
    }

    public void nextSection(int section)
    {
        if (section < 0)
        {
            return;
        }

        if (section >= instSection.Count)
        {
            KBEngine.Event.fireIn("freshguide", section, 0, 0);
            finishSection();
            return;
        }

        // 获得引导模块管理器
        GuideManager manager = instSection[section].GetComponent<GuideManager>();
        if(manager == null)
        {
            return;
        }

        // Leaving the old section (last argument 1) is reported before entering the new one (0),
        // and curSection changes only after both.
        if(curSection != section)
        {
            // 通知模块，退出当前所在模块
            KBEngine.Event.fireIn("freshguide", curSection, 0, 1);

            // 开启新的模块
            KBEngine.Event.fireIn("freshguide", section, 0, 0);

            curSection = section;

            // 最后改变当前的模块
            KBEngine.Event.fireIn("setCurGuideSection", section);
        }

        // 先执行第 0 步
        manager.nextGuide(0);
    }

    /// <summary>
    /// 返回当前的Manager
    /// </summary>
    public GuideManager getGuideManager()
    {
        if(curSection < 0 || curSection >= instSection.Count)
        {
            return null;
        }

        return instSection[curSection].GetComponent<GuideManager>();
    }

    // 引导事件分发
    public void fireOutGuideEvent(string eventName)
    {
        KBEngine.Event.fireOut("guide_next_event", eventName);
        KBEngine.Event.fireOut("guide_quit_event", eventName);
    }

    public void resetData()
    {
        curSection = 0;
        normalHall = false;
        showPracticeRoom = true;

        // curSection was just set to 0, so this resets section 0's manager, then whichever manager
        // GuideManager.instance points to.
        GuideManager manager = getGuideManager();
        if (manager)
        {
            manager.resetData();
        }

        if (GuideManager.instance != null)
        {
            GuideManager.instance.resetData();
        }
    }
}
