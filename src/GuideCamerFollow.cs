/*
 * Guide step that, on entering, finds a scene object by name and makes the shared camera
 * controller follow it; leaving switches drag mode off and clears the follow target.
 */
using UnityEngine;

/// <summary>
/// 镜头跟随功能
/// </summary>
public class GuideCamerFollow : GuideBase
{
    public string followPerfabName;
    public float duration;


    void Start()
	{

    }
	public override void onEnter()
	{
        base.onEnter();
        guideCameraFollow();
	}

    public void guideCameraFollow()
    {
        GameObject go = GameObject.Find(followPerfabName);
        // With no object of that name, nothing changes and drag mode stays as it was.
        if (go == null)
        {
            return;
        }
        CameraController.instance.dragMode = true;
        CameraController.instance.follow(go.transform,duration);
    }

    public override void onLeave()
	{
        base.onLeave();
        CameraController.instance.dragMode = false;
        // Null with zero duration clears the target set on entry.
        CameraController.instance.follow(null, 0f);
    }

	// Update is called once per frame
	void Update()
	{
	}
}
