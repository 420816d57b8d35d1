using UnityEngine;

/// <summary>
/// A default instance has a zero win threshold and a zero reward.
/// </summary>
public struct StarRewardDataInfo {
	public int starRewardTimes;		// 要连胜多少次 才能获得奖励
	public int rewardNum; 				// 奖励星星的数量
}
