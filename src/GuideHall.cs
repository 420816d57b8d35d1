/*
 * A guide step that passes its hall flags to GuideSectionManager and either refreshes the hall in
 * place or returns the game to the Start state.
 */
using UnityEngine;

public class GuideHall : GuideBase
{
    public bool normalHall = true;
    public bool showPracticeRoom = true;

	void Start () 
	{
	
	}

    public override void onEnter()
    {
        base.onEnter();

        GuideSectionManager.instance.normalHall = this.normalHall;
        GuideSectionManager.instance.showPracticeRoom = this.showPracticeRoom;
        // If the game is already in Start, no state change is made, and the hall control refresh
        // event fires only when normalHall is true. In any other state, the game switches to
        // Start.
        if (GameStateManager.instance.currentState == GameState.Start)
        {
            if (normalHall)
            {
                KBEngine.Event.fireOut("onRefreshHallCtrl", true);
            }           
        }
        else
        {
            GameStateManager.instance.changeState(GameState.Start);
        }
    }

    public override void onLeave()
    {
        base.onLeave();
    }	

	// Update is called once per frame
	void Update () 
	{
	
	}
}
