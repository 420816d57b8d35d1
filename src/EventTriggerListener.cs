/*
 * Forwards pointer click, down, up and exit, plus deselect, from the UI event system to optional
 * GameObject callbacks. Get attaches the component to an object once and returns it; callers then
 * assign the delegates.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 把 UI 事件转成 GameObject 回调.
/// </summary>
public class EventTriggerListener : EventTrigger
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;
    public VoidDelegate onDown;
    public VoidDelegate onUp;
    public VoidDelegate onExit;
    public VoidDelegate onDeselect;

    //获取监听, 没有则添加
    public static EventTriggerListener Get(GameObject go)
    {
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
        {
            listener = go.AddComponent<EventTriggerListener>();
        }
        return listener;
    }

    /// <summary>
    /// Each override calls its delegate only when one is set, and passes this component's
    /// GameObject rather than the event data.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null) onClick(gameObject);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (onDown != null) onDown(gameObject);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (onUp != null) onUp(gameObject);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (onExit != null) onExit(gameObject);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        if (onDeselect != null) onDeselect(gameObject);
    }
}
