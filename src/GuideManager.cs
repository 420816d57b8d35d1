/*
 * Holds the ordered steps of one guide section. At Start each prefab in guidances is instantiated
 * under this object, null entries skipped, so step indices count only the instantiated ones.
 * nextGuide(index) enters step index through GuideBase.onEnter, or asks GuideSectionManager to
 * start the following section when that step has nextSection set. The static instance points to
 * whichever manager ran Awake last.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuideManager : MonoBehaviour
{
    public static GuideManager instance = null;

    public List<GameObject> guidances;

    private List<GameObject> instGuidances = new List<GameObject>();

    /// <summary>
    /// -1 means no step is active; nextGuide ignores a call repeating the current index, and
    /// resetData returns to -1 so step 0 can be entered again.
    /// </summary>
    private int currentIndex = -1;

    // 引导中的发射力量
    public float guideReleasePower = 1;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        instStepPerfab();
    }

    void onDestroy()
    {

    }

    // 实例化预制件
    void instStepPerfab()
    {
        foreach(GameObject guidance in guidances)
        {
            if(guidance == null)
            {
                continue;
            }

            GameObject guideInst = GameObject.Instantiate(guidance);
            guideInst.transform.SetParent(transform);
            instGuidances.Add(guideInst);
        }
    }

    public void nextGuide(int index)
    {
        if (currentIndex == index)
        {
            return;
        }
        currentIndex = index;

        GuideBase guide = getGuide(index);

        // 判断是否进入另一关
        if(guide != null &&  guide.nextSection)
        {
            int nextSectionID = GuideSectionManager.instance.curSection + 1;
            GuideSectionManager.instance.nextSection(nextSectionID);
        }
        else if(guide != null)
        {
            guide.onEnter();
        }
    }

    // 关闭子物体，很重要
    public void destroyObj()
    {
        for(int i = 0; i < instGuidances.Count; i++)
        {
            GameObject.Destroy(instGuidances[i]);
        }
    }

    public void resetData()
    {
        // 首先退出当前的章节
        GuideBase guide = getGuide(currentIndex);
        if(guide)
        {
            guide.onLeave();
        }

        currentIndex = -1;
    }

    GuideBase getGuide(int index)
    {
        // Out-of-range indices, including -1, give null so callers can skip the step.
        if (index < 0 || index >= instGuidances.Count)
        {
            return null;
        }

        GameObject guideObj = instGuidances[index];
        if(guideObj == null)
        {
            return null;
        }

        return guideObj.GetComponent<GuideBase>();
    }
}
