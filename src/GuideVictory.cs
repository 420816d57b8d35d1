/*
 * Guide step that shows the guide round panel with all three turn-begin tips hidden and either the
 * success or the failure banner. It posts the matching Wwise music event on this object. Leaving
 * the step hides the panel.
 */
using UnityEngine;

public class GuideVictory : GuideBase 
{
	public bool victory = true;
	GameObject roundObj = null;
	GameObject myselfTurnTip ;
	GameObject teachTurnTip;
	GameObject enemyTurnTip;
	GameObject turnEndSucceed;
	GameObject turnEndFailed;


	// Use this for initialization
	void Start () {
		
	}
	
	public override void onEnter () {
		base.onEnter();
		
		
		Transform baseUIRoot = UIManager.instance.getBaseUIRoot();
		// Requires GuideRoundPanel and each child path below under the base UI root; a missing one
		// throws when its gameObject is read.
		roundObj = baseUIRoot.Find("GuideRoundPanel").gameObject;
		roundObj.SetActive(true);
		myselfTurnTip = roundObj.transform.Find("turn_begin/myself").gameObject;
		myselfTurnTip.SetActive(false);
		teachTurnTip = roundObj.transform.Find("turn_begin/teach").gameObject;
		teachTurnTip.SetActive(false);
		enemyTurnTip = roundObj.transform.Find("turn_begin/enemy").gameObject;
		enemyTurnTip.SetActive(false);
		
		turnEndSucceed = roundObj.transform.Find("turn_end_succeed").gameObject;
		turnEndFailed = roundObj.transform.Find("turn_end_failed").gameObject;
		
		if(victory)
		{
			turnEndSucceed.SetActive(true);
			turnEndFailed.SetActive(false);
			AkSoundEngine.PostEvent ("Music_Victory", this.gameObject);
		}
		else
		{
			turnEndSucceed.SetActive(false);
			turnEndFailed.SetActive(true);
			AkSoundEngine.PostEvent ("Music_Defeat", this.gameObject);
		}
		
	}
	
	public override void onLeave()
	{
		base.onLeave();
		
		// The Unity bool test is false both before any onEnter and after the panel is destroyed.
		if(roundObj)
		{
			roundObj.SetActive(false);
		}
	}
}
