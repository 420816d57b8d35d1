/*
 * Shapes for terrain destruction, with 0 invalid, and ellipse orientation modes starting at 1.
 */
using UnityEngine;
/// <summary>
/// 破坏地形
/// </summary>
// 效果类型
public enum enDestroyType {
	enInvalid = 0,
	circle = 1,
	triangle = 2,
	ellipse = 3
}

public enum enEllipseDir {
	verticalDir = 1,
	horizontalDir = 2,
	bulletDir = 3
}
