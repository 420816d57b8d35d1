/*
 * A tutorial step that shows a staged match result: on entry it builds a winning record for the
 * local player and a losing one for an AI enemy from the inspector values, hands both to the
 * balance panel, and raises an event carrying the score, exp and gold gains. Before showing the
 * panel, onEnter fires events that switch drag mode off and add a canvas. onLeave hides the panel
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using KBEngine;

public class GuideBalance : GuideBase {

	public int score;
	public int exp;
	public int gold;
	public int tankID;
	public int aiTankID;
	private GameObject balanceObj;

	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Does nothing when the base UI has no BalancePanelCtrl, and in that case the gains event is
	/// not fired either. The panel object is deactivated before onBalanceResult is called with the
	/// result list and true.
	/// </summary>
	private void showBalance(List<object> result)
	{

		BalancePanelCtrl ctrl = UIManager.instance.getPanelInBase<BalancePanelCtrl>();
        if (ctrl != null)
        {
            balanceObj = ctrl.gameObject;
            balanceObj.SetActive(false);
            balanceObj.GetComponent<BalancePanelCtrl>().onBalanceResult(result, true);

			//设置增量
			KBEngine.Event.fireIn("addGuideBalance", score, exp, gold);
        } 
	}

	public override void onEnter()
	{
		base.onEnter();
		
		KBEngine.Event.fireOut("onRefreshDragMode", false);
		KBEngine.Event.fireOut("onAddCanvas");
		
		showGuideBalance();
	}
	
	public void showGuideBalance()
	{
		Dictionary<string, object> playProperty = new Dictionary<string, object>();
		// dbID 0 and level 1 are fixed; isWin 1 marks the player as winner and -1 marks the AI.
		playProperty["dbID"] = 0UL;
		playProperty["isWin"] = 1;
		playProperty["tankID"] = tankID;
		playProperty["score"] = score;
		playProperty["name"] = (string)KBEngineApp.app.player().getDefinedProperty("name");
		playProperty["level"] = 1;
		playProperty["deltaScore"] = score;
		playProperty["deltaExp"] = exp;
		playProperty["deltaCoins"] = gold;

		Dictionary<string, object> aiProperty = new Dictionary<string, object>();
		aiProperty["dbID"] = 0UL;
		aiProperty["isWin"] = -1;
		aiProperty["tankID"] = aiTankID;
		aiProperty["score"] = 0;
		string aiName = "Enemy";
		// zh_CN selects the Chinese enemy name; any other language, or no config, uses English.
		if(GlobalConfig.instance != null && GlobalConfig.instance.Language == LanguageType.zh_CN)
			aiName = "敌人";

		aiProperty["name"] = aiName;
		aiProperty["level"] = 1;
		aiProperty["deltaScore"] = 0;
		aiProperty["deltaExp"] = 0;
		aiProperty["deltaCoins"] = 0;
		
		List<object> result = new List<object>();
		// The player's record goes first and the AI's second in the list given to the panel.
		result.Add(playProperty);
		result.Add(aiProperty);

		showBalance(result);
	}

	public override void onLeave()
	{
		base.onLeave();
		
		if(balanceObj != null)
		{
			balanceObj.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
