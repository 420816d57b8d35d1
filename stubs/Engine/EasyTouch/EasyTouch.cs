// Stand-in for the EasyTouch plug-in: swipe gestures come from the host.
using UnityEngine;

public class Gesture
{
    public EasyTouch.SwipeDirection swipe;
    public Vector2 startPosition;
    public Vector2 deltaPosition;
}

public class EasyTouch : MonoBehaviour
{
    public enum SwipeDirection { None, Left, Right, Up, Down }
    public delegate void SwipeStartHandler(Gesture gesture);
    public delegate void SwipeHandler(Gesture gesture);
    public delegate void SwipeEndHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);
    public static event SwipeStartHandler On_SwipeStart;
    public static event SwipeHandler On_Swipe;
    public static event SwipeEndHandler On_SwipeEnd;
    public static event TouchUpHandler On_TouchUp;

    public static EasyTouch instance;
    static bool enable = true;

    void Awake() { instance = this; }

    public static bool GetEnabled() { return enable; }
    public static void SetEnabled(bool value) { enable = value; }
    /// <summary>
    /// These four setters have empty bodies in this stub, so the settings never change, while
    /// EasyTouch applies each one to its gesture detection.
    /// </summary>
    public static void SetEnable2FingersGesture(bool value) { }
    public static void SetEnableAutoSelect(bool value) { }
    public static void SetUICompatibily(bool value) { }
    public static void SetStationaryTolerance(float value) { }

    /// <summary>The host's swipe: from a screen point by a screen distance, in a few moves, then the touch lifts.</summary>
    public static void Swipe(Vector2 start, Vector2 delta)
    {
        if (!instance || !enable) return;
        var g = new Gesture { startPosition = start, deltaPosition = delta / 4,
            swipe = Mathf.Abs(delta.x) >= Mathf.Abs(delta.y) ? (delta.x < 0 ? SwipeDirection.Left : SwipeDirection.Right) : (delta.y < 0 ? SwipeDirection.Down : SwipeDirection.Up) };
        if (On_SwipeStart != null) On_SwipeStart(g);
        for (int i = 0; i < 4; i++) if (On_Swipe != null) On_Swipe(g);
        g.deltaPosition = delta;
        if (On_SwipeEnd != null) On_SwipeEnd(g);
        if (On_TouchUp != null) On_TouchUp(g);
    }
}
