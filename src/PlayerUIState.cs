using UnityEngine;

public enum PlayerUIState{ 
	PlayerUIState_Mail		=	0,				// 邮件
	PlayerUIState_Score		=	1,				// 积分
	PlayerUIState_Rank		=	2,				// 排行
	PlayerUIState_Hall		=	3,
	PlayerUIState_Store		=	4,				// 商店
	PlayerUIState_Daily		=	5,				// 每日任务
	PlayerUIState_Feedback	=	6,				// 反馈
	PlayerUIState_Room		=	7,				// 房间
	PlayerUIState_SelectTank =	8,				// 选择战车
	PlayerUIState_FriendChat =	9,				// 好友聊天
	/// <summary>
	/// Equals the number of states above, so valid states run from 0 to 9.
	/// </summary>
	PlayerUIState_Max		 = 10,
}
