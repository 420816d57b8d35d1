/*
 * Shows the daily-task reminder as a read-only strip: the same slot layout as the daily panel, but
 * with no change button, no reward claim, and any click closing it. Start wires the controls and
 * draws the strip, and the outbound updateTaskTipInfo event redraws it. The strip hides itself
 * when there are no tasks or when guide mode has not enabled the tips. Slots follow the order of
 * getDailyTask and are spread evenly across the background.
 */
using UnityEngine;
using KBEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailytaskTipsPanelCtrl : MonoBehaviour 
{
    public GameObject taskItemPerfab;
    private GameObject taskItemBGObj;

	// Use this for initialization
    void Awake()
    {
        // Both components are added in Awake so they exist before Start.
        gameObject.AddComponent<DisableEasytouch>();
        gameObject.AddComponent<BlurBackground>();
    }

	void Start () 
    {
        initControl();
        updateTaskTipInfo();
	}

    //-- 初始化控件
    private void initControl()
    {
        transform.GetComponent<Button>().onClick.AddListener(onBtnClose);

        taskItemBGObj = transform.FindChild("task_bg/img_bg").gameObject;

        // Bound by method name; removed in OnDestroy.
        KBEngine.Event.registerOut("updateTaskTipInfo", this, "updateTaskTipInfo");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    //-- 更新任务信息
    public void updateTaskTipInfo()
    {
        // checkTaskNum resizes the slots before the count is tested, so when there are no tasks
        // all slots are destroyed before the strip hides.
        if (checkTaskNum() == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        // In guide mode the strip shows only once TaskInfoMgr.guideShowTaskTips is set.
        if (RoomManager.instance.isGuideMode() && !TaskInfoMgr.Instance.guideShowTaskTips)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        Dictionary<int, object> dictDaily = TableDataManager.instance.getTableData("DailyTaskTable");
        List<DailyTaskData> dailyTask = TaskInfoMgr.Instance.getDailyTask();
        int index = 0;
        // Slots are filled in getDailyTask order. The slot index moves forward on skipped tasks as
        // well, so task i always uses slot i.
        foreach(DailyTaskData taskData in dailyTask)
        {
            if (index >= taskItemBGObj.transform.childCount)
            {
                break;
            }
            int dailyId = taskData.taskID;
            // As in the daily panel, a task missing from the table hides its slot.
            if (!dictDaily.ContainsKey(dailyId))
            {
                taskItemBGObj.transform.GetChild(index).gameObject.SetActive(false);
                index++;
                continue;
            }
            object dailyObj;
            dictDaily.TryGetValue(dailyId, out dailyObj);
            DailyTaskDataInfo dailyData = (DailyTaskDataInfo)dailyObj;
            Transform taskObj = taskItemBGObj.transform.GetChild(index);
            taskObj.gameObject.SetActive(true);
            taskObj.GetComponent<Button>().onClick.RemoveAllListeners();
            // Replaces earlier listeners on the reused slot, leaving a single close per click.
            taskObj.GetComponent<Button>().onClick.AddListener(onBtnClose);
            taskObj.FindChild("txt_tank").GetComponent<Text>().text = dailyData.name;
            taskObj.FindChild("txt_desc").GetComponent<Text>().text = dailyData.desc;
            taskObj.FindChild("txt_diamond").GetComponent<Text>().text = dailyData.diamond.ToString();
            // The tip strip never offers a task change.
            taskObj.FindChild("bt_change").gameObject.SetActive(false);

            string progress;
            if (taskData.finishNum >= dailyData.triggerCount)
            {
                progress = LocalUtil.getText("Common.Finish");
            }
            else
            {
                progress = string.Format("{0}/{1}", taskData.finishNum, dailyData.triggerCount);
            }
            taskObj.FindChild("txt_progress").GetComponent<Text>().text = progress;
            taskObj.FindChild("img_task_complete").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            taskObj.FindChild("dailytask_complete_eff").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            taskObj.FindChild("diamond_eff").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            index++;
        }
        adjustItemPos();
    }

    //-- 检查任务数量
    private int checkTaskNum()
    {
        // Counts tasks through getAllDailyNum(true) rather than the panel's visible count.
        // Trimming and creating slots works as in the panel.
        int taskNum = TaskInfoMgr.Instance.getAllDailyNum(true);
        if (taskItemBGObj.transform.childCount != taskNum)
        {
            while (taskItemBGObj.transform.childCount > 0 && taskItemBGObj.transform.childCount > taskNum)
            {
                Transform first = taskItemBGObj.transform.GetChild(0);
                first.SetParent(null);
                GameObject.Destroy(first.gameObject);
            }
            for (int i = taskItemBGObj.transform.childCount; i < taskNum; ++i)
            {
                GameObject newobj = GameObject.Instantiate(taskItemPerfab);//--实例化游戏对象
                newobj.transform.SetParent(taskItemBGObj.transform);
                newobj.transform.name = taskItemPerfab.name + i.ToString();
                newobj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                newobj.transform.localPosition = Vector3.zero;
                // New slots close the strip on click and have no press feedback, because the tip
                // makes no claims.
                newobj.GetComponent<Button>().onClick.AddListener(onBtnClose);
                newobj.GetComponent<Button>().transition = Selectable.Transition.None;
                PushExpend pushExpend = newobj.GetComponent<PushExpend>();
                if (pushExpend != null)
                {
                    pushExpend.enabled = false;
                }
            }
        }
        return taskNum;
    }

    //-- 设置成item的位置
    private void adjustItemPos()
    {
        RectTransform sizeObj = taskItemBGObj.GetComponent<RectTransform>();
        List<DailyTaskData> dailyTask = TaskInfoMgr.Instance.getDailyTask();
        // Spacing is based on the full daily task list. Example: a width of 800 with two 250-wide
        // items gives a gap of 100 and x of -175 and 175.
        int maxDailyTask = dailyTask.Count; //-- 最多任务数量
        float itemWidth = 250.0f;
        if (taskItemBGObj.transform.childCount > 0)
        {
            Transform childObj = taskItemBGObj.transform.GetChild(0);
            itemWidth = childObj.GetComponent<RectTransform>().sizeDelta.x;
        }
        float gapWidth = (sizeObj.sizeDelta.x - maxDailyTask * itemWidth) / (maxDailyTask + 1);
        for (int i = 0; i < taskItemBGObj.transform.childCount; ++i)
        {
            float posX = (gapWidth + itemWidth) * i + gapWidth - (sizeObj.sizeDelta.x - itemWidth) * 0.5f;
            Transform childObj = taskItemBGObj.transform.GetChild(i);
            childObj.localPosition = new Vector3(posX, childObj.localPosition.y, 0.0f);
        }
    }

    public void onBtnClose()
    {
        // Clearing the login flag marks the reminder as seen for this session. Hidden at once, so a
        // message box held back while it showed (MsgboxManager.checkShowAble) shows now.
        TaskInfoMgr.Instance.setLoginFlag(false);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
