using UnityEngine;

/// <summary>
/// 结算
/// </summary>
public struct BalanceInfo {
	public ulong	dbID;		// 玩家id
	/// <summary>
	/// An int flag, not bool, so C# needs an explicit comparison against zero.
	/// </summary>
	public int		isWin;		// 是否赢得比赛
	public int		tankID;		// 坦克id
	public int		score;		// 现在积分
	public string	name;		// 名字
	public int		level;		// 现在等级
	public int		deltaScore;		// 增加积分
	public int		deltaExp;		// 增加经验
	public int		deltaCoins;		// 增加金币
}
