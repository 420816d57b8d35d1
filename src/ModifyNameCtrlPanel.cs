/*
 * Name-change panel: the ok button or key 1 validates the entered name and fires setName into
 * KBEngine. onSetNameRst handles the outcome, firing the guide event and resetting the rank panel
 * on success or alerting that the name is taken.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModifyNameCtrlPanel : MonoBehaviour 
{
	InputField	inputName;
	
	void Start () {
		inputName = transform.Find("bg/InputField").GetComponent<InputField>();
		transform.Find("bg/ok").GetComponent<Button>().onClick.AddListener(() => {onModifyNameClick(null);});
		KBEngine.Event.registerOut("onSetNameRst", this, "onSetNameRst");
	}

	void OnDestroy() {
		KBEngine.Event.deregisterOut(this);
	}

	/// <summary>
	/// Rejects empty names and names containing ':' or dirty words with an alert. A name equal to
	/// the player's current one counts as an immediate success without a request. The exception is
	/// a current name equal to the new-player default text, which is sent anyway.
	/// </summary>
	void onModifyNameClick(GameObject go)
	{
		string name = inputName.text;
		if(System.String.IsNullOrEmpty(name))
		{
			MsgboxManager.instance.setMsgboxInfo( LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Alert"), LocalUtil.getText("Common.EmptyName"), null, null);
			return;
		}
		else if (name.Contains(":") || ChatManager.instance.checkHasDirty(name))
		{
			MsgboxManager.instance.setMsgboxInfo( LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Alert"), LocalUtil.getText("Common.InputInvalidChar"), null, null);
			return;
		}
		else 
		{
			string oldName = string.Empty;
			// Without a player entity the name is sent without the unchanged-name check.
			if (KBEngine.KBEngineApp.app.player() != null)
			{
				oldName = (string)KBEngine.KBEngineApp.app.player().getDefinedProperty("name") ;
				if (oldName == name && oldName != LocalUtil.getText("Friend.NewPlayer"))
				{
					Debug.Log("名字一样");
					this.onSetNameRst(true);
					return;
				}
			}
		}
		KBEngine.Event.fireIn("setName", name);
	}
	
	/// <summary>
	/// Reached both from the KBEngine reply and directly when the name is unchanged.
	/// </summary>
	public void onSetNameRst(bool isSuccess)
	{
		if (isSuccess)
		{
			// 名字修改
			string guideEvent = "guide_event_modify_name_ok";
			GuideSectionManager.instance.fireOutGuideEvent(guideEvent);
			// Only a rank panel found in the base UI has its update time reset.
			RankPanelCtrl panel = UIManager.instance.getPanelInBase<RankPanelCtrl>();
			if (panel != null)
			{
				panel.resetUpdateTime();
			}
		}
		else 
		{
			// 重名			
			MsgboxManager.instance.setMsgboxInfo( LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Alert"), LocalUtil.getText("Common.NameExists"), null, null);
		}
	}

	void Update() {
		// Key 1 outside the input field sends the name as the ok button does, through its checks.
		if (Input.GetKeyDown(KeyCode.Alpha1) && !inputName.isFocused)
		{
			onModifyNameClick(null);
		}
	}
}
