using UnityEngine;

/// <summary>
/// 位置状态
/// </summary>
public enum ScenePositionState {
	/// <summary>
	/// InSide is 0 and is therefore the default position state.
	/// </summary>
	InSide,
	InAir,
	OnSurface
}
