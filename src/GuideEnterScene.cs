/*
 * A guide step that records the scene to play and switches the game into the Gaming state.
 */
using UnityEngine;

public class GuideEnterScene : GuideBase
{	
    public string guideScene = null;

	void Start () 
	{
	
	}

    public override void onEnter()
    {
        base.onEnter();

        // The scene name is assigned before the state change is requested.
        GameStateManager.instance.guideSceneName = this.guideScene;
        GameStateManager.instance.changeState(GameState.Gaming);  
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
