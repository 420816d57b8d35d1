/*
 * Drives the room lobby panel and its tank-selection view. Awake loads localized seat and state
 * sprites, finds child controls by path, wires their buttons and registers for KBEngine events
 * that trigger refreshes. updateRoomInfo is the central refresh: it reads seats, players and
 * settings from RoomInfoMgr, then redraws seat items, the owner-only setting buttons and the ready
 * button. Clicking your own seat opens the tank view, where selectTankID and selectCamp are edited
 * locally and sent only when bt_ok confirms a change. An AI-guide tip is scheduled 15 seconds
 * after a refresh while the owner is alone in the room and the player's userconfig lacks the
 * AIGuide key. Room-setting changes are requested with Event.fireIn rather than applied here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using LitJson;
using StarForce;
using UnityEngine;
using UnityEngine.UI;
using Event = KBEngine.Event;

/// <summary>
/// Needs a fixed child hierarchy (bg_room_pew, select_tank, MaskBG and their named children).
/// initControl and initSelectTankControl look these up by path and call .gameObject or GetComponent
/// on the result, so a renamed child throws during Awake.
/// </summary>
public class RoomInfoPanelCtrl : MonoBehaviour
{
	/// <summary>
	/// Instantiated only when RoomInfoMgr lists more seats than player_list has children; if it is
	/// null those extra seats are skipped.
	/// </summary>
	public GameObject playerInfoItemPrefab;
	public GameObject playerSelectPrefab;
	[HideInInspector]
	public GameObject shopPanelPrefab;
	public GameObject selectScorePrefab;
	public GameObject delpwdPrefab;
	/// <summary>
	/// These seat and state sprites keep their inspector values unless loadLocalImage finds a
	/// localized image name. Each completed load re-runs checkItemBG on every seat item.
	/// </summary>
	[HideInInspector]
	public Sprite spritePlayerNull;
	[HideInInspector]
	public Sprite spritePlayerDisable;
	[HideInInspector]
	public Sprite spriteStateReady;
	[HideInInspector]
	public Sprite spriteStateGameing;
	[HideInInspector]
	public Sprite spriteStateWatch;
	[HideInInspector]
	public Sprite spriteStatePreparing;

	/// <summary>
	/// Each Enable/Disable pair is picked by updateRoomOther: the Enable sprite when the local
	/// entity owns the room, the Disable sprite otherwise.
	/// </summary>
	public Sprite spriteSpeedEnable;
	public Sprite spriteSpeedDisable;
	public Sprite spriteItemEnable;
	public Sprite spriteItemDisable;
	public Sprite spritePwdEnable;
	public Sprite spritePwdDisable;
	public Sprite spriteScoreEnable;
	public Sprite spriteScoreDisable;
	public Sprite spriteMapEnable;
	public Sprite spriteMapDisable;
	
	/// <summary>
	/// spriteRandomMap is the map icon shown when sceneID is 0. spriteRandomName's name is the
	/// fallback tank-name image in updateTankAttr when the selected id has no row in the buy table.
	/// </summary>
	private Sprite spriteRandomMap;
	private Sprite spriteRandomName;
	/// <summary>
	/// Cloned into the preview for tank id 0. Its name becomes the child's name, which
	/// updateTankAnimotion uses to detect that the preview is already showing.
	/// </summary>
	public GameObject randomTankObj;
	
	//控制面板
	private const int seatStateNull = 0;
	/// <summary>
	/// Seat values in RoomInfoMgr.roomSeats: a positive value is a player entity id, 0 an open
	/// empty seat, -1 a closed seat, -2 a seat that onBtnClickPlayer ignores.
	/// </summary>
	private const int seatStateClose = -1;
	private const int seatStateWaitFriend = -2;
	private GameObject playerListObj;
	private GameObject tankListObj;
	private GameObject selectedMapObj;
	private GameObject scoreObj;
	private GameObject gameSpeedObj;
	private GameObject itemSwitchObj;
	private GameObject passwordObj;
	private Text txtRoomID;
	private Text txtRoomName;
	/// <summary>
	/// initSelectTankControl looks up tankTypeMax + 1 slots, tank_item0 to tank_item12. Slot 0 is
	/// the random-tank entry and slots 1 to 12 are filled in group order by updateTankInfo.
	/// </summary>
	private uint tankTypeMax = 12; // 坦克类型个数
	List<GameObject> tankObjList = new List<GameObject>();
	List<GameObject> campObjList = new List<GameObject>();
	List<GameObject> itemObjList = new List<GameObject>();
	/// <summary>
	/// tankID and camp are the server's current values from RoomInfoMgr.getTankID. selectTankID and
	/// selectCamp are the pending picks in the tank view, copied from them when the view opens.
	/// </summary>
	private int tankID;
	private int camp;
	private int selectTankID;
	private int selectCamp;
	private ChatCtrlBase chatCtrl;
	/// <summary>
	/// Once onGameReady sets this, updateRoomInfo returns at once, so room events no longer redraw
	/// the panel.
	/// </summary>
	private bool bEnterGame = false;
	/// <summary>
	/// Time.time stamps for throttling: an empty or closed seat can be toggled at most once per 0.5
	/// s, and a tank picked at most once per 0.3 s.
	/// </summary>
	private double opNullSeatTime = 0;
	private double selectTankTime = 0;
	/// <summary>
	/// Maps each owned tank's DB id to its tank type id. updateOwnerTank rebuilds it from the
	/// player entity. It decides which icons are greyed, whether the lock and OK button show, and
	/// which DB id is sent on confirm.
	/// </summary>
	private Dictionary<ulong, int> ownerTankDict = new Dictionary<ulong, int>();
	private Transform roomTrans;

	private FriendPanelCtrl friendPanelCtrl;

	private Button readyBtn;
	private Text readtBtnText;

	/// <summary>
	/// Key in the player's userconfig JSON; if it is present, enableShowAIGuide returns false and
	/// the AI tip never shows.
	/// </summary>
	private const string aiGuidekey = "AIGuide";
	
	/// <summary>
	/// Awake runs before the first OnEnable, so tankListObj is already set here. Re-enabling chat
	/// and refreshing keeps the panel current after it was hidden while room events arrived.
	/// </summary>
	private void OnEnable()
	{
		if (chatCtrl) chatCtrl.enabled = true;
		updateRoomInfo();
		if(tankListObj.activeSelf)
		{
			updateTankInfo();
		}
		delayShowAIGuideTip();
	}
	

	/// <summary>
	/// aiGuideTip and aiGuideArrow are created by asynchronous loads and may still be null. maskBG
	/// is the MaskBG child that temporarily holds the ready button so the button sits above the
	/// mask.
	/// </summary>
	private GameObject aiGuideTip;
	private GameObject aiGuideArrow;
	private GameObject maskBG;
	/// <summary>
	/// Run by name through Invoke 15 s after delayShowAIGuideTip. Both conditions are checked again
	/// because players may have joined during the wait. Moving the mask to the tip root with the
	/// ready button under it keeps only that button clickable above the mask.
	/// </summary>
	private void showAIGuideTip()
	{
		if(!enableShowAIGuide()) return;
		if(!enableShowTip()) return;

		readyBtn.transform.SetParent(maskBG.transform);
		maskBG.transform.SetParent(UIManager.instance.getTipUIRoot());
		maskBG.gameObject.SetActive(true);

		string url;
		switch (GlobalConfig.instance.Language)
        {
            case LanguageType.en_US:
				url = "Main/Guide_TextPanel_EN";
            	break;
            case LanguageType.zh_CN:
				url = "Main/Guide_TextPanel_CN";
            	break;
            default:
            	return;
        }

        // Each load callback re-checks enableShowTip, because the room can change before the asset
        // arrives. If it fails, the new object is destroyed instead of shown.
        ResourceLoader.loadUIResource(url, (GameObject go) =>{
			if(!go) return;
			if (!enableShowTip())
			{
				Destroy(go);
				return;
			}
			aiGuideTip  = go;
			go.transform.SetParent(UIManager.instance.getTipUIRoot());
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector2(347,-120);
			var txt = TransformUtil.findChild<Text>(go.transform,"infoTips");
			txt.text = LocalUtil.getText("Room.AIGuideTip");
			go.gameObject.SetActive(true);
		});

		ResourceLoader.loadResource("Prefabs/Guide/Guide_arrow_1.prefab",typeof(GameObject),(object go) =>{
			if(go == null) return;
			if(!enableShowTip())
			{
				Destroy(go as GameObject);
				return;
			}
			aiGuideArrow  = go as GameObject;
			aiGuideArrow.transform.SetParent(UIManager.instance.getTipUIRoot());
			aiGuideArrow.transform.localScale = Vector3.one;
			// Uses world position, so the arrow lands on the ready button even though the two have
			// different parents.
			aiGuideArrow.transform.position = this.readyBtn.transform.position;
		});

		// Fires the completion event as soon as the loads are started, not when they finish, so
		// the tip is recorded as shown even if it is then dismissed.
		aiGuideTipComplete();
	}	
	/// <summary>
	/// Returns the ready button to roomTrans and removes the tip and arrow, but keeps maskBG
	/// itself, unlike destroyAIGuideTip. A pending Invoke is cancelled only while enableShowAIGuide
	/// still holds.
	/// </summary>
	public void cancelShowAIGuideTip()
	{
		if(maskBG)
		{
			this.readyBtn.transform.SetParent(this.roomTrans);
		}
		if(aiGuideTip)
		{
			Destroy(aiGuideTip);
		}
		if(aiGuideArrow)
		{
			Destroy(aiGuideArrow);
		}
		if(!enableShowAIGuide()) return;
		if(!this.IsInvoking("showAIGuideTip")) return;
		this.CancelInvoke("showAIGuideTip");
	}
	
	/// <summary>
	/// Cancelling first means every refresh restarts the 15 s countdown instead of stacking several
	/// pending Invokes.
	/// </summary>
	public void delayShowAIGuideTip()
    {
		if(!enableShowAIGuide()) return;
		cancelShowAIGuideTip();
		if(!enableShowTip()) return;
		Invoke("showAIGuideTip",15);
	}

	/// <summary>
	/// Returns false when the panel is inactive, the tank view is open, RoomManager is missing,
	/// guide mode is on, there is no player entity, or the userconfig JSON already holds
	/// aiGuidekey. The userconfig string is parsed again on each call.
	/// </summary>
	bool enableShowAIGuide()
	{
		if(!gameObject.activeInHierarchy) return false;
		if(isSelectTank()) return false;
		if(RoomManager.instance == null) return false;
		if(RoomManager.instance.isGuideMode()) return false;
		if(KBEngineApp.app.player() == null) return false;

		string userConfig = (string)KBEngineApp.app.player().getDefinedProperty("userconfig");
		var jsonData = JsonMapper.ToObject(userConfig);
		if(jsonData.ContainsKey(aiGuidekey))
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// True only when the local entity owns the room and is its sole player.
	/// </summary>
	bool enableShowTip()
	{
		return RoomInfoMgr.Instance.isMyRoom()	
			&& RoomInfoMgr.Instance.roomPlayerList.Count == 1;
	}

	/// <summary>
	/// Sprite loads start before controls are found. Their callbacks only reach playerListObj
	/// through a null check, so an early completion is harmless. The strings passed to registerOut
	/// must match these method names. OnDestroy removes all three registrations.
	/// </summary>
	void Awake()
	{
		loadLocalImage();
		initControl();

		this.tankListObj.SetActive(true);this.tankListObj.SetActive(false);//防止 Find 接口不能找到
		Event.registerOut ("onGameReady", this, "onGameReady");
		Event.registerOut ("eventPackChange", this, "onPackChange");
		Event.registerOut("eventRefreshTableInfo",this,"updateRoomInfo");
	}

	// 读取座位等状态背景
	void loadLocalImage()
	{
		// Each localized image name comes from LocalImgUtil; an empty name keeps the inspector
		// sprite. The loads are asynchronous, so every callback reapplies the seat backgrounds
		// whenever it arrives.
		string imageName = LocalImgUtil.getText("Room.seatNull");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spritePlayerNull = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.seatDisable");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spritePlayerDisable = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.stateReady");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spriteStateReady = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.stateGameing");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spriteStateGameing = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.stateWatch");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spriteStateWatch = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.statePrepar");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),go =>
			{
				this.spriteStatePreparing = go as Sprite;
				this.updateLoadSeatBG();
			});
		}

		imageName = LocalImgUtil.getText("Room.randomMap");
		if(!string.IsNullOrEmpty(imageName))
		{
			// When this load arrives late, the map icon is set here directly, because
			// updateRoomOther may already have run while spriteRandomMap was still null.
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),(object go) =>
			{
				spriteRandomMap = go as Sprite;
				Transform trans = transform.Find("bg_room_pew/bt_map_item/img_mapicon");
				if (trans != null)
				{
					var image = trans.GetComponent<Image>();
					if (image != null)
					{
						if (image.sprite == null || image.sprite.name != spriteRandomMap.name)
						{
							image.sprite = spriteRandomMap;
						}
					}
				}
			});
		}
		
		imageName = LocalImgUtil.getText("Room.randomName");
		if(!string.IsNullOrEmpty(imageName))
		{
			ResourceLoader.loadResource("Art/UI/"+imageName+".png",typeof(Sprite),(object go) =>
			{
				spriteRandomName = go as Sprite;
			});
		}
	}

	private void initControl()
	{
		// Finds every control once. All later methods use these cached references instead of
		// searching again.
		chatCtrl = GetComponentInChildren<ChatCtrlBase>();
		roomTrans = transform.Find("bg_room_pew");
		txtRoomID = roomTrans.Find("txt_roomID").GetComponent<Text>();
		txtRoomName = roomTrans.Find("bg_room_name/txt_roomname").GetComponent<Text>();
		
		selectedMapObj = roomTrans.Find("bt_map_item").gameObject;
		gameSpeedObj = roomTrans.Find("bt_game_speed").gameObject;
		scoreObj = roomTrans.Find("bt_score").gameObject;
		itemSwitchObj = roomTrans.Find("bt_itemswitch").gameObject;
		passwordObj = roomTrans.Find("bt_modifypwd").gameObject;
		playerListObj = roomTrans.Find("player_list").gameObject;
		tankListObj = transform.Find("select_tank").gameObject;

		selectedMapObj.transform.GetComponent<Button>().onClick.AddListener(onBtnSelectMap);
		gameSpeedObj.transform.GetComponent<Button>().onClick.AddListener(onBtnGameSpeed);
		scoreObj.transform.GetComponent<Button>().onClick.AddListener(onBtnSelectScore);
		roomTrans.Find("bt_inviteFriend").GetComponent<Button>().onClick.AddListener(onBtnInviteFriend);
		itemSwitchObj.transform.GetComponent<Button>().onClick.AddListener(onBtnSwitchItem);
		passwordObj.transform.GetComponent<Button>().onClick.AddListener(onBtnModifyPwd);

		initSelectTankControl();
		
		readyBtn = TransformUtil.findChild<Button>(roomTrans,"bt_ready");
		// The ready button has four paths. In guide mode it fires the guide event and loads. While
		// a game runs it watches. When the owner is alone it asks to train against AI. Otherwise
		// it toggles the local ready flag. The owner also takes the toggle path when others are
		// present, although updateReadyBtn labels the button Start.
		readyBtn.onClick.AddListener(() =>
		{
			var room = RoomInfoMgr.Instance.curRoomInfo;
			if(RoomManager.instance.isGuideMode())
			{
				GuideSectionManager.instance.fireOutGuideEvent("guide_event_ready_to_enter_scene");
				PlayerInfoMgr.Instance.playerEnterType = PlayerEnterGaming.PlayerEnterGaming_guide;
				GameStateManager.instance.showLoadingPanel();
				return;
			}
			else if(room.state == (int)roomState.roomState_Game)
			{
				Event.fireIn("watchBattle");
				PlayerInfoMgr.Instance.playerEnterType = PlayerEnterGaming.PlayerEnterGaming_watch;
				GameStateManager.instance.showLoadingPanel();
				return ;
			}
			List<roomPlayerData> listPlayer = RoomInfoMgr.Instance.roomPlayerList;
			if(RoomInfoMgr.Instance.isMyRoom() && listPlayer.Count == 1)
			{
				// Clicking ready while the owner is alone marks the tip done and removes it before
				// the confirmation box opens.
				aiGuideTipComplete();
				destroyAIGuideTip();
				MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.YesOrNo"), LocalUtil.getText("Room.TrainingTitle")
                        , LocalUtil.getText("Room.TrainingContent"), () =>
                        {
                            Event.fireIn("inviteAIPlayerBattle");
							GameStateManager.instance.showLoadingPanel();
                        },null);
			}
			else
			{
				// The new state is the inverse of the one in roomPlayerList. For example, if my
				// entry has isReady true, this sends changeReady with false.
				var isReady = listPlayer.Any(a => a.id == KBEngineApp.app.entity_id && a.isReady);
				Event.fireIn ("changeReady",!isReady);
			}
			// Set on both non-returning paths, before the training message box is answered.
			PlayerInfoMgr.Instance.playerEnterType = PlayerEnterGaming.PlayerEnterGaming_play;
		});
		readtBtnText = TransformUtil.findChild<Text>(readyBtn.transform,"Text");

		roomTrans.Find("bt_close").gameObject.GetComponent<Button>().onClick.AddListener(onPlayerQuit);
		maskBG = transform.Find("MaskBG").gameObject;
		// Tapping anywhere on the mask dismisses the AI tip and puts the ready button back.
		EventTriggerListener.Get(maskBG).onClick +=(go) =>
        {
            destroyAIGuideTip();
        };
	}

	void aiGuideTipComplete()
	{
		// Fires aiGuidekey with value 1 through the userconfig event; enableShowAIGuide only
		// checks that the key is present.
		Event.fireIn("userconfig",aiGuidekey,1u);
	}
	/// <summary>
	/// Destroys maskBG along with the tip and arrow, after first moving the ready button back to
	/// roomTrans so it survives.
	/// </summary>
	void destroyAIGuideTip()
	{
		if(maskBG != null)
		{
			this.readyBtn.transform.SetParent(this.roomTrans);
			Destroy(maskBG);
		}
		if(aiGuideTip)
		{
			Destroy(aiGuideTip);
		}
		if(aiGuideArrow)
		{
			Destroy(aiGuideArrow);
		}
	}
	private void initSelectTankControl()
	{
		// Looks up tank_item0 to tank_item12, then img_camp0 to img_camp7 and four item slots.
		// campItemObj is declared inside the loop, so each camp listener captures its own object.
		for (int i=0;i<tankTypeMax + 1;i++)
		{
			GameObject tankItemObj = transform.Find("select_tank/tank_item"+i).gameObject;
			tankObjList.Add(tankItemObj);
		}
		for (int i=0;i<8;i++)
		{
			GameObject campItemObj = transform.Find("select_tank/img_camp" + i).gameObject;
			campItemObj.transform.GetComponent<Button>().onClick.AddListener(()=>onSelectCamp(campItemObj));
			campObjList.Add(campItemObj);
		}
		for (int i=0;i<4;i++)
		{
			GameObject itemObj = transform.Find("select_tank/bt_store/img_item" + i).gameObject;
			itemObjList.Add(itemObj);
		}
		transform.Find("select_tank/bt_ok").GetComponent<Button>().onClick.AddListener(onSelectTankFinish);
		transform.Find("select_tank/bt_store").GetComponent<Button>().onClick.AddListener(onBtnStore);
	}

	void OnDestroy()
	{
		// Removes every Event registration for this object, so destroyed panels receive no more
		// callbacks.
		Event.deregisterOut (this);
	}

	public void onGameReady()
	{
		// Stops any pending updateByPackChange coroutine and blocks later updateRoomInfo calls
		// while the game loads.
		bEnterGame = true;
		StopAllCoroutines();
		MainPanelCtrl mainPC = UIManager.instance.getPanelInMain<MainPanelCtrl>();
		if(mainPC != null)
		{
			mainPC.onGameReady();
		}
	}
	// 进入房间
	public void onEnterRoom()
	{
		// Shows the room view and chat and hides the tank view, without touching pending tank or
		// camp picks.
		if (this.roomTrans != null)
		{
			this.roomTrans.gameObject.SetActive(true);
			if (chatCtrl != null)
			{
				chatCtrl.gameObject.SetActive(true);
			}
		}
		if (this.tankListObj != null) {
			this.tankListObj.gameObject.SetActive(false);
		}
	}
	// 离开房间
	public void onLeaveRoom()
	{
		// Hides the seat-player popup if one exists, so it does not stay open over another room.
		SelectSeatPlayerCtrl selectSeatPC = UIManager.instance.getPanelInTip<SelectSeatPlayerCtrl>();
		if(selectSeatPC != null)
		{
			selectSeatPC.gameObject.SetActive(false);
		}
	}

	bool amIMaster()
	{
		// Compares the room owner id with the local KBEngine entity id.
		if(RoomInfoMgr.Instance.curRoomInfo.ownerID == KBEngineApp.app.entity_id)
		{
			return true;
		}
		return false;
	}
	public bool isSelectTank()
	{
		// The tank view is open exactly when select_tank is active; enableShowAIGuide uses this to
		// suppress the tip.
		return tankListObj.activeSelf;
	}
	// 刷新面板
	public void updateRoomInfo()
	{
		// Returns early while entering the game, while hidden, before Awake has found controls, or
		// when RoomInfoMgr is missing. OnEnable calls this again, so updates missed while hidden
		// are caught up.
		if (bEnterGame)
		{
			return;
		}
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		if (playerListObj == null)
		{
			return;
		}
		if (RoomInfoMgr.Instance == null)
		{
			return;
		}
		// Re-reads the server's tank and camp. onWillSelectTank copies these into the pending
		// selection when the tank view opens.
		RoomInfoMgr.Instance.getTankID(out tankID,out camp);
		// Cancels a pending updateByPackChange; a full refresh follows right after.
		StopAllCoroutines();
		updateRoomPlayer();
		updateRoomOther();
		updateFriendPanel();
		// Fired only after seats, settings and friend list are redrawn.
		Event.fireOut("updatePanelInfoComplete","updatePlayer");

		if(!RoomManager.instance.isGuideMode())
		{
			if(enableShowTip())
			{
				delayShowAIGuideTip();
			}
			else
			{
				cancelShowAIGuideTip();
				// When the tip no longer applies, for example because someone joined, the mask and
				// any open message box are closed as well.
				if(maskBG!= null && maskBG.activeInHierarchy)
				{
					Destroy(maskBG);
				}
				if(MsgboxManager.instance != null)
				{
					MsgboxManager.instance.closeMsgBox();
				}
			}
		}
	}

	void updateFriendPanel()
	{
		// The friend panel is found once and cached. The invite list refreshes only while that
		// panel is visible.
		if(friendPanelCtrl == null)
		{
			friendPanelCtrl = UIManager.instance.getPanelInTip<FriendPanelCtrl>();
			if(friendPanelCtrl == null)
			return;
		}
		if(!friendPanelCtrl.gameObject.activeInHierarchy)
		return;

		friendPanelCtrl.updateFriendListForInvite();
	}
	
	// 更新此桌子的玩家信息
	private void updateRoomPlayer()
	{
		// Seat index i maps to child i of player_list. Existing children are reused and missing
		// ones are cloned from the prefab. Children beyond the seat count are left as they are.
		List<int> listRoomSeat = RoomInfoMgr.Instance.roomSeats;
		int roomSeatSize = listRoomSeat.Count;
		for (int i = 0; i < roomSeatSize; i++)
		{
			int roomSeat = listRoomSeat[i];
			var roomPlayer = RoomInfoMgr.Instance.getRoomPlayerData(roomSeat);
			Transform trans = null;
			if (i < playerListObj.transform.childCount)
			{
				trans = playerListObj.transform.GetChild(i);
			}
			else{
				if (playerInfoItemPrefab == null)
				{
					continue;
				}
				trans = Object.Instantiate(playerInfoItemPrefab).transform;
				trans.SetParent(playerListObj.transform);
				trans.name = playerInfoItemPrefab.name + i;
				trans.localScale = Vector3.one;
			}
			Button btn = trans.transform.FindChild("img_bg").GetComponent<Button>();
			// Listeners are cleared before re-adding because this runs on every refresh; without
			// that, one click would fire once for each past refresh.
			btn.onClick.RemoveAllListeners();
			// Copies i because every closure would share the for-loop variable and see its final
			// value, roomSeatSize.
			int roomIndex = i;
			btn.onClick.AddListener(() => onBtnClickPlayer(roomIndex, roomSeat));
			trans.GetComponent<playerInfoItem>().setSeatInfo(roomPlayer, roomSeat, roomIndex);
		}
		SelectSeatPlayerCtrl selectSeatPC = UIManager.instance.getPanelInTip<SelectSeatPlayerCtrl>();
		if(selectSeatPC != null && selectSeatPC.gameObject.activeSelf)
		{
			selectSeatPC.checkPlayerInfo();
		}
		if (RoomManager.instance.isGuideMode())
		{
			guideJoinRoom();
		}
	}

	private void updateLoadSeatBG()
	{
		if(playerListObj == null) return;
		// Asks each seat item to reapply its background after a sprite load finishes.
		for(int i = 0;i < playerListObj.transform.childCount;i++)
		{
			playerInfoItem item = playerListObj.transform.GetChild(i).GetComponent<playerInfoItem>();
			if(item != null)
			{
				item.checkItemBG();
			}
		}
	}

	private void guideJoinRoom()
	{
		GuideSectionManager.instance.fireOutGuideEvent("guide_event_join_room");
	}

	//刷新其它信息
	private void updateRoomOther()
	{
		if (txtRoomID == null)
		{
			return;
		}
		roomInfoData roominfo = RoomInfoMgr.Instance.curRoomInfo;
		int myid = KBEngineApp.app.entity_id;
		// Ownership decides both the sprites chosen below and whether the setting buttons respond
		// at all.
		bool isOwner = myid == roominfo.ownerID;

		txtRoomID.text = roominfo.roomID.ToString();
		txtRoomName.text = roominfo.name;

		Image img = null;

		// Inside this branch needPwd is positive. Non-owners therefore see Room.HasPassword with
		// the disabled sprite, and the owner sees Room.RemovePassword with the enabled sprite. The
		// button is hidden when the room has no password.
		if (roominfo.needPwd > 0)
		{
			Sprite sprite = spritePwdDisable;
			string pwdText = LocalUtil.getText(roominfo.needPwd > 0 ? "Room.HasPassword" : "Room.NoPassword");
			if (isOwner)
			{
				sprite = roominfo.needPwd > 0 ? spritePwdEnable : spritePwdDisable;
				pwdText = LocalUtil.getText(roominfo.needPwd > 0 ? "Room.RemovePassword" : "Room.NoPassword");
			}
			img = passwordObj.transform.GetComponent<Image>();
			// Comparing names avoids reassigning the same sprite on every refresh.
			if (img.sprite == null || img.sprite.name != sprite.name)
			{
				img.sprite = sprite;
			}
			passwordObj.transform.Find("Text").GetComponent<Text>().text = pwdText;
		}
		passwordObj.SetActive(roominfo.needPwd > 0);

		// The low and high score icons load asynchronously. The delegate variable is reused, but
		// each call gets the delegate that was current when it was made.
		System.Action<Sprite> downloadSpriteImg = sp =>
		{
			scoreObj.transform.FindChild("img_low").GetComponent<Image>().sprite = sp;
		};
		ResourceHelper.instance.getScoreIcon(roominfo.scoreLow, downloadSpriteImg);

		downloadSpriteImg = sp =>
		{
			scoreObj.transform.FindChild("img_high").GetComponent<Image>().sprite = sp;
		};
		ResourceHelper.instance.getScoreIcon(roominfo.scoreHigh, downloadSpriteImg);

		// 当前设置(筹码[积分])
		img = scoreObj.transform.GetComponent<Image>();
		Sprite s = isOwner ? spriteScoreEnable : spriteScoreDisable;
		if (img.sprite == null || img.sprite.name != s.name)
		{
			img.sprite = s;
		}

		// 地图
		Image imgMap = selectedMapObj.transform.Find("img_mapicon").GetComponent<Image>();
		if (roominfo.sceneID == 0) // 随机地图时设置成该问号图片
		{
			imgMap.sprite = spriteRandomMap;
		}
		else
		{
			// The scene icon arrives asynchronously, so a quick change of map can briefly show the
			// previous icon.
			ResourceHelper.instance.getSceneIcon(roominfo.sceneID, sp =>
			{
				imgMap.sprite = sp;
			});
		}
		selectedMapObj.transform.Find("txt_mapname").GetComponent<Text>().text = ResourceHelper.instance.getSceneName(roominfo.sceneID);
		img = selectedMapObj.transform.GetComponent<Image>();
		s = isOwner ? spriteMapEnable : spriteMapDisable;
		if (img.sprite == null || img.sprite.name != s.name)
		{
			img.sprite = s;
		}

		// 速度
		gameSpeedObj.transform.Find("Text").GetComponent<Text>().text = LocalUtil.getText(roominfo.roundSpeed == 0 ? "Room.Slow" : "Room.Fast");
		img = gameSpeedObj.transform.GetComponent<Image>();
		s = isOwner ? spriteSpeedEnable : spriteSpeedDisable;
		if (img.sprite == null || img.sprite.name != s.name)
		{
			img.sprite = s;
		}
		
		// 道具开关
		itemSwitchObj.transform.Find("Text").GetComponent<Text>().text = LocalUtil.getText(roominfo.itemEnable ? "Room.TurnOn" : "Room.TurnOff");
		img = itemSwitchObj.GetComponent<Image>();
		s = isOwner ? spriteItemEnable : spriteItemDisable;
		if(img.sprite == null || img.sprite.name != s.name)
		{
			img.sprite = s;
		}
		roomOperationEnable(isOwner);
		updateReadyBtn();
	}

	/// <summary>
	/// For the owner, the five setting buttons get a PushExpend scale of 1.1 and are enabled. For
	/// everyone else they get 1.0 and are disabled, so non-owners cannot open them.
	/// </summary>
	private void roomOperationEnable(bool enable)
	{
		float scale = enable ? 1.1f : 1.0f;
		scoreObj.GetComponent<PushExpend>().scale = scale;
		passwordObj.GetComponent<PushExpend>().scale = scale;
		selectedMapObj.GetComponent<PushExpend>().scale = scale;
		gameSpeedObj.GetComponent<PushExpend>().scale = scale;
		itemSwitchObj.GetComponent<PushExpend>().scale = scale;
		scoreObj.GetComponent<Button>().enabled = enable;
		passwordObj.GetComponent<Button>().enabled = enable;
		selectedMapObj.GetComponent<Button>().enabled = enable;
		gameSpeedObj.GetComponent<Button>().enabled = enable;
		itemSwitchObj.GetComponent<Button>().enabled = enable;
	}

	// 更新选择坦克信息
	private void updateTankInfo()
	{
		// Ownership is rebuilt first so icons, lock and listeners reflect the current inventory.
		updateOwnerTank();

		// 显示列表
		List<int> listMainTankType = new List<int>();
		Dictionary<int, object> tankDataBuyTable = TableDataManager.instance.getTableData("TankDataInfoTable");
		foreach (KeyValuePair<int, object> kv in tankDataBuyTable)
		{
			TankDataInfo tankInfo = (TankDataInfo)kv.Value;
			bool bExist = listMainTankType.Exists(id => id == tankInfo.tankGroup);
			if (!bExist)
			{
				listMainTankType.Add(tankInfo.tankGroup);
			}
		}
		listMainTankType.Sort();
		// Slot 0 always selects tank id 0, the random tank.
		tankObjList[0].transform.Find("img_select").gameObject.SetActive(selectTankID == 0 ? true : false);
		tankObjList[0].transform.GetComponent<Button>().onClick.RemoveAllListeners();
		tankObjList[0].transform.GetComponent<Button>().onClick.AddListener(() => onSelectTankOK(0));
		int index = 1;
		foreach (int tankGroupID in listMainTankType)
		{
			foreach (KeyValuePair<int,object> kp in tankDataBuyTable)
			{
                if (index >= tankObjList.Count)
                {
                    break;
                }
				TankDataInfo tankInfo = (TankDataInfo)kp.Value;
				if (tankGroupID != tankInfo.tankGroup)
				{
					continue;
				}
				bool hasTank = false;
				foreach(KeyValuePair<ulong,int>tankkp in ownerTankDict)
				{
					if (tankkp.Value == tankInfo.tankID)
					{
						hasTank = true;
						break;
					}
				}
				int tempIndex = index;
				// An owned tank shows its select icon and an unowned one its disable icon. A
				// matching sprite name skips reloading and only re-enables the image.
				string spriteImg = hasTank ? tankInfo.tankSelectIcon : tankInfo.tankDisableIcon;
				var imgTank = tankObjList[tempIndex].transform.GetComponent<Image>();
				if (imgTank.sprite == null || imgTank.sprite.name != spriteImg)
				{
					ResourceHelper.instance.getTankIcon(spriteImg, sp =>
					{
						imgTank.sprite = sp;
						imgTank.enabled = true;
					});
				}
				else if(!imgTank.enabled)
				{
					imgTank.enabled = true;
				}
				tankObjList[index].transform.Find("img_select").gameObject.SetActive(selectTankID == tankInfo.tankID ? true : false);
				var tempTankInfo = tankInfo;

				tankObjList[index].transform.GetComponent<Button>().onClick.RemoveAllListeners();
				tankObjList[index].transform.GetComponent<Button>().onClick.AddListener(() => onSelectTankOK(tempTankInfo.tankID));
				index++;
			}
		}

		// The lock shows only for a specific tank the player does not own. The random tank (id 0)
		// is never locked.
		bool isLockTank = selectTankID == 0 ? false : true;
		foreach (KeyValuePair<ulong, int> kp in ownerTankDict)
		{
			if (kp.Value == selectTankID)
			{
				isLockTank = false;
				break;
			}
		}
		tankListObj.transform.FindChild("GameObject/img_tank_lock").gameObject.SetActive(isLockTank);

		updateUseItem();
	}
	
	private void updateUseItem()
	{
		// Keys of gameUseItems are slot indexes and values are item ids. For example, {0:5, 2:9}
		// with four slots shows items 5 and 9 in slots 0 and 2 and hides slots 1 and 3. Keys of 4
		// or more, and zero values, are ignored.
		uint[] useItemList = new uint[itemObjList.Count];
		Dictionary<uint, uint> gameUseItem = ChatManager.instance.getGameUseItems();
		foreach (KeyValuePair<uint, uint> pair in gameUseItem)
		{
			if (pair.Key < itemObjList.Count && pair.Value > 0)
			{
				int key = (int)pair.Key;
				useItemList[key] = pair.Value;
				var img = itemObjList[key].transform.Find("img_props_icon").GetComponent<Image>();
				ResourceHelper.instance.getItemIcon((int)pair.Value, sp =>
				{
					if (img.sprite == null || img.sprite.name != sp.name)
					{
						img.sprite = sp;
					}
				});
				itemObjList[key].transform.Find("img_props_icon").gameObject.SetActive(true);
			}
		}
		for (int i = 0; i < useItemList.Length; i++)
		{
			// Clearing the sprite as well means a later icon comparison does not match a stale
			// name.
			if (useItemList[i] == 0)
			{
 				itemObjList[i].transform.Find("img_props_icon").GetComponent<Image>().sprite = null;
				itemObjList[i].transform.Find("img_props_icon").gameObject.SetActive(false);
			}
		}
	}

	//更新拥有的坦克
	private void updateOwnerTank()
	{
		// Cleared first, so tanks no longer in the player's tanks collection drop out.
		ownerTankDict.Clear();
		var player = KBEngineApp.app.player();
		if (player != null)
		{
			KBEngine.Player pl = (KBEngine.Player)player;
			foreach(Dictionary<string,System.Object> tankInfo in pl.tanks.Values)
			{
				// The value is unboxed as uint before converting, because unboxing must use the
				// exact stored type.
				int tankID = (int)(uint)tankInfo["tankID"];
				ulong tankDBID = (ulong)tankInfo["tankDBID"];
				ownerTankDict[tankDBID] = tankID;
			}
		}
	}

	//更新阵营信息
	private void updateCampInfo()
	{
		// selectCamp is 1-based: camp slot i is highlighted when selectCamp equals i + 1. A value
		// of 0 highlights none.
		for (int i = 0; i < campObjList.Count; i++)
		{
			GameObject go = campObjList[i].transform.Find("img_select").gameObject;
			go.SetActive(selectCamp == i + 1);
		}
	}
	//更新坦克属性
	private void updateTankAttr()
	{
		Dictionary<int, object> dicTank = TableDataManager.instance.getTableData("TankDataInfoTable");
		Dictionary<int, object> listTankMax = TableDataManager.instance.getTableData("TankDataMaxInfoTable");

		TankDataInfo tankInfo = new TankDataInfo();
		TankDataMaxInfo maxInfo = new TankDataMaxInfo();

		//获取当前坦克类型的数值
		object tankObj;
		// An unknown tank id, such as 0 for random, keeps a default TankDataInfo, so its sliders
		// show that object's values.
		if (dicTank.ContainsKey(selectTankID) && dicTank.TryGetValue(selectTankID, out tankObj))
		{
			tankInfo = (TankDataInfo)tankObj;
		}
		//获取数值的最大值
		if (listTankMax.Count > 0)
		{
			// The maximum stats are read from the row with key 1 only.
			maxInfo = (TankDataMaxInfo)listTankMax[1];
		}

		// 0: 血量 -> 防着被除数为0
		maxInfo.hpMax = maxInfo.hpMax == 0 ? 1200 : maxInfo.hpMax;
		maxInfo.moveDistMax = maxInfo.moveDistMax == 0 ? 2.5f : maxInfo.moveDistMax;
		maxInfo.maxPowerMax = maxInfo.maxPowerMax == 0 ? 25 : maxInfo.maxPowerMax;
		maxInfo.gunAngleMax = maxInfo.gunAngleMax == 0 ? 90 : maxInfo.gunAngleMax;
		maxInfo.mainGunHurtMax = maxInfo.mainGunHurtMax == 0 ? 450 : maxInfo.mainGunHurtMax;
		maxInfo.vicGunHurtMax = maxInfo.vicGunHurtMax == 0 ? 450 : maxInfo.vicGunHurtMax;
		// Each slider is read-only and shows the tank's stat as a fraction of the table maximum.
		// The angle slider uses the span maxGunAngle minus minGunAngle.
		Slider sliderObj = tankListObj.transform.Find("slider0").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = tankInfo.hp / maxInfo.hpMax;
		// 1: 移动力
		sliderObj = tankListObj.transform.Find("slider1").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = tankInfo.moveDist / maxInfo.moveDistMax;
		// 2:炮口仰角
		sliderObj = tankListObj.transform.Find("slider2").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = (tankInfo.maxGunAngle - tankInfo.minGunAngle) / maxInfo.gunAngleMax;
		// 3:主炮触发伤害
		sliderObj = tankListObj.transform.Find("slider3").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = tankInfo.mainGunHurt / maxInfo.mainGunHurtMax;
		// 4:副炮触发伤害
		sliderObj = tankListObj.transform.Find("slider4").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = tankInfo.vicGunHurt / maxInfo.vicGunHurtMax;
		// 5:最大功率
		sliderObj = tankListObj.transform.Find("slider5").GetComponent<Slider>();
		sliderObj.interactable = false;
		sliderObj.value = tankInfo.maxPower / maxInfo.maxPowerMax;
		// 坦克名字图片
		Dictionary<int, object> listTankBuy = TableDataManager.instance.getTableData("TankDataBuyTable");
		// The random-name sprite is the fallback for ids missing from TankDataBuyTable, including
		// 0.
		string nameImg = spriteRandomName.name;
		if(listTankBuy.ContainsKey(selectTankID))
		{
			tankDataBuyInfo info = (tankDataBuyInfo)listTankBuy[selectTankID];
			nameImg = info.imgName;
		}
		var img = tankListObj.transform.FindChild("GameObject/img_tank_name_s").GetComponent<Image>();
		if(img.sprite == null || img.sprite.name != nameImg)
		{
			ResourceHelper.instance.getTankNameImg(nameImg,image=>
			{
				img.sprite = image;
			});
		}

		updateTankAnimotion(selectTankID);
	}

	private void updateTankAnimotion(int tankid)
	{
		// The preview child is named after its prefab. If that child already exists the right tank
		// is showing and nothing is reloaded.
		GameObject go = tankListObj.transform.Find("img_tankselect").gameObject;
		string strPrefab = tankid > 0 ? ResourceHelper.instance.getTankAnimotion (tankid) : randomTankObj.name;
		if(go.transform.FindChild(strPrefab) != null)
		{
			return;
		}
		// DestroyImmediate is needed inside these loops: Destroy is deferred to the end of the
		// frame, so childCount would never drop and the loop would not end.
		while (go.transform.childCount > 0)
		{
			DestroyImmediate(go.transform.GetChild(0).gameObject);
		}
		// The random tank is cloned synchronously at 1.2 scale. Real tanks load asynchronously and
		// are placed at 0.6 scale.
		if(tankid == 0)
		{
			GameObject subGo = Object.Instantiate(randomTankObj);
			subGo.transform.SetParent(go.transform);
			subGo.transform.localPosition = new Vector3(0,-50,-0.01f);
			subGo.transform.localScale = Vector3.one*1.2f;
			subGo.transform.name = strPrefab;
			subGo.layer = LayerMask.NameToLayer("UI");
		}
		else
		{
			ResourceHelper.instance.getTankAnim(strPrefab, subGo =>
			{
				// Checked again when the load finishes, since several loads may be in flight: an
				// earlier one may already have placed this prefab, or another tank is selected now.
				if(go.transform.FindChild(strPrefab) != null || tankid != selectTankID)
				{
					Destroy(subGo);
					return;
				}

				while (go.transform.childCount > 0)
				{
					DestroyImmediate(go.transform.GetChild(0).gameObject);
				}
				subGo.transform.SetParent(go.transform);
				subGo.transform.localPosition = new Vector3(0,-50,-0.01f);
				subGo.transform.localScale = new Vector3(0.6f,0.6f,1);
				subGo.transform.name = strPrefab;
				subGo.layer = LayerMask.NameToLayer("UI");
			});
		}
	}

	private void updateAddFriend(int roomIndex)
	{
		// Reuses an existing seat-player popup, or loads one from resources and places it in the
		// tip root.
		SelectSeatPlayerCtrl selectSeatPC = UIManager.instance.getPanelInTip<SelectSeatPlayerCtrl>();
		if (selectSeatPC == null)
		{
			ResourceLoader.loadUIResource("Main/player_infoselect",(GameObject go)=>{
				go.transform.SetParent(UIManager.instance.getTipUIRoot());
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.SetActive(true);
				go.GetComponentInChildren<SelectSeatPlayerCtrl>().setPlayerInfo(roomIndex,playerListObj);
			});
		}
		else
		{
			selectSeatPC.setPlayerInfo(roomIndex,playerListObj);
		}
	}
    
    private void updateReadyBtn()
    {
        var roominfo = RoomInfoMgr.Instance.curRoomInfo;
		var listPlayer = RoomInfoMgr.Instance.roomPlayerList;
		int myid = KBEngineApp.app.entity_id;
		bool enableReadyBtn;
		string text;
		// While a game runs the button always offers Watch. A non-owner can always toggle between
		// Ready and Cancel Ready.
		if(roominfo.state == (int)roomState.roomState_Game)
		{
			enableReadyBtn = true;
			text = LocalUtil.getText("Room.Watch");
		}
		else if (roominfo.ownerID == myid)
		{
			if(listPlayer.Count == 1)
			{
				enableReadyBtn = true;//房主打机器人
			}
			else
			{
				// The owner can start only if players are spread over more than one camp and every
				// other player is ready; the owner's own ready flag is ignored. For example, camps
				// 1, 1 and 2 give a count of 2, so the button enables once both others are ready.
				byte count = (byte)listPlayer.Select(a => a.camp).Distinct().Count();
				var ready = !listPlayer.Any(a => a.id != myid && !a.isReady);
				enableReadyBtn = count > 1 && ready;
			}
			text = LocalUtil.getText("Room.Start");
		}
		else
		{
			enableReadyBtn = true;
			var isReady = listPlayer.Any(a => a.id == myid && a.isReady);
			text = LocalUtil.getText(isReady ? "Room.CancelReady" : "Room.Ready");
		}
		if(readtBtnText)
		{
				readtBtnText.text = text;
		}

		if(readyBtn)
		{
			readyBtn.interactable = enableReadyBtn;
		}
    }

	private void onBtnClickPlayer(int roomIndex,int playerID)
	{
		// In guide mode the guide event fires before the seat value is checked, even for seats
		// that do nothing.
		if(RoomManager.instance.isGuideMode())
		{
			GuideSectionManager.instance.fireOutGuideEvent("guide_event_open_select_tank_ui");
		}
		List<roomPlayerData> listPlayer = RoomInfoMgr.Instance.roomPlayerList;
		roomInfoData roominfo = RoomInfoMgr.Instance.curRoomInfo;
		int myid = KBEngineApp.app.entity_id;
		// playerID is the raw seat value, not necessarily a player.
		if(playerID == seatStateWaitFriend)
		{
			// 等待添加的位置 不处理
			return;
		}
		if (roominfo.ownerID == myid)
		{
			// 房主
			if (playerID > 0)
			{
				foreach (roomPlayerData rpd in listPlayer)
				{
					if (rpd.id != playerID)
						continue;
					if (playerID == myid)
					{
						onWillSelectTank();
					}
					else
					{
						updateAddFriend(roomIndex);
					}
					break;
				}
			}
			else
			{
				// 操作座位:关闭空座位或开启空座位
				if (Time.time - opNullSeatTime < 0.5)
				{
					return;
				}
				opNullSeatTime = Time.time;
				// The last argument is true for a closed seat (-1) and false for an empty one (0).
				// For example, clicking a closed seat at index 3 sends operSeat(roomID, 3, true).
				Event.fireIn("operSeat", roominfo.roomID, roomIndex, playerID < 0);
			}
		}
		else
		{
			// 非房主
			if(playerID <= 0)
			{
				return;
			}
			foreach (roomPlayerData rpd in listPlayer)
			{
				if (rpd.id != playerID)
					continue;
				if (playerID == myid)
				{
					if (!rpd.isReady)
					{
						onWillSelectTank();
					}
				}
				else
				{
					updateAddFriend(roomIndex);
				}
				break;
			}
		}
	}

	//选择阵营
	private void onSelectCamp(GameObject go)
	{
		// The camp index is the last character of the object name: img_camp5 gives 5 and
		// selectCamp 6. int.Parse throws if that character is not a digit.
		string digit = go.name.Substring(go.name.Length - 1, 1);
		int campIndex = int.Parse(digit);
		if(campIndex < 0 || campIndex >= campObjList.Count)
		{
			return;
		}
		selectCamp = campIndex + 1;
		updateCampInfo();

		if(RoomManager.instance.isGuideMode())
		{
			GuideSectionManager.instance.fireOutGuideEvent("guide_event_select_camp");
		}
	}

	//将要进行换坦克操作
	private void onWillSelectTank()
	{
		// Swaps the room view for the tank view and starts from the server's tank and camp. It
		// reports the FREE table state, and onSelectTankFinish later reports READY.
		if (chatCtrl != null) chatCtrl.gameObject.SetActive(false);
		roomTrans.gameObject.SetActive(false);
		tankListObj.SetActive(true);
		selectTankID = tankID;
		selectCamp = camp;
		updateTankInfo();
		updateCampInfo();
		updateTankAttr();
		Event.fireIn("tableStateChange",(int)ENTITY_STATE.ENTITY_STATE_FREE);
	}

	// 选择地图面板
	private void onBtnSelectMap()
	{
		// This owner check is local: it only stops the request from being sent.
		if (!amIMaster())
		{
			return;
		}
		SelectMapCtrl selectMapPC = UIManager.instance.getPanelInTip<SelectMapCtrl>();
		if (selectMapPC)
		{
			selectMapPC.gameObject.SetActive(true);
		}
		else
		{
			UIManager.instance.showUI("Main/SelectMapPanel", UIManager.instance.getTipUIRoot());
		}
	}
	// 选择节奏
	private void onBtnGameSpeed()
	{
		if (!amIMaster())
		{
			return;
		}
		// Flips between 0 and 1: (0+1)%2 = 1 and (1+1)%2 = 0.
		int roundSpeed = (RoomInfoMgr.Instance.curRoomInfo.roundSpeed + 1) % 2;
		Event.fireIn("changeRoundSpeed", roundSpeed);
	}
	// 选择积分
	private void onBtnSelectScore()
	{
		if (!amIMaster())
		{
			return;
		}
		Transform tipUIRoot = UIManager.instance.getTipUIRoot();
		// An existing score panel is found by name and finished through onSelectFinish. A new one
		// is named after the prefab so this Find locates it next time.
		Transform tips = tipUIRoot.Find("SelectScorePanel");
		if (tips != null)
		{
			GameObject go = tips.gameObject;
			go.GetComponent<SelectScoreCtrl>().onSelectFinish();
		}
		else
		{
			GameObject go = Object.Instantiate(selectScorePrefab);
			go.name = selectScorePrefab.name;
			go.transform.SetParent(tipUIRoot);
			RectTransform rt_tips = go.transform.GetComponent<RectTransform>();
			rt_tips.localPosition = Vector3.zero;
			rt_tips.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			go.SetActive(true);
		}
	}
	// 开关道具
	private void onBtnSwitchItem()
	{
		if (!amIMaster())
		{
			return;
		}
		// Sends the inverse of the current switch: 0 when items are enabled, 1 when disabled.
		int itemSwitch = RoomInfoMgr.Instance.curRoomInfo.itemEnable ? 0 : 1;
		Event.fireIn("changeItemOnOff", itemSwitch);
	}

	// 设置密码
	private void onBtnModifyPwd()
	{
		// This button only leads to the remove-password panel, so it does nothing when the room
		// has no password.
		roomInfoData roominfo = RoomInfoMgr.Instance.curRoomInfo;
		if (roominfo.needPwd == 0)
		{
			return;
		}
		if (!amIMaster())
		{
			return;
		}
		Transform tipUIRoot = UIManager.instance.getTipUIRoot();
		Transform tips = tipUIRoot.Find("DelRoompwdPanel");
		if (tips != null)
		{
			tips.gameObject.SetActive(true);
		}
		else
		{
			GameObject go = Object.Instantiate(delpwdPrefab);
			go.name = delpwdPrefab.name;
			go.transform.SetParent(tipUIRoot);
			RectTransform rt_tips = go.transform.GetComponent<RectTransform>();
			rt_tips.localPosition = Vector3.zero;
			rt_tips.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			go.SetActive(true);
		}
	}

	// 邀请好友
	private void onBtnInviteFriend()
	{
		int freeSeatCount = 0;
		List<int> listRoomSeat = RoomInfoMgr.Instance.roomSeats;
		// Both empty (0) and closed (-1) seats count as free here. enableInviteFriend counts only
		// empty seats.
		for (int i = 0; i < listRoomSeat.Count; i++)
		{
			if (listRoomSeat[i] == seatStateNull || listRoomSeat[i] == seatStateClose)
			{
				freeSeatCount++;
			}
		}
		// 没有空位
		if (freeSeatCount == 0)
		{
			return;
		}
		loadFriendPanel();
	}

	private void loadFriendPanel()
	{
		// If the panel is not yet in the tip root it loads asynchronously, so friendPanelCtrl
		// stays null until the load callback caches it. The zero offsets stretch the panel to fill
		// its parent.
		if (friendPanelCtrl == null)
		{
			friendPanelCtrl = UIManager.instance.getPanelInTip<FriendPanelCtrl>();
		}
		if (friendPanelCtrl != null)
		{
			friendPanelCtrl.gameObject.SetActive(true);
			friendPanelCtrl.transform.SetAsLastSibling();
		}
		else
		{
			ResourceLoader.loadUIResource("Common/FriendPanel",(GameObject go) =>{
				go.transform.SetParent(UIManager.instance.getTipUIRoot());
				go.transform.localScale = Vector3.one;
				RectTransform rt_Friend = go.transform as RectTransform;
				rt_Friend.offsetMin = Vector2.zero;
				rt_Friend.offsetMax = Vector2.zero;
				friendPanelCtrl = go.GetComponent<FriendPanelCtrl>();
			});
		}
	}

	// 选择坦克
	private void onSelectTankOK(int tank)
	{
		// Re-picking the current tank is ignored, and so are picks within 0.3 s of the last one.
		// The choice stays local until onSelectTankFinish.
		if(selectTankID == tank)
		{
			return;
		}
		if (Time.time - selectTankTime < 0.3f)
		{
			return;
		}
		selectTankTime = Time.time;
		selectTankID = tank;
		updateTankInfo();
		updateTankAttr();
		updateSelectBt();
		if(RoomManager.instance.isGuideMode())
		{
			GuideSectionManager.instance.fireOutGuideEvent("guide_event_select_tank");
		}
	}

	private void updateSelectBt()
	{
		// OK is enabled for the random tank or for a tank type found in ownerTankDict. For
		// example, a selected id of 7 with no owned tank of type 7 disables it.
		bool enable = selectTankID == 0 ? true : false;
		if(!enable)
		{
			enable = ownerTankDict.Count(a => a.Value == selectTankID) > 0;
		}
		transform.Find("select_tank/bt_ok").GetComponent<Button>().interactable = enable;
	}

	// 坦克选择确定
	public void onSelectTankFinish()
	{
		// Returns to the room view before checking for changes, so closing with no change still
		// restores the room and reports READY.
		tankListObj.SetActive(false);
		chatCtrl.gameObject.SetActive(true);
		roomTrans.gameObject.SetActive(true);
		Event.fireIn("tableStateChange", (int)ENTITY_STATE.ENTITY_STATE_READY);
		List<roomPlayerData> listPlayer = RoomInfoMgr.Instance.roomPlayerList;
		int myid = KBEngineApp.app.entity_id;
		// 判断 玩家的坦克和阵营是否被改变
		foreach (roomPlayerData data in listPlayer)
		{
			// If my roomPlayerData already has this tank and camp, nothing is sent.
			if (data.id == myid && data.tankID == selectTankID && selectCamp == data.camp)
			{
				// 信息没变
				return;
			}
		}
		// 获取坦克dbid
		long tankDBID = 0;
		// Uses the DB id of the first owned tank of the chosen type; it stays 0 for the random
		// tank or an unowned type.
		foreach (KeyValuePair<ulong, int> kp in ownerTankDict)
		{
			if (kp.Value == selectTankID)
			{
				tankDBID = (long)kp.Key;
				break;
			}
		}
		onPlayerInfoChanged(selectTankID, tankDBID, selectCamp);

	}

	private void onPlayerInfoChanged(int tankID, long tankDBID, int camp)
	{
		// In guide mode the change is simulated locally through RoomInfoMgr instead of being sent.
		if(RoomManager.instance.isGuideMode())
		{
			GuideSectionManager.instance.fireOutGuideEvent("guide_event_finish_select_tank");
			RoomInfoMgr.Instance.simulateGuidePlayerData(tankID, camp);
			return;
		}
		Event.fireIn("changePlayerInfo", tankDBID, tankID, camp);
	}

	private void onBtnStore()
	{
		MainPanelCtrl mainPC = UIManager.instance.getPanelInMain<MainPanelCtrl>();
		if (mainPC != null)
		{
			mainPC.onBtnRoomPropClick();
		}
	}

	private void onPlayerQuit()
	{
		// Quitting fires onRefreshRoom(false) out, sends quitTable in and clears the chat history.
		Event.fireOut("onRefreshRoom", false);
		Event.fireIn("quitTable");
		if (chatCtrl != null)
		{
			chatCtrl.clearChatInfo();
		}
	}

	public void onPackChange(uint opType, uint opResult)
	{
		// Inventory changes refresh only while the tank view is visible, because the room view
		// shows no tank data.
		if(tankListObj.activeSelf && tankListObj.activeInHierarchy)
		{
			StartCoroutine(updateByPackChange());
		}
	}
	
	IEnumerator updateByPackChange()
	{
		// The refresh waits 0.1 s. The coroutine is lost if updateRoomInfo or onGameReady calls
		// StopAllCoroutines, or if the panel is deactivated.
		yield return new WaitForSeconds(0.1f);

		updateTankInfo();
		updateSelectBt();
	}

	public bool enableInviteFriend()
	{
		// Counts only open empty seats (0), not closed ones (-1), and returns false while the
		// panel is hidden.
		if(!gameObject.activeInHierarchy)
		return false;
		
		return RoomInfoMgr.Instance.roomSeats.Any(a=>a == seatStateNull);
	}
}
