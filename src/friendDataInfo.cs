using UnityEngine;

/// <summary>
/// 好友状态
/// </summary>
public enum playerState {
	/// <summary>
	/// 0 is the default, so an unset friend state reads as offline.
	/// </summary>
	playerState_off,			//不在线
	playerState_hall,			//在线 在大厅
	playerState_Room,			//在线 在房间
	playerState_Game,			//在线 在游戏中
	playerState_watch,			//在线 在观战
	playerState_perparing		//在线 在准备
}

public struct friendDataInfo {
	public playerState	state;		//状态
	public ulong		friendID;
	public bool			isApply;		//收到好友请求
	public uint			applyTime;		//收到好友请求时间
	public string		name;
	public int			score;
}
