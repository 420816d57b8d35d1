// Stands in for the KBEngine client plug-in's MonoBehaviour: makes the KBEngineApp and runs it once a frame.
using KBEngine;
using UnityEngine;

public class KBEMain : MonoBehaviour
{
    public string ip = "127.0.0.1";
    public int port;
    /// <summary>Sends the player entity's position and direction when they change.</summary>
    public bool syncPlayer = true;
    // Set by the game; messages here are lines of any length.
    public uint SEND_BUFFER_MAX, RECV_BUFFER_MAX;

    void Awake()
    {
        new KBEngineApp(this);
    }

    void Update()
    {
        KBEngineApp.app.process();
        KBEngine.Event.processOut();
    }
}
