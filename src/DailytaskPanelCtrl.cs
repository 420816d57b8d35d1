/*
 * Shows the daily-task panel: one slot per visible task, each holding the task's name,
 * description, diamond reward and progress, an optional change button, and a click that claims the
 * reward. Start subscribes to the task-update and reward events, wires the controls and draws the
 * panel. updateTaskInfo sizes the slot children to TaskInfoMgr's visible count, fills them in the
 * order of getLastDailyTask using DailyTaskTable rows, and spaces them across the background. When
 * a reward arrives, onTaskReward hides that slot and starts a diamond animation toward the main
 * panel; when it ends, the panel is redrawn and eventDiamondUpdate is fired.
 */
using UnityEngine;
using KBEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DailytaskPanelCtrl : MonoBehaviour 
{
    /// <summary>
    /// Template cloned by checkTaskNum for each missing task slot.
    /// </summary>
    public GameObject taskItemPerfab;
    private GameObject taskItemObj;
    private GameObject taskItemBGObj;
    private GameObject noTaskObj;

	// Use this for initialization
	void Start () 
    {
        // Handlers are bound by method name, and OnDestroy removes them all.
        KBEngine.Event.registerOut("eventTaskUpdate", this, "updateTaskInfo");
        KBEngine.Event.registerOut("onGetTaskReward", this, "onTaskReward");		
        initControl();
        toggleTaskInfo();
	}

    //-- 初始化控件
    private void initControl()
    {
        transform.FindChild("task_bg/bt_test").GetComponent<Button>().onClick.AddListener(onBtnTest);
        transform.GetComponent<Button>().onClick.AddListener(onBtnClose);

        taskItemBGObj = transform.FindChild("task_bg/img_bg").gameObject;
        noTaskObj = transform.FindChild("task_bg/txt_notask").gameObject;
        noTaskObj.SetActive(false);
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }
	
	// Update is called once per frame
	void Update () 
    {
	}

    private void clearData()
    {
    }

    //-- 更新任务信息
    public void toggleTaskInfo()
    {
        // Lets TaskInfoMgr save its last task data before the redraw, which lays the slots out in
        // getLastDailyTask order.
        TaskInfoMgr.Instance.saveLastData(false);
        updateTaskInfo();
    }

    public void updateTaskInfo()
    {
        int taskNum = checkTaskNum();
        noTaskObj.SetActive(taskNum == 0);
        // With no tasks every slot is hidden and only the no-task text is shown.
        if (taskNum == 0)
        {
            for (int i = 0; i < taskItemBGObj.transform.childCount; ++i)
            {
                taskItemBGObj.transform.GetChild(i).gameObject.SetActive(false);
            }
            return;
        }
        Dictionary<int, object> dictDaily = TableDataManager.instance.getTableData("DailyTaskTable");
        bool changeBtnFlag = getChangeFlag();
        List<DailyTaskData> dailyTask = TaskInfoMgr.Instance.getDailyTask();
        List<uint> lastTask = TaskInfoMgr.Instance.getLastDailyTask();
        int index = 0;
        // The slot index moves forward for every key, including hidden ones, so slot i always
        // matches the i-th key. Keys beyond the slot count are dropped.
        foreach (uint preId in lastTask)
        {
            if (index >= taskItemBGObj.transform.childCount)
            {
                break;
            }
            // Copied into a local declared inside the loop so that each button's lambda captures
            // its own key.
            uint taskKey = preId;
            DailyTaskData taskData = dailyTask.Find(task => task.taskDate == taskKey);
            Transform taskObj = taskItemBGObj.transform.GetChild(index);
            // A taskDate of 0 hides the slot.
            if (taskData.taskDate == 0)
            {
                taskObj.gameObject.SetActive(false);
                index++;
                continue;
            }
            int dailyId = taskData.taskID;
            // A task missing from the table hides its slot, as a missing task does.
            if (!dictDaily.ContainsKey(dailyId))
            {
                taskObj.gameObject.SetActive(false);
                index++;
                continue;
            }
            object dailyObj;
            dictDaily.TryGetValue(dailyId, out dailyObj);
            DailyTaskDataInfo dailyData = (DailyTaskDataInfo)dailyObj;
            taskObj.gameObject.SetActive(true);

            GameObject btnChange = taskObj.FindChild("bt_change").gameObject;
            // Slots are reused on every redraw, so old listeners are removed first; otherwise one
            // click would fire once for every earlier redraw.
            btnChange.GetComponent<Button>().onClick.RemoveAllListeners();
            taskObj.GetComponent<Button>().onClick.RemoveAllListeners();
            // The change button appears only when a change is allowed today and the task is still
            // below its trigger count.
            bool changeBtn = changeBtnFlag && taskData.finishNum < dailyData.triggerCount;
            btnChange.SetActive(changeBtn);
            if (changeBtn)
            {
                btnChange.GetComponent<Button>().onClick.AddListener(() => { onBtnTaskChange(taskKey); });
            }
            taskObj.GetComponent<Button>().onClick.AddListener(() => { onBtnTaskClick(taskKey); });
            taskObj.FindChild("txt_tank").GetComponent<Text>().text = dailyData.name;
            taskObj.FindChild("txt_desc").GetComponent<Text>().text = dailyData.desc;
            taskObj.FindChild("txt_diamond").GetComponent<Text>().text = dailyData.diamond.ToString();
            PushExpend pushExpend = taskObj.GetComponent<PushExpend>();
            string progress = string.Empty;
            // Finished slots switch to sprite-swap feedback and enable PushExpend; unfinished ones
            // get neither.
            if (taskData.finishNum >= dailyData.triggerCount)
            {
                progress = LocalUtil.getText("Common.Finish");
                taskObj.GetComponent<Button>().transition = Selectable.Transition.SpriteSwap;
                if (pushExpend != null)
                {
                    pushExpend.enabled = true;
                }
            }
            else
            {
                progress = string.Format("{0}/{1}", taskData.finishNum, dailyData.triggerCount);
                taskObj.GetComponent<Button>().transition = Selectable.Transition.None;
                if (pushExpend != null)
                {
                    pushExpend.enabled = false;
                }
            }
            taskObj.FindChild("txt_progress").GetComponent<Text>().text = progress;
            taskObj.FindChild("img_task_complete").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            taskObj.FindChild("dailytask_complete_eff").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            taskObj.FindChild("diamond_eff").gameObject.SetActive(taskData.finishNum >= dailyData.triggerCount);
            index++;
        }
        adjustItemPos();
    }

    private bool getChangeFlag()
    {
        KBEngine.Entity playerEntity = KBEngineApp.app.player();
        // A missing player, or one whose class is not Player, disallows the change.
        if (null == playerEntity || playerEntity.className != "Player")
        {
            Debug.LogError("player entity is null in daily");
            return false;
        }
        string questConfig = (string)playerEntity.getDefinedProperty("questconfig");
        string key = "changedailyquesttime";
        // No recorded change time means no change is allowed; a value shorter than two characters
        // allows it.
        if (!questConfig.Contains(key))
        {
            return false;
        }
        LitJson.JsonData paraJD = LitJson.JsonMapper.ToObject(questConfig);
        string saveDayStr = paraJD[key].ToString();
        if (saveDayStr.Length < 2)
        {
            return true;
        }
        // The last two characters are read as a day of the month and compared with today's UTC day
        // from the server time. Example: a saved 15 against a current day of 16 allows the change.
        string saveDayTime = saveDayStr.Substring(saveDayStr.Length - 2, 2);
        TimeSpan toNow = TimeSpan.FromSeconds(PlayerInfoMgr.Instance.ServerTime);
        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(toNow);
        int today = dt.Day;
        return int.Parse(saveDayTime) != today;
    }

    //-- 检查任务数量
    private int checkTaskNum()
    {
        int taskNum = TaskInfoMgr.Instance.getVisibleNum();
        // Extra slots are removed from the front. Unparenting first drops childCount at once,
        // which ends the loop, because Destroy only takes effect later.
        if (taskItemBGObj.transform.childCount != taskNum)
        {
            while (taskItemBGObj.transform.childCount > 0 && taskItemBGObj.transform.childCount > taskNum)
            {
                Transform first = taskItemBGObj.transform.GetChild(0);
                first.SetParent(null);
                GameObject.Destroy(first.gameObject);
            }
            // New slots are named with the prefab name plus their index and placed at the origin;
            // adjustItemPos sets their x.
            for (int i = taskItemBGObj.transform.childCount; i < taskNum; ++i)
            {
                GameObject newobj = GameObject.Instantiate(taskItemPerfab);//--实例化游戏对象
                newobj.transform.SetParent(taskItemBGObj.transform);
                newobj.transform.name = taskItemPerfab.name + i.ToString();
                newobj.transform.localScale = Vector3.one;
                newobj.transform.localPosition = Vector3.zero;
            }
        }
        return taskNum;
    }

    //-- 设置成item的位置
    private void adjustItemPos()
    {
        RectTransform sizeObj = taskItemBGObj.GetComponent<RectTransform>();
        // Spacing always assumes three slots, whatever the slot count.
        int maxDailyTask = 3; //-- 最多任务数量
        float itemWidth = 250.0f;
        if (taskItemBGObj.transform.childCount > 0)
        {
            Transform childObj = taskItemBGObj.transform.GetChild(0);
            itemWidth = childObj.GetComponent<RectTransform>().sizeDelta.x;
        }
        // Equal gaps around three items. Example: a 1000-wide background with 250-wide items gives
        // a gap of 62.5 and x of -312.5, 0 and 312.5, each being the item centre's offset from the
        // middle.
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
        gameObject.SetActive(false);
        clearData();
    }

    //-- 任务点击
    public void onBtnTaskClick(uint taskKey)
    {
        List<DailyTaskData> allDaily = TaskInfoMgr.Instance.getDailyTask();
        foreach (var taskData in allDaily)
        {
            if (taskData.taskDate == taskKey)
            {
                // The reward is requested only when finishNum has reached the task's needNum;
                // otherwise the click does nothing.
                if (taskData.needNum <= taskData.finishNum)
                {
                    KBEngine.Event.fireIn("dailytaskGetReward", taskKey);
                }
                break;
            }
        }
    }

    //-- 额外的任务替换
    public void onBtnTaskChange(uint taskKey)
    {
        // Rechecked at click time, because the day may have changed since the button was drawn.
        bool useChange = getChangeFlag();
        if (useChange)
        {
            KBEngine.Event.fireIn("requestChangeDailyQuest", taskKey);
        }
    }

    //-- 任务领取
    public void onTaskReward(uint taskKey)
    {
        // Handler for onGetTaskReward. The slot index is the key's position in getLastDailyTask,
        // matching updateTaskInfo's layout; a key that is not found gives the list count, and then
        // no slot is hidden.
        List<DailyTaskData> dailyTask = TaskInfoMgr.Instance.getDailyTask();
        DailyTaskData taskData = dailyTask.Find(task => task.taskDate == taskKey);
        int dailyId = taskData.taskID;
        int childIndex = 0;
        List<uint> visibleList = TaskInfoMgr.Instance.getLastDailyTask();
        foreach (uint key in visibleList)
        {
            if (key == taskKey)
            {
                break;
            }
            childIndex++;
        }
        if (childIndex < taskItemBGObj.transform.childCount)
        {
            taskItemBGObj.transform.GetChild(childIndex).gameObject.SetActive(false);
        }
        //-- 播放砖石动画
        Vector2 posS = getStartUIPos(childIndex);
        // The animation runs from the slot's position to the main panel's diamond counter, or to
        // the origin when there is no main panel.
        Vector2 posE = getDiamondUIPos();
        int diamond = TaskInfoMgr.Instance.getDiamondIncrease(dailyId);
        MoneyAnimMgr.Instance.setAnimData(posS, posE, ((uint)diamond), 0);
        // Redraws the panel and fires eventDiamondUpdate once the animation has finished.
        MoneyAnimMgr.Instance.setFInishCallback(() => { onCallbackRewardFinish(); });
    }

    public void onBtnTest()
    {
        // Runs the reward flow for a fixed key, from the bt_test button wired in initControl.
        uint taskTest = 20160404;
        onTaskReward(taskTest);
    }

    //-- 完成显示
    public void onCallbackRewardFinish()
    {
        updateTaskInfo();
        KBEngine.Event.
            fireOut("eventDiamondUpdate");
    }

    private Vector2 getDiamondUIPos()
    {
        MainPanelCtrl mainPanel = UIManager.instance.getPanelInMain<MainPanelCtrl>();
        if (mainPanel != null)
        {
            return mainPanel.getDiamondUIPos();
        }
        return Vector2.zero;
    }

    private Vector2 getStartUIPos(int childIndex)
    {
        // Same x formula as adjustItemPos. Without slots it uses a width of 250 and a y of 200,
        // otherwise the first slot's width and y.
        RectTransform sizeObj = taskItemBGObj.GetComponent<RectTransform>();
        int maxDailyTask = 3; //-- 最多任务数量
        float itemWidth = 250.0f;
        float posY = 200.0f;
        if (taskItemBGObj.transform.childCount > 0)
        {
            Transform childObj = taskItemBGObj.transform.GetChild(0);
            itemWidth = childObj.GetComponent<RectTransform>().sizeDelta.x;
            posY = childObj.localPosition.y;
        }
        float gapWidth = (sizeObj.sizeDelta.x - maxDailyTask * itemWidth) / (maxDailyTask + 1);
        float posX = (gapWidth + itemWidth) * childIndex + gapWidth - (sizeObj.sizeDelta.x - itemWidth) * 0.5f;

        return new Vector2(posX, posY);
    }
}
