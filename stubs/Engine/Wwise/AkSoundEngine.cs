// Stand-in for the Wwise sound engine (AkSoundEngine, AkEvent): events are printed, no sound.
using UnityEngine;

public static class AkSoundEngine
{
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Debug.Log("[wwise] " + eventName);
        return 1;
    }
    public static int Suspend() { return 1; }
    public static int WakeupFromSuspend() { return 1; }
}

public class AkEvent : MonoBehaviour
{
    public string eventName;
    public bool useOtherObject;
    public void HandleEvent(GameObject in_gameObject)
    {
        AkSoundEngine.PostEvent(eventName, useOtherObject && in_gameObject != null ? in_gameObject : gameObject);
    }
}
