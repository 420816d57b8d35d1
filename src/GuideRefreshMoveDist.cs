/*
 * Guide step that on entering sets the main role's Movable.leftMoveDist to totalMove, doing
 * nothing when there is no main role or it has no Movable.
 */
using UnityEngine;

/*
 * 改变移动总距离
 */

public class GuideRefreshMoveDist : GuideBase {

    public float totalMove = 1f;
	// Use this for initialization
	void Start () {
		
	}

    public override void onEnter()
    {
        base.onEnter();

        GameObject mainRole = RoomManager.instance.getMainRole();
        if (mainRole == null)
            return;

        Movable move = mainRole.GetComponent<Movable>();
        if (move == null)
            return;

        move.leftMoveDist = totalMove;

    }

    public override void onLeave()
    {
        base.onLeave();
    }

    // Update is called once per frame
    void Update () {
		
	}
}
