/*
 * Renders one seat card in a room. setSeatInfo stores a player id, a seat id and a roomPlayerData.
 * A positive id is a seated player, shown with name, tank model, state icon, score badge, camp and
 * owner mark; 0, -1 and -2 are empty, closed and invite-waiting seats that get only a background
 * sprite. Several sprites come from the RoomInfoPanelCtrl found through UIManager, so those stay
 * blank while that panel is absent. A pending invite on the seat runs a once-a-second countdown
 * coroutine alongside a three-stage Spine arrow animation, and both paths end in inviteEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

public class playerInfoItem : MonoBehaviour 
{
	/// <summary>
	/// These codes stand in curPlayerID when no player sits in the seat. Any value above zero is a
	/// real player id.
	/// </summary>
	private const int seatStateNull = 0;//无数据
	private const int seatStateClose = -1;//关闭
	private const int seatStateWaitFriend = -2;//等待邀请

	public Sprite spritePlayerNormal;
	public Sprite spritePlayerSelf;
	/// <summary>
	/// Indexed by camp minus one, so camp 1 uses spTeams[0]. A camp outside 1..Length leaves the
	/// camp sprite as it was.
	/// </summary>
	public Sprite[] spTeams = new Sprite[8];
	public Sprite spritePlayerWaitFriend;
	public GameObject randomTankObj;

	/// <summary>
	/// These five parts are shown only while a player occupies the seat.
	/// </summary>
	private GameObject[] objBG = new GameObject[5];
	private Transform tankTrans;
	private Image imgTank;
	private Image imgState;
	private Image imgScore;
	private Image imgCamp;
	private Image imgmaster;
	private GameObject inviteObj;
	private Text txtName;
	private Text txtCountDown;

	/// <summary>
	/// Set once Awake has cached the child controls. Until then setSeatInfo only stores its data,
	/// and Start does the first refresh.
	/// </summary>
	private bool bInitControl;
	private int curPlayerID;
	private int curSeatID;
	private roomPlayerData curData;
	void Awake()
	{
		initControl();
		bInitControl = true;
		// The card stays hidden until updateItemInfo first runs and activates it.
		this.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{
		updateItemInfo();
		checkItemBG();
		checkInviteState();
	}
	void initControl()
	{
		Transform bg = this.transform.FindChild("img_bg");
		objBG[0] = bg.FindChild("img_name_bg").gameObject;
		objBG[1] = bg.FindChild("img_tank_bg").gameObject;
		objBG[2] = bg.FindChild("img_camp_bg").gameObject;
		objBG[3] = bg.FindChild("img_score_bg").gameObject;
		objBG[4] = bg.FindChild("txt_name").gameObject;

		tankTrans = bg.FindChild("img_tank");
		imgTank = tankTrans.GetComponent<Image>();
		imgState = bg.FindChild("img_state").GetComponent<Image>();
		imgScore = bg.FindChild("img_score").GetComponent<Image>();
		imgCamp = bg.FindChild("img_camp").GetComponent<Image>();
		imgmaster = bg.FindChild("img_master").GetComponent<Image>();
		inviteObj = bg.FindChild("img_invite").gameObject;
		txtName = bg.FindChild("txt_name").GetComponent<Text>();
		txtCountDown = bg.FindChild("txt_countDown").GetComponent<Text>();
	}
	// Update is called once per frame
	void Update () 
	{
		
	}
	public void setSeatInfo(roomPlayerData data, int playerID, int seatID)
	{
		curPlayerID = playerID;
		curSeatID = seatID;
		curData = data;

		if(!bInitControl)
		{
			return;
		}

		updateItemInfo();
		checkItemBG();
		checkInviteState();
	}

	void updateItemInfo()
	{
		bool bHavePlayer = curPlayerID > 0;
		Sprite spriteBG = null;

		if(bHavePlayer)
		{//有玩家信息
			txtName.text = curData.name;
			updatePlayerAnim(curData.tankID);
			// The state sprite is reassigned only when its name differs from the current one.
			Sprite stateIcon = getStateIcon(curData.isReady, curData.state);
			if(stateIcon)
			{
				if(imgState.sprite == null || imgState.sprite.name != stateIcon.name)
				{
					imgState.sprite = stateIcon;
				}
			}
			imgState.gameObject.SetActive(stateIcon != null);

			// The score icon is requested only when the sprite name for this score differs from
			// the current one. It is set later through the callback.
			string stSpriteName = ResourceHelper.instance.getNameByScoreNum(curData.score);
			if(imgScore.sprite == null || imgScore.sprite.name != stSpriteName)
			{
				ResourceHelper.instance.getScoreIcon(curData.score, (Sprite arg)=>
				{
					imgScore.sprite = arg;
				});
			}

			int teamIndex = curData.camp-1;
			if(0 <= teamIndex && teamIndex < spTeams.Length && imgCamp.sprite != spTeams[teamIndex])
			{
				imgCamp.sprite = spTeams[teamIndex];
			}

			imgmaster.gameObject.SetActive(curData.id == RoomInfoMgr.Instance.curRoomInfo.ownerID);

			// The local player's own seat, where entity_id equals curPlayerID, gets
			// spritePlayerSelf.
			spriteBG = KBEngine.KBEngineApp.app.entity_id == curPlayerID? spritePlayerSelf : spritePlayerNormal;
		}
		else
		{//没有玩家信息
			imgState.gameObject.SetActive(false);
			imgmaster.gameObject.SetActive(false);
			txtName.text = string.Empty;
			while(imgTank.transform.childCount > 0)
			{
				GameObject.DestroyImmediate(imgTank.transform.GetChild(0).gameObject);
			}

			RoomInfoPanelCtrl roomInfoPanel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
			switch(curPlayerID)
			{
			case seatStateNull:
				if(roomInfoPanel != null)
				{
					spriteBG = roomInfoPanel.spritePlayerNull;
				}
				break;
			case seatStateClose:
				if(roomInfoPanel != null)
				{
					spriteBG = roomInfoPanel.spritePlayerDisable;
				}
				break;
			case seatStateWaitFriend:
				spriteBG = spritePlayerWaitFriend;
				break;
			}
		}

		this.transform.FindChild("img_bg").GetComponent<Image>().sprite = spriteBG;
		imgScore.gameObject.SetActive(bHavePlayer);
		imgCamp.gameObject.SetActive(bHavePlayer);
		// The countdown text shows only on a seat waiting for an invited friend.
		txtCountDown.gameObject.SetActive(curPlayerID == seatStateWaitFriend);
		foreach(GameObject item in objBG)
		{
			item.SetActive(bHavePlayer);
		}

		if(!this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Refreshes only the state icon and the background. Unlike updateItemInfo, it never assigns a
	/// null background, so an unresolved sprite keeps the old one.
	/// </summary>
	public void checkItemBG()
	{
		if(!bInitControl)
			return;

		bool bHavePlayer = curPlayerID > 0;
		Sprite spriteBG = null;

		if(bHavePlayer)
		{//有玩家信息
			Sprite stateIcon = getStateIcon(curData.isReady, curData.state);
			if(imgState != null)
			{
				if(stateIcon)
				{
					if(imgState.sprite == null || imgState.sprite.name != stateIcon.name)
					{
						imgState.sprite = stateIcon;
					}
				}
				imgState.gameObject.SetActive(stateIcon != null);
			}
			spriteBG = KBEngine.KBEngineApp.app.entity_id == curPlayerID? spritePlayerSelf : spritePlayerNormal;
		}
		else
		{//没有玩家信息
			RoomInfoPanelCtrl roomInfoPanel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
			switch(curPlayerID)
			{
			case seatStateNull:
				if(roomInfoPanel != null)
				{
					spriteBG = roomInfoPanel.spritePlayerNull;
				}
				break;
			case seatStateClose:
				if(roomInfoPanel != null)
				{
					spriteBG = roomInfoPanel.spritePlayerDisable;
				}
				break;
			case seatStateWaitFriend:
				spriteBG = spritePlayerWaitFriend;
				break;
			}
		}

		Image bgImg = this.transform.FindChild("img_bg").GetComponent<Image>();
		if(spriteBG != null && bgImg != null)
		{
			if(bgImg.sprite == null || bgImg.sprite.name != spriteBG.name)
			{
				bgImg.sprite = spriteBG;
			}
		}
	}

	void updatePlayerAnim(int tankID)
	{
		if(tankTrans == null)
		{
			return;
		}

		string animStr = null;
		if(tankID > 0)
		{
			Dictionary<int, object> tankDataDict = TableDataManager.instance.getTableData("TankDataInfoTable");
			if(tankDataDict.ContainsKey(tankID))
			{
				TankDataInfo tankInfo = (TankDataInfo)tankDataDict[tankID];
				animStr = tankInfo.tankAnimotion;
			}
		}
		else
		{
			// A tank id of zero or below shows a copy of the randomTankObj prefab instead of a
			// table entry.
			animStr = randomTankObj.name;
		}
		if(string.IsNullOrEmpty(animStr))
		{
			return;
		}
		// A child named like the wanted animation means the right model is already shown.
		if(tankTrans.FindChild(animStr) != null)
		{
			return;
		}

		while(tankTrans.childCount > 0)
		{
			GameObject.DestroyImmediate(tankTrans.GetChild(0).gameObject);
		}

		if(tankID <= 0)
		{
			// The random model is created synchronously and renamed so that the lookup above finds
			// it on the next refresh.
			GameObject go = GameObject.Instantiate(randomTankObj);
			go.transform.name = randomTankObj.name;
			go.transform.SetParent(tankTrans);
			go.transform.localPosition = new Vector3(0, -60, -0.01f);
			go.transform.localScale = Vector3.one * 0.9f;
			go.layer = LayerMask.NameToLayer("UI");
		}
		else
		{
			ResourceHelper.instance.getTankAnim(animStr, (go)=> {
				// Checked again inside the callback because another load for this seat may have
				// finished in the meantime, or the seat may hold another tank or none by now.
				if(tankTrans.FindChild(animStr) != null || curPlayerID <= 0 || curData.tankID != tankID)
				{
					GameObject.Destroy(go);
					return;
				}

				while(tankTrans.childCount > 0)
				{
					GameObject.DestroyImmediate(tankTrans.GetChild(0).gameObject);
				}
				go.transform.SetParent(tankTrans);
				go.transform.localPosition = new Vector3(0, -50, -0.01f);
				go.transform.localScale = new Vector3(0.4f, 0.4f, 1);
				go.layer = LayerMask.NameToLayer("UI");
			});
		}
	}
	/// <summary>
	/// 检查队员的离开队伍的倒计时
	/// </summary>
	private void checkInviteState()
	{
		List<roomInviteInfo> inviteList = RoomInfoMgr.Instance.inviteSeatInfo;
		// Looks for an invite entry whose seatPos matches this seat.
		bool bInvitePlayer = inviteList.Exists((roomInviteInfo invite)=>{return invite.seatPos == curSeatID; });
		if(!bInvitePlayer)
		{
			if(!inviteObj.activeInHierarchy)
			{
				return;
			}
			SkeletonGraphic spineGraphic = inviteObj.transform.FindChild("anim_invite").GetComponent<SkeletonGraphic>();
			if(spineGraphic != null && spineGraphic.AnimationState != null)
			{
				TrackEntry entry = spineGraphic.AnimationState.GetCurrent(0);
				// With no invite left but the arrow still playing, the arrow jumps to the closing
				// stage, whose completion ends the invite through completeSpineAnim.
				if(entry != null && entry.Animation.name != "time_arrow_3")
				{
					TrackEntry entryCur = spineGraphic.AnimationState.SetAnimation(0, "time_arrow_3", false);
					entryCur.Complete += new Spine.AnimationState.CompleteDelegate(completeSpineAnim);
				}
			}
		}
		else
		{
			// StartCoroutine fails on an inactive object, so the countdown only starts while the
			// card is shown. A refresh restarts it, so only one countdown runs.
			if(this.gameObject.activeInHierarchy)
			{
				StopAllCoroutines();
				StartCoroutine(startInviteCount());
			}
			// The marker and its first arrow stage start only when the marker is hidden, so later
			// refreshes do not restart the intro.
			if(!inviteObj.activeInHierarchy)
			{
				inviteObj.SetActive(true);
				SkeletonGraphic spineGraphic = inviteObj.transform.Find("anim_invite").GetComponent<SkeletonGraphic>();
				if(spineGraphic != null && spineGraphic.AnimationState != null)
				{
					TrackEntry entry = spineGraphic.AnimationState.SetAnimation(0, "time_arrow_1", false);
					entry.Complete += new Spine.AnimationState.CompleteDelegate(completeSpineAnim);
				}
			}
		}
	}

	/// <summary>
	/// Waits briefly, then calls updateInviteCount once a second until it returns false.
	/// </summary>
	IEnumerator startInviteCount()
	{
		yield return new WaitForSeconds(0.03f);
		while(true)
		{
			bool bWait = updateInviteCount();
			if(!bWait)
			{
				break;
			}
			yield return new WaitForSeconds(1);
		}
	}

	bool updateInviteCount()
	{
		List<roomInviteInfo> inviteList = RoomInfoMgr.Instance.inviteSeatInfo;
		roomInviteInfo inviteInfo = inviteList.Find(delegate(roomInviteInfo info){return info.seatPos == curSeatID;});
		bool bWait = false;
		uint serverTime;
		// An entry whose id is not above zero stops the countdown without changing the view.
		if(inviteInfo.id > 0)
		{
			serverTime = PlayerInfoMgr.Instance.ServerTime;
			// The invite lasts 20 seconds after inviteTime. For example, inviteTime 1000 and
			// server time 1005 show 15. seconds is used only after the check below because the
			// unsigned subtraction wraps once the invite has expired.
			uint seconds = inviteInfo.inviteTime+20 - serverTime;
			if(inviteInfo.inviteTime+20 > serverTime)
			{
				txtCountDown.text = LocalUtil.getText("Room.Countdown", seconds);
				bWait = true;
			}
			else
			{
				if(inviteObj.activeSelf)
				{
					SkeletonGraphic spineGraphic = inviteObj.transform.Find("anim_invite").GetComponent<SkeletonGraphic>();
					if(spineGraphic != null && spineGraphic.AnimationState != null)
					{
						TrackEntry entry = spineGraphic.AnimationState.GetCurrent(0);
						// If any stage other than time_arrow_3 is still playing, the arrow is
						// switched to time_arrow_3 and the method returns false here. inviteEnd
						// then runs from that entry's completion instead.
						if(entry != null && entry.Animation.name != "time_arrow_3")
						{
							TrackEntry entryCur = spineGraphic.AnimationState.SetAnimation(0, "time_arrow_3", false);
							entryCur.Complete += new Spine.AnimationState.CompleteDelegate(completeSpineAnim);
							return bWait;
						}
						spineGraphic.AnimationState.ClearTracks();
					}
				}

				inviteEnd();
			}
		}
		return bWait;
	}

	/// <summary>
	/// Chains the arrow stages. time_arrow_1 is followed by looping time_arrow_2 with EndTime 19,
	/// then time_arrow_3 with EndTime 2.5 × 0.2 = 0.5, and then the tracks are cleared and
	/// inviteEnd runs. Each new entry gets this handler again because Complete is attached per
	/// entry.
	/// </summary>
	void completeSpineAnim(Spine.AnimationState state, int index, int loopCount)
	{
		TrackEntry entry = state.GetCurrent(0);
		if(entry != null)
		{
			if(entry.Animation.name == "time_arrow_1")
			{
				TrackEntry entryCur = state.SetAnimation(0, "time_arrow_2", true);
				entryCur.EndTime = 19f;
				entryCur.lastTime = 19f;
				entryCur.Complete += new Spine.AnimationState.CompleteDelegate(completeSpineAnim);
			}
			else if(entry.Animation.name == "time_arrow_2")
			{
				TrackEntry entryCur = state.SetAnimation(0, "time_arrow_3", false);
				entryCur.EndTime = 2.5f*0.2f;
				entryCur.lastTime = 2.5f*0.2f;
				entryCur.Complete += new Spine.AnimationState.CompleteDelegate(completeSpineAnim);
			}
			else
			{
				state.ClearTracks();
				inviteEnd();
			}
		}
	}

	void inviteEnd()
	{
		inviteObj.SetActive(false);
		txtCountDown.gameObject.SetActive(false);

		Sprite spriteEmptySeat = null;
		RoomInfoPanelCtrl roomInfoPanel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
		if(roomInfoPanel != null)
		{
			spriteEmptySeat = roomInfoPanel.spritePlayerNull;
		}
		Image bgImg = this.transform.FindChild("img_bg").GetComponent<Image>();
		// The background is reset to the empty-seat sprite only while it still shows the waiting
		// sprite, compared by name. A seat that gained a player in the meantime keeps its sprite.
		if(bgImg != null && bgImg.sprite != null && bgImg.sprite.name == spritePlayerWaitFriend.name)
		{
			bgImg.sprite = spriteEmptySeat;
		}

		SkeletonGraphic spineGraphic = inviteObj.transform.Find("anim_invite").GetComponent<SkeletonGraphic>();
		if(spineGraphic != null && spineGraphic.AnimationState != null)
		{
			spineGraphic.AnimationState.ClearTracks();
		}
	}

	/// <summary>
	/// Game, watch and preparing states take precedence over readiness. Otherwise a ready player
	/// gets the ready icon and others get null, which hides imgState.
	/// </summary>
	Sprite getStateIcon(bool bReady, int state)
	{
		RoomInfoPanelCtrl roomInfoPanel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
		if(roomInfoPanel != null)
		{
			switch(state)
			{
			case (int)playerState.playerState_Game:
				return roomInfoPanel.spriteStateGameing;
			case (int)playerState.playerState_watch:
				return roomInfoPanel.spriteStateWatch;
			case (int)playerState.playerState_perparing:
				return roomInfoPanel.spriteStatePreparing;
			default:
				return bReady ? roomInfoPanel.spriteStateReady : null;
			}
		}
		return null;
	}
}
