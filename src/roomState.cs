/*
 * Room states with explicit values from None at 0 through Game at 3.
 */
using UnityEngine;

/// <summary>
/// 房间状态
/// </summary>
public enum roomState {
	roomState_None		= 0,
	roomState_Wait		= 1,
	roomState_Ready		= 2,
	roomState_Game		= 3,
}
