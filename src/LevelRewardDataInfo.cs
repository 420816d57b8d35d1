using UnityEngine;

/// <summary>
/// A default instance reads as level zero with no rewards and no task.
/// </summary>
public struct LevelRewardDataInfo {
	public int	level;		// 玩家等级
	public int	exp;		// 经验
	public int	diamond;		// 钻石
	public int	gold;		// 金币
	public bool	task;		// 是否有任务
}
