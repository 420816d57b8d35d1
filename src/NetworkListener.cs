/*
 * Polls Unity's internet reachability every five seconds in a coroutine and raises two events when
 * it changes. One event carries every change of connection kind; the other fires only when the
 * device goes from no connection to some connection, or back. Start calls begin, and begin stops
 * every coroutine on this component before starting a fresh poller, so calling it again restarts
 * polling rather than running two pollers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
public class NetworkListener : MonoBehaviour{
    public bool hasNetwork { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
    public event UnityAction<bool> networkStatusChanged;
    public event UnityAction<NetworkReachability> networkReachableChanged;
    // Use this for initialization
    void Start ()
    {
        begin();
    }

    IEnumerator listenning()
    {
        NetworkReachability lastType = Application.internetReachability;
        while (true)
        {
            if (lastType != Application.internetReachability)
            {
                if (null != networkReachableChanged)
                {
                    networkReachableChanged(Application.internetReachability);
                }
                // A move between two connected kinds, such as carrier data to local network,
                // raises only the reachability event; NotReachable to carrier raises both, with
                // true.
                if (lastType == NetworkReachability.NotReachable)
                {
                    if (null != networkStatusChanged)
                    {
                        networkStatusChanged(true);
                    }
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    if (null != networkStatusChanged)
                    {
                        networkStatusChanged(false);
                    }
                }
            }
            lastType = Application.internetReachability;
            yield return new WaitForSeconds(5.0f);
        }
    }
    public void stop()
    {
        StopAllCoroutines();
    }
    public void begin()
    {
        stop();
        StartCoroutine(listenning());
    }
}
