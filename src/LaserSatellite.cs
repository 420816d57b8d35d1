/*
 * Draws a laser from an animated satellite to a target point with two LineRenderers that share the
 * same endpoints. Events registered in Awake drive it: "satellitePos" keeps moving the target
 * point until "bulletAdjustPos" fixes it and blocks later updates, and "destroyObj" removes the
 * object after a delay. adjustLine uses the transforms found in Start.
 */
using UnityEngine;
using System.Collections;

public class LaserSatellite : MonoBehaviour {

    LineRenderer line1;
    LineRenderer line2;
    Transform aniTrans;
    Vector3 startLiserPos;
    Vector3 endLiserPos;

    bool stopUpdate;

    void Awake()
    {

        KBEngine.Event.registerOut("destroyObj", this, "destroyObj");
        KBEngine.Event.registerOut("satellitePos", this, "satellitePos");
        KBEngine.Event.registerOut("bulletAdjustPos", this, "bulletAdjustPos");
    }
    // Use this for initialization
    void Start ()
	{
        // 获得刷新点
		line1 = transform.FindChild("explosion_20_line/line/line").GetComponent<LineRenderer>();
        line2 = transform.FindChild("explosion_20_line/line/line3").GetComponent<LineRenderer>();
        aniTrans = transform.FindChild("bullet_20_satellite_anim/bullet_20_satellite_anim");
	}

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    public void destroyObj()
    {
        StartCoroutine(delayDestroy());
    }

    IEnumerator delayDestroy()
    {
        // After "destroyObj" the effect stays visible for 0.7 seconds before the GameObject is
        // destroyed.
        yield return new WaitForSeconds(0.7f);
        Destroy(gameObject);
    }

    public void bulletAdjustPos(Vector3 pos)
    {
        // Latches the endpoint: once set, satellitePos returns early and only further
        // bulletAdjustPos calls can move the line.
        stopUpdate = true;

        adjustLine(pos);
    }

    void adjustLine(Vector3 pos)
    {
        startLiserPos = aniTrans.position;
        endLiserPos = pos;
        // The end point sits 0.2 below the given y. For example, a target at y = 3.0 is drawn at
        // 2.8.
        endLiserPos.y = endLiserPos.y - 0.2f;

        line1.SetPosition(0, startLiserPos);
        line1.SetPosition(1, endLiserPos);

        line2.SetPosition(0, startLiserPos);
        line2.SetPosition(1, endLiserPos);

    }

    // 卫星位置
    public void satellitePos(Vector3 pos)
    {
        if (stopUpdate)
        {
            return;
        }
        adjustLine(pos);
    }


    // Update is called once per frame
    void Update ()
	{

    }

}
