// 日常任务数据
public struct DailyTaskDataInfo
{
	/// <summary>
	/// Task record: ID, diamond amount, type, trigger count, tank, item, name and description.
	/// </summary>
	public int taskID;
	public int diamond;
	public int taskType;
	public int triggerCount;
	public string useTank;
	public string useItem;
	public string name;
	public string desc;
}
