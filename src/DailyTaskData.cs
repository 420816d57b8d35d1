// 日常任务数据
public struct DailyTaskData {
	/// <summary>
	/// Value record of a task ID, a date stamp, and finished versus needed counts.
	/// </summary>
	public int	taskID;
	public uint	taskDate;
	public int	finishNum;
	public int	needNum;
}
