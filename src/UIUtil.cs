/*
 * Converts UI design-resolution values to screen pixels with one width-based scale that is applied
 * to both axes of a Rect.
 */
using System;
using UnityEngine;

/// <summary>
/// UI 设计分辨率与屏幕像素之间的换算.
/// </summary>
public static class UIUtil
{
    //屏幕像素 / 设计分辨率 (按宽度)
    public static float getReferenceResolutionScale()
    {
        return Screen.width / UIManager.instance.GetScreenResolution().x;
    }

    //设计分辨率下的区域换算到屏幕像素
    public static Rect scaleRect(Rect rect)
    {
        float scale = getReferenceResolutionScale();
        return new Rect(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);
    }

    //四舍五入 (.5 远离 0)
    public static int roundToInt(float value)
    {
        // For example, 2.5 gives 3 and -2.5 gives -3, where Math.Round's default would give 2 and
        // -2.
        return (int)Math.Round(value, MidpointRounding.AwayFromZero);
    }
}
