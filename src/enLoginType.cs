using UnityEngine;

/// <summary>
/// 登陆类型枚举
/// </summary>
public enum enLoginType {
	/// <summary>
	/// enLoginNone is 0, so a default login type reads as none.
	/// </summary>
	enLoginNone,
	enQuickSDKLogin,			// 闪电快捷登陆
	enNormalLogin,				// 游戏自有登陆
	enIOSLogin,					// iOS登陆
}
