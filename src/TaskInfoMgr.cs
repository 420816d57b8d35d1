/*
 * Holds the player's daily task list and win-streak reward numbers. Daily tasks arrive through the
 * onDailyTasks event as a delimited string, which is parsed, ordered by its first field and given
 * target counts from DailyTaskTable before UI events are fired. Streak values are read again from
 * the player's questconfig JSON each time they are requested. A second list keeps the task keys
 * last captured for display so callers can compare it with the current list.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using KBEngine;
using Event = KBEngine.Event;

/// <summary>
/// 任务信息管理器
/// </summary>
public class TaskInfoMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance is null before this object has woken.
    /// </summary>
    static TaskInfoMgr m_instance;

    /// <summary>
    /// 玩家登陆标志
    /// </summary>
    bool bLoginFlag;

    /// <summary>
    /// 连胜次数
    /// </summary>
    int starNum;

    /// <summary>
    /// 已领取连胜奖励次数
    /// </summary>
    int starRewardTimes;

    [HideInInspector] public bool guideShowTaskTips;

    /// <summary>
    /// 每日任务列表
    /// </summary>
    List<DailyTaskData> dailyTaskList = new List<DailyTaskData>();

    /// <summary>
    /// 界面上显示的任务
    /// </summary>
    List<uint> visibleTaskList = new List<uint>();

    /// <summary>
    /// 任务信息实例
    /// </summary>
    public static TaskInfoMgr Instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        m_instance = this;
        installEvent();
    }

    void Start()
    {
        clearData();
    }

    /// <summary>
    /// 安装相关事件
    /// </summary>
    void installEvent()
    {
        Event.registerOut("onDailyTasks", this, "onDailyTasks");
        Event.registerOut("upDailyContinuWins", this, "onUpdateStarNum");
    }

    void OnDestroy()
    {
        Event.deregisterOut(this);
    }

    void Update()
    {
    }

    /// <summary>
    /// 清除数据
    /// </summary>
    public void clearData()
    {
        // Task data and streak numbers are cleared and the login flag is set, but visibleTaskList
        // is left as it is.
        clearTaskInfo();
        setLoginFlag(true);
        starRewardTimes = 0;
    }

    void clearTaskInfo()
    {
            dailyTaskList.Clear();
        starNum = 0;
        starRewardTimes = 0;
    }

    /// <summary>
    /// 更新连胜次数
    /// </summary>
    public void onUpdateStarNum()
    {
        parseStarInfo();
        Event.fireOut("eventStarUpdate");
    }

    /// <summary>
    /// 解析之星基本信息
    /// </summary>
    void parseStarInfo()
    {
        // Values are zeroed first, so an empty or missing config gives 0; otherwise both JSON keys
        // must exist and hold integers for the casts.
        starNum = 0;
        starRewardTimes = 0;
        string dataStr = (string)KBEngineApp.app.player().getDefinedProperty("questconfig");
        if (dataStr == null || dataStr.Length == 0)
        {
            return;
        }
        JsonData jsonData = JsonMapper.ToObject(dataStr);
        this.starNum = (int)jsonData["continuewintimes"];
        this.starRewardTimes = (int)jsonData["continuewinrewards"];
    }

    public int getStarNum()
    {
        // Each getter parses the JSON again, so it always reflects the current property.
        parseStarInfo();
        return starNum;
    }

    public int getStarReward()
    {
        parseStarInfo();
        return starRewardTimes;
    }
    /// <summary>
    /// 处理每日任务数据
    /// </summary>
    /// <param name="taskData"></param>
    public void onDailyTasks(string taskData)
    {
        // The list is replaced rather than merged, and the reward flag is computed from the new
        // list before it is sent.
        clearTaskInfo();
        updateDailyTask(taskData);
        Event.fireOut("eventTaskReward", getRewardFlag());
        // The display snapshot is taken only when the list has grown past it; for example, with 0
        // visible and 3 tasks arriving, the 3 keys are saved.
        if (dailyTaskList.Count > visibleTaskList.Count)
        {
            saveLastData(false);
        }

        Event.fireOut("eventTaskUpdate");
    }

    /// <summary>
    /// 更新任务数据
    /// </summary>
    /// <param name="taskData"></param>
    public void updateDailyTask(string taskData)
    {
        // Entries are separated by ';' and each has the fields taskDate:taskID:finishNum.
        string[] taskArr = taskData.Split(';');
        // Input with no ';' is rejected whole, so a single task must be sent as, for example,
        // "5:101:2;". The empty part after the ';' is skipped below.
        if (taskArr.Length == 1)
        {
            UnityEngine.Debug.Log("error dailyTaskData: " + taskData);
            return;
        }

        Dictionary<int, object> TaskLevelInfoDict = TableDataManager.instance.getTableData("DailyTaskTable");

        List<DailyTaskData> dailyTaskInfo = new List<DailyTaskData>();
        List<uint> taskKeyList = new List<uint>();
        for (int i = 0; i < taskArr.Length; i++)
        {
            string[] arrElement = taskArr[i].Split(':');
            if (arrElement.Length != 3)
                continue;
            DailyTaskData task = new DailyTaskData();
            // A field that fails to parse is left at 0.
            int.TryParse(arrElement[1], out task.taskID);
            uint.TryParse(arrElement[0], out task.taskDate);
            int.TryParse(arrElement[2], out task.finishNum);
            // Target counts default to the current count, so a task missing from DailyTaskTable
            // counts as finished.
            task.needNum = task.finishNum;

            taskKeyList.Add(task.taskDate);
            if (TaskLevelInfoDict.ContainsKey(task.taskID))
            {
                object objDailyTaskInfo;
                TaskLevelInfoDict.TryGetValue(task.taskID, out objDailyTaskInfo);
                DailyTaskDataInfo taskInfo = (DailyTaskDataInfo) objDailyTaskInfo;
                task.needNum = taskInfo.triggerCount;
            }

            dailyTaskInfo.Add(task);
        }

        // Sorting the keys and then looking each one up orders the list by taskDate. Tasks that
        // share a taskDate each resolve to the first of them.
        taskKeyList.Sort();
        foreach (uint taskKey in taskKeyList)
        {
            uint key = taskKey;
            dailyTaskList.Add(dailyTaskInfo.Find(task => task.taskDate == key));
        }
        dailyTaskInfo.Clear();
        taskKeyList.Clear();
    }

    public int getAllDailyNum(bool bCur = true)
    {
        return dailyTaskList.Count;
    }

    /// <summary>
    /// 界面上显示的任务数
    /// </summary>
    /// <returns></returns>
    public int getVisibleNum()
    {
        return visibleTaskList.Count;
        }
    /// <summary>
    /// 获取待完成的任务数
    /// </summary>
    /// <returns></returns>
    public int getUnfinishDailyNum()
    {
        // With tasks at 2 of 5 and 5 of 5, the result is 1.
        int unfinish = 0;
        foreach (DailyTaskData task in dailyTaskList)
        {
            // A task is unfinished while its count is below the target.
            unfinish += task.finishNum < task.needNum ? 1 : 0;
        }

        return unfinish;
    }

    /// <summary>
    /// 获取每日任务清单
    /// </summary>
    /// <returns></returns>
    public List<DailyTaskData> getDailyTask()
    {
        // The live list is returned, so callers see later updates.
        return dailyTaskList;
    }

    /// <summary>
    /// 保存上一份数据
    /// </summary>
    public void saveLastData(bool bClear)
    {
        // saveLastData(true) leaves the snapshot empty, while false copies every current taskDate
        // key.
        visibleTaskList.Clear();
        if (!bClear)
        {
            foreach (DailyTaskData data in dailyTaskList)
            {
                visibleTaskList.Add(data.taskDate);
            }
        }
    }

    /// <summary>
    /// 获取上一次的UI之中的数据
    /// </summary>
    /// <returns></returns>
    public List<uint> getLastDailyTask()
    {
        return visibleTaskList;
    }

    /// <summary>
    /// 获取奖励标识，用于右上角的礼物图标显示动画
    /// </summary>
    /// <returns></returns>
    public bool getRewardFlag()
    {
        int num = 0;
        foreach (DailyTaskData task in dailyTaskList)
        {
            // The flag is true when at least one task has reached its target.
            num += task.finishNum >= task.needNum ? 1 : 0;
        }

        return num > 0;
    }

    /// <summary>
    /// 设置玩家登陆标志
    /// </summary>
    public void setLoginFlag(bool bLogin)
    {
        bLoginFlag = bLogin;
    }

    /// <summary>
    /// 获取玩家登陆标志
    /// </summary>
    /// <returns></returns>
    public bool getLoginFlag()
    {
        return bLoginFlag;
    }

    /// <summary>
    /// 获取之星数增加量
    /// </summary>
    /// <returns></returns>
    public int getDiamondIncrease()
    {
        // Looks up the next reward tier, so with 2 rewards already claimed the key is 3; a missing
        // tier gives 0. The stored starRewardTimes is used without parsing the JSON again.
        int reward = starRewardTimes + 1;
        Dictionary<int, object> dictInfo = TableDataManager.instance.getTableData("StarRewardTable");
        if (!dictInfo.ContainsKey(reward))
        {
            return 0;
        }

        object objStarRewardInfo;
        dictInfo.TryGetValue(reward, out objStarRewardInfo);
        StarRewardDataInfo info = (StarRewardDataInfo) objStarRewardInfo;

        return info.rewardNum;
    }


    public int getDiamondIncrease(int taskID)
    {
        // Returns 0 when the task is not in DailyTaskTable.
        int diamond = 0;

        Dictionary<int, object> dictDailyTaskInfo = TableDataManager.instance.getTableData("DailyTaskTable");
        if (dictDailyTaskInfo.ContainsKey(taskID))
        {
            object objDailyTaskInfo;
            dictDailyTaskInfo.TryGetValue(taskID, out objDailyTaskInfo);
            DailyTaskDataInfo taskInfo = (DailyTaskDataInfo) objDailyTaskInfo;
            diamond = taskInfo.diamond;
        }

        return diamond;
    }
}
