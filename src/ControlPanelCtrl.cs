/*
 * Drives the in-battle control panel: it wires the move, gun-angle, charge, quit, bullet-swap,
 * item, next-turn and minimap buttons, and each frame pushes the move budget, charge power, wind
 * and players' health into sliders and texts. Start finds the UI pieces, registers KBEngine event
 * handlers and disables the buttons. Update then retries onInit until the local tank's components
 * exist; watchers succeed at once without them. turnStart and turnEnd flip isInTurn and enable or
 * disable the buttons, while hasFired, powerState and the pressed flags limit each turn to one
 * charge. Watcher mode hides the driving panels and shows the empty-slot sprite in every item
 * slot.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;

public class ControlPanelCtrl : MonoBehaviour
{
    //道具栏
    GameObject[] listUseItem = new GameObject[buyItemMax];
    /// <summary>
    /// buyItemMax is a const, so listUseItem above can be sized from it even though it is declared
    /// later; it fixes four item slots, bt_useitem0 to bt_useitem3.
    /// </summary>
    private const int buyItemMax = 4;
    private const float smallMapCameraSize = 8f;

	// Use this for initialization
	void Start ()
    {
        // Order matters: initNormalControl and initItemControl fill the fields that onWatcherInfo
        // (through updatePlayerMode) and setButtonEnable read, and initPlayerInfo needs
        // miniMapTrans from initMapControl and smallMapImg from initNormalControl.
        initEvent();
        initNormalControl();
        initItemControl();
        onWatcherInfo();
        initMapControl();
        loadGunIconSprite();

        //方向按钮
        EventTriggerListener.Get(btRight.gameObject).onDown = onMoveRightBtnDown;
        EventTriggerListener.Get(btRight.gameObject).onUp = onMoveRightBtnUp;
        EventTriggerListener.Get(btLeft.gameObject).onDown = onMoveLeftBtnDown;
        EventTriggerListener.Get(btLeft.gameObject).onUp = onMoveLeftBtnUp;
        EventTriggerListener.Get(btUp.gameObject).onDown = onGunUpDown;
        EventTriggerListener.Get(btUp.gameObject).onUp = onGunUpUp;
        EventTriggerListener.Get(btDown.gameObject).onDown = onGunDownDown;
        EventTriggerListener.Get(btDown.gameObject).onUp = onGunDownUp;

        // Power uses press and release separately: holding starts the charge, releasing fires with
        // the current bar value.
        EventTriggerListener.Get(btPower.gameObject).onDown = onPowerBtnDown;
        EventTriggerListener.Get(btPower.gameObject).onUp = onPowerBtnUp;

        EventTriggerListener.Get(btQuit.gameObject).onDown = onQuitBtnDown;

        // Bullet swap reacts on release only.
        EventTriggerListener.Get(btMainBullet.gameObject).onUp = onBtnBulletChange;

        updateUseItem();
        // Buttons start disabled; only turnStart for the local entity enables them.
        setButtonEnable(false);

        initPlayerInfo();

        // The friend tip panel loads asynchronously, is parented to this panel and is stretched to
        // fill it by zeroing both offsets.
        ResourceLoader.loadUIResource( "Common/FriendTip",
           (GameObject go) => {
               var rect = go.transform as RectTransform;
               rect.SetParent(this.transform);
               rect.localScale = Vector3.one;
               rect.offsetMax = Vector2.zero;
               rect.offsetMin = Vector2.zero;
           });
	}


    /// <summary>
    /// Handlers are bound by method name strings, so renaming onUseItemRst, turnStart, turnEnd,
    /// onBalanceResult, onWatcherInfo or introduceEnd means changing the matching string here;
    /// OnDestroy removes all of them at once.
    /// </summary>
    void initEvent()
    {
        KBEngine.Event.registerOut("eventUseItemRst", this, "onUseItemRst");
        KBEngine.Event.registerOut("turnStart", this, "turnStart");
        KBEngine.Event.registerOut("turnEnd", this, "turnEnd");
        KBEngine.Event.registerOut("onBalanceResult", this, "onBalanceResult");
        KBEngine.Event.registerOut("eventWatcherInfo", this, "onWatcherInfo");

        KBEngine.Event.registerOut("introduceEnd", this, "introduceEnd");
    }

    /// <summary>
    /// Sliders, buttons and sprites are found by fixed child paths; if a child is renamed in the
    /// prefab, Find returns null and the GetComponent call throws.
    /// </summary>
    void initNormalControl()
    {

        //-----------------  bg_bottom  -----------------
        var bgBottom = this.transform.FindChild("bg_bottom");
        mpSlider = bgBottom.Find("sl_mp").GetComponent<Slider>();
        spSlider = bgBottom.Find("sl_sp/sl_sp").GetComponent<Slider>();
        spLastSlider = bgBottom.Find("sl_sp/sl_lastsp").GetComponent<Slider>();
        leftWindSlider = bgBottom.Find("sl_wind/sl_wind_l").GetComponent<Slider>();
        rightWindSlider = bgBottom.Find("sl_wind/sl_wind_r").GetComponent<Slider>();

        //-----------------  bg_remote  -----------------
        btLeft = this.transform.Find("bg_remote/bt_left").GetComponent<Button>();
        btRight = this.transform.Find("bg_remote/bt_right").GetComponent<Button>();
        btUp = this.transform.Find("bg_remote/bt_up").GetComponent<Button>();
        btDown = this.transform.Find("bg_remote/bt_down").GetComponent<Button>();
        btPower = this.transform.Find("bg_power/bt_power").GetComponent<Button>();
        txtGunAngle = this.transform.Find("bg_remote/tank_angle/txt_angle").GetComponent<Text>();

        btQuit = this.transform.Find("bt_quit").GetComponent<Button>();
        btMainBullet = bgBottom.Find("bt_maingun").GetComponent<Button>();
        // The flag sprites and the disabled bullet icon are read from the prefab's starting images
        // so showBulletSprite can put them back or swap them later.
        spriteMainFlag = bgBottom.Find("bt_maingun/txt_flag").GetComponent<Image>().sprite;

        btViceBullet = bgBottom.Find("bt_vicegun").GetComponent<Button>();
        spriteViceFlag = bgBottom.Find("bt_vicegun/txt_flag").GetComponent<Image>().sprite;

        smallMapImg =this.transform.Find("minimap/RawImage").GetComponent<RawImage>();
        spriteBulletDisable = bgBottom.Find("bt_maingun/bullet_icon").GetComponent<Image>().sprite;

        btNextTurn = this.transform.Find("bg_power/bg_next_turn/bt_next_turn").GetComponent<Button>();
        btNextTurn.onClick.AddListener(onNextTurn);
    }

    void initItemControl()
    {
        var bgBottom = this.transform.FindChild("bg_bottom");
        for (int i = 0, j = listUseItem.Length; i < j; ++i)
        {
            listUseItem[i] = bgBottom.Find("bt_useitem" + i.ToString()).gameObject;
            // i is copied into itemIndex because a C# for-loop variable is shared by every
            // closure; capturing i directly would make every slot button use the final value.
            uint itemIndex = (uint)i;
            listUseItem[i].transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                onBtnUseItem(itemIndex);
            });

            // The first slot's starting icon is kept as the empty-slot sprite shown to watchers.
            if (spriteItemDisable == null)
            {
                spriteItemDisable = listUseItem[i].transform.FindChild("bg_icon/icon_item").GetComponent<Image>().sprite;
            }
        }
    }

    void initMapControl()
    {
        miniMapTrans = this.transform.FindChild("minimap");
        // The minimap stays hidden until initPlayerInfo has filled the player rows.
        miniMapTrans.gameObject.SetActive(false);

        minimapSwitchBtn = TransformUtil.findChild<Button>(miniMapTrans, "Button");
        minimapSwitchBtn.onClick.AddListener(onBtnMapSwitch);

        // The button's normal and pressed sprites are kept so updateMinimapSwitchBtnState can
        // trade them when the view changes.
        minimapBtnSprite = minimapSwitchBtn.image.sprite;
        playerBtnSprite = minimapSwitchBtn.spriteState.pressedSprite;
    }

    void initPlayerInfo()
    {
        playerInfoTrans = miniMapTrans.FindChild("player_info");
        for (int i = 0; i < playerObjList.Length; i++)
        {
            playerObjList[i] = playerInfoTrans.FindChild("panl_player_info_" + i).gameObject;
        }
        // Entities whose isWatchC equals 1 are dropped; the local player sorts first, then
        // teammates, then the rest by id, the same ordering updatePlayerInfo applies, so row
        // indexes line up.
        var inList = KBEngine.KBEngineApp.app.entities.Values
                     .Where((a) => (uint)a.getDefinedProperty("isWatchC") != 1u)
                     .OrderByDescending((b) => RoomManager.instance.isSelf(b.id))
                     .ThenByDescending((c) => RoomManager.instance.isTeamMember(c.id))
                     .ThenBy((d) => d.id)
                     .ToList();
        int actCount = 0;
        foreach (KBEngine.Entity a in inList)
        {
            {
                object temp;
                // Entities without a name or score are skipped and take no row, so actCount counts
                // only filled rows.
                if ((temp = a.getDefinedProperty("nameC")) == null) continue;
                string name = (string)temp;

                if ((temp = a.getDefinedProperty("playerScore")) == null) continue;
                int score = (int)(uint)temp;
                // rowIndex pins the row for the icon callbacks below, which may run after actCount
                // has moved on.
                var rowIndex = actCount;
                playerObjList[actCount].transform.FindChild("Text").GetComponent<Text>().text = string.Format(RoomManager.instance.getNameColor(a.id, false), name);

                ResourceHelper.instance.getScoreIcon(score, (sprite) =>
                {
                    playerObjList[rowIndex].transform.FindChild("img_score").GetComponent<Image>().sprite = sprite;
                });

                Slider sliderBlood = playerObjList[actCount].transform.FindChild("bar_blood_B").GetComponent<Slider>();
                sliderBlood.interactable = false;

                ResourceHelper.instance.getFightImg(RoomManager.instance.getHPbarNameForUI(a.id), (sprite) =>
                {
                    TransformUtil.findChild<Image>(playerObjList[rowIndex].transform, "bar_blood_B/Fill Area/Fill").sprite = sprite;
                });
                playerObjList[actCount].SetActive(true);
                actCount++;
            }
        }
        // Rows beyond the listed players are hidden; with three players, rows 3 to 7 are turned
        // off.
        for (; actCount < playerObjList.Length; actCount++)
        {
            playerObjList[actCount].SetActive(false);
        }

        playerCountText = TransformUtil.findChild<Text>(miniMapTrans, "Button/Text");
        // The map image starts visible and the player list hidden; the switch button flips between
        // them.
        bool showPlayerMap = false;
        smallMapImg.gameObject.SetActive(!showPlayerMap);
        playerInfoTrans.gameObject.SetActive(showPlayerMap);
        updateMinimapSwitchBtnState(false);
        miniMapTrans.gameObject.SetActive(true);

        // updatePlayerInfo does nothing until this flag is set.
        isInitPlayerInfo = true;
    }

    /// <summary>
    /// Both icons load asynchronously and each callback calls showBulletSprite, so the buttons end
    /// up correct whichever load finishes last; a failed load is logged and leaves that sprite
    /// unset.
    /// </summary>
    void loadGunIconSprite()
    {
        string mainGunIconPath = "Art/UI/Icons/" + getGunSpriteName(true) + ".png";
        ResourceLoader.loadResource(mainGunIconPath, typeof(Sprite),
            (object sp) =>
            {
                if (sp == null)
                {
                    Debug.Log("加载主炮图片失败 ：" + mainGunIconPath);
                    return;
                }
                mainGunSprite = (Sprite)sp;
                showBulletSprite();
            });

        string viceGunIconPath = "Art/UI/Icons/" + getGunSpriteName(false) + ".png";
        ResourceLoader.loadResource(viceGunIconPath, typeof(Sprite),
            (object sp) =>
            {
                if (sp == null)
                {
                    Debug.Log("加载副炮图片失败 ：" + viceGunIconPath);
                    return;
                }
                vicGunSprite = (Sprite)sp;
                showBulletSprite();
            });
    }

    /// <summary>
    /// Looks up the local tank's TankDataInfo by tankIDC and returns its main or vice gun icon
    /// name, or an empty string when the tank id is 0 or missing from the table.
    /// </summary>
    string getGunSpriteName(bool mainGun)
    {
        uint tankID = (uint)KBEngineApp.app.player().getDefinedProperty("tankIDC");
        if (tankID == 0)
        {
            return string.Empty;
        }

        Dictionary<int, object> TankDataTable = TableDataManager.instance.getTableData("TankDataInfoTable");
        if (!TankDataTable.ContainsKey((int)tankID))
        {
            return string.Empty;
        }
        object data;

        if (TankDataTable.TryGetValue((int)tankID, out data))
        {
            TankDataInfo tInfo = (TankDataInfo)data;
            return mainGun ? tInfo.mainGunIcon : tInfo.vicGunIcon;
        }
        return string.Empty;
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    /// <summary>
    /// Returns false while the main role or its PlayerController is not yet available, so Update
    /// calls it again next frame. A watcher returns true at once and never gets a tankController,
    /// so every control handler that checks it stays inert.
    /// </summary>
    bool onInit()
    {
        if (RoomManager.instance.IsWatcher)
        {
            showBulletSprite();
            updatePlayerMode();
            return true;
        }
        GameObject player = RoomManager.instance.getMainRole();
        if (player == null)
        {
            return false;
        }

        tankController = player.GetComponent<PlayerController>();
        if (tankController == null)
        {
            return false;
        }

        this.player = tankController.GetComponent<Player>();
        hurter = this.player.GetComponent<Hurter>();
        mover = this.player.GetComponent<Movable>();

        showBulletSprite();
        updatePlayerMode();

        return true;
    }

    void updatePlayerMode()
    {
        // Watchers get the watch title instead of the remote and power panels, and the main role
        // object is deactivated; players get the opposite.
        bool isPlayerMode = !RoomManager.instance.IsWatcher;

        this.transform.FindChild("bg_remote").gameObject.SetActive(isPlayerMode);
        this.transform.Find("bg_power").gameObject.SetActive(isPlayerMode);
        this.transform.Find("bg_watch_title").gameObject.SetActive(!isPlayerMode);

        GameObject player = RoomManager.instance.getMainRole();
        if (player != null)
        {
            player.SetActive(isPlayerMode);
        }

        var chatCtrl = UIManager.instance.getPanelInBase<GameChatCtrl>();
        if(chatCtrl != null)
        {
            chatCtrl.updateChannel();
        }
		
        // Watchers see every item slot with the empty-slot sprite and the move and both power bars
        // at zero.
        if (RoomManager.instance.IsWatcher)
        {
            for (int i = 0; i < listUseItem.Length; ++i)
            {
                Transform tsf = listUseItem[i].transform.FindChild("bg_icon/icon_item");
                tsf.GetComponent<Image>().sprite = spriteItemDisable;
                tsf.gameObject.SetActive(true);
            }

            mpSlider.value = 0;
            spLastSlider.value = 0;
            spSlider.value = 0;
        }
    }

    /// <summary>
    /// Runs at Start and again on eventWatcherInfo: shows the watcher count badge only when the
    /// count is non-zero, lets a watcher quit at any time, then reapplies the player or watcher
    /// layout.
    /// </summary>
    public void onWatcherInfo()
    {
        if (this.transform == null)
        {
            return;
        }
        uint watcherCount = PlayerInfoMgr.Instance.WatcherNum;
        this.transform.FindChild("bg_watch").gameObject.SetActive(watcherCount != 0);
        this.transform.FindChild("bg_watch/txt_num").GetComponent<Text>().text = watcherCount.ToString();

        if (RoomManager.instance.IsWatcher)
        {
            enableQuit = true;
        }

        updatePlayerMode();
    }

    /// <summary>
    /// Move presses are ignored without a tank, outside the local turn, or once a charge has
    /// started; isMovePressed lets turnEnd and onBalanceResult release a held move.
    /// </summary>
    void onMoveRightBtnDown(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;
        if (hasFired)
            return;

        isMovePressed = true;
        tankController.moveRightDown();
    }
    void onMoveRightBtnUp(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;

        if (hasFired)
            return;

        isMovePressed = false;
        tankController.moveRightUp();
    }
    void onMoveLeftBtnDown(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;

        if (hasFired)
            return;

        isMovePressed = true;
        tankController.moveLeftDown();
    }
    void onMoveLeftBtnUp(GameObject go)
    { 
        if (tankController == null || !isInTurn)
            return;

        if (hasFired)
            return;

        isMovePressed = false;
        tankController.moveLeftUp();
    }
    /// <summary>
    /// Gun presses also require canOperatorTank and an unlocked gun angle; isGunPressed is tracked
    /// for the same release at turn end.
    /// </summary>
    void onGunUpDown(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;
        if (!tankController.canOperatorTank())
            return;
        if (this.player.isLockGunAngle())
        {
            return;
        }

        isGunPressed = true;
        tankController.GunUpDown();
    }
    void onGunUpUp(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;
        if (!tankController.canOperatorTank())
            return;

        if (this.player.isLockGunAngle())
        {
            return;
        }

        isGunPressed = false;
        tankController.GunUpUp();
    }
    void onGunDownDown(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;
        if (!tankController.canOperatorTank())
            return;
        if (this.player.isLockGunAngle())
        {
            return;
        }

        isGunPressed = true;
        tankController.GunDownDown();
    }
    void onGunDownUp(GameObject go)
    {
        if (tankController == null || !isInTurn)
            return;

        if (!tankController.canOperatorTank())
            return;

        if (this.player.isLockGunAngle())
        {
            return;
        }

        isGunPressed = false;
        tankController.GunDownUp();
    }

    // 蓄力开始
    void onPowerBtnDown(GameObject go)
    {
        // hasFired is set at press time, not at release, so a second press this turn is ignored
        // and move, bullet swap and items stay blocked until turnStart clears it.
        if (hasFired)
            return;

        if (player == null || tankController == null || !isInTurn)
            return;

        if (!tankController.canOperatorTank())
            return;

        isPowerPressed = true;
		
        hasFired = true;
        powerState = 1;

        // With add-power the bar starts at 0.5 instead of 0; refreshPowerText then raises it each
        // frame while powerState is 1.
        if (player.isAddPower())
        {
            spSlider.value = 0.5f;
        }
        else
        {
            spSlider.value = 0;
        }

        tankController.FireStart();
        KBEngine.Event.fireOut("powerButtonPressed");
    }

    // 蓄力结束
    void onPowerBtnUp(GameObject go)
    {
        // If the bar already reached full and auto-fired, powerState is 0, so release only plays
        // the idle animation instead of firing twice.
        if (!checkFire())
        {
            KBEngine.Event.fireIn("playAnim", "idle");
            return;
        }
        isPowerPressed = false;
        hasFired = true;
        powerState = 0;
        // The bar value, from 0 to 1, is the shot strength; it is kept in lastPowerRatio so
        // spLastSlider shows it on later frames.
        tankController.Fire(spSlider.value);
        lastPowerRatio = spSlider.value;
        setButtonEnable(false);
    }

    bool checkFire()
    {
        if (tankController == null || !isInTurn)
            return false;

        if (!tankController.canOperatorTank())
            return false;

        if (powerState == 0)
            return false;

        return true;
    }


    void  onQuitBtnDown(GameObject go)
    {
        // enableQuit stays false until introduceEnd, turnStart or watcher mode sets it. A watcher
        // sends exitGame; a player with a tank sends giveUp.
        if (!enableQuit)
        {
            return;
        }

        if (RoomManager.instance.IsWatcher)
        {
            KBEngine.Event.fireIn("exitGame");
        }

        if (tankController == null)
           return;

        KBEngine.Event.fireIn("giveUp");
    }

    public void onBtnBulletChange(GameObject go)
    {
        if (player == null || !isInTurn)
            return;

        if (hasFired)
            return;

        // Advances to the next bullet type and wraps from past DNNB back to ZDDP, so repeated
        // presses cycle through the types.
        int bulletType = player.GetBulletType();
        
        bulletType += 1;
        if (bulletType > (int)EnumTankBullet.EN_TANK_BULLET_DNNB)
        {
            bulletType =(int)EnumTankBullet.EN_TANK_BULLET_ZDDP;
        }
        player.SetBulletType(bulletType);

        showBulletSprite();
    }

    /// <summary>
    /// Clears the charge bar and drops player and mover, which makes refreshAngleText and
    /// refreshPowerText return early.
    /// </summary>
    void  OnGameEnd()
    {
        spSlider.value = 0;
        player = null;
        mover = null;
    }

    void  RefreshUI()
    {
        // Runs every frame from Update, including before onInit succeeds, so each step checks its
        // own references.
        refreshAngleText();
        refreshPowerText();
        refreshWind();
        updatePlayerInfo();

        if(tankController)
        {
            updateGunAngle(tankController.gunAngle);
        }
    }
    void  refreshAngleText()
    {
        if (mover == null)
            return;
        float maxDist = player.getTankAttribute(EnumTankAttribute.EnMoveDist);
        // A move-distance attribute of 0 is replaced by 1 to avoid dividing by zero; with 3 units
        // left of 6 the bar shows 0.5.
        maxDist = maxDist == 0 ? 1 : maxDist;
        mpSlider.value = mover.leftMoveDist / maxDist;
    }
    void  refreshPowerText()
    {
        if (player == null || hurter == null)
            return;

        spLastSlider.value = lastPowerRatio;

        // The add-power state keeps the bar's floor at 0.5.
        if (player.isAddPower() && spSlider.value <0.5f)
        {
            spSlider.value = 0.5f;
        }

        if (powerState == 1)
        {
            // Charge grows 0.32 per second, so a full bar takes about 3.1 seconds from 0 or about
            // 1.6 seconds from 0.5. Passing 1 clamps it and fires at full power automatically,
            // ending the charge.
            float ratio = spSlider.value + Time.deltaTime * 0.32f;
            if (ratio > 1)
            {
                ratio = 1f;
                powerState = 0;
                tankController.Fire(ratio);
                lastPowerRatio = ratio;
            }
            spSlider.value = ratio;
        }
    }

    void Update()
    {
        // isInit latches once onInit succeeds.
        if (!isInit)
        {
            isInit = onInit();
        }

        RefreshUI();
    }

    void  refreshWind( )
    {
        // Wind is shown on two sliders scaled by 2.5: a wind of 1.25 sets the right slider to 0.5
        // and the left to -1; a wind of -1.25 sets the right to 0 and the left to 0.5 - 1 = -0.5.
        if(RoomManager.instance.wind >= 0)
        {         
            leftWindSlider.value = -1;
            rightWindSlider.value = RoomManager.instance.wind / 2.5f;
        }
        else
        {
            rightWindSlider.value = 0;
            leftWindSlider.value = Mathf.Abs(RoomManager.instance.wind) / 2.5f - 1; //前置条件-1,和上面的0可以看成一样的
        }
    }

    void showBulletSprite()
    {
        // Watchers always get NONE; before the player is known ZDDP is shown; otherwise the
        // player's current type decides.
        int bulletType = RoomManager.instance.IsWatcher ? (int)EnumTankBullet.EN_TANK_BULLET_NONE : player == null ? (int)EnumTankBullet.EN_TANK_BULLET_ZDDP : player.GetBulletType();

        if (bulletType == (int)EnumTankBullet.EN_TANK_BULLET_NONE)
        {
            btMainBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = spriteBulletDisable;
            btViceBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = spriteBulletDisable;
        }
        else if (bulletType == (int)EnumTankBullet.EN_TANK_BULLET_ZDDP)
        {
            btMainBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = mainGunSprite;
            btViceBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = vicGunSprite;

            btMainBullet.transform.FindChild("txt_flag").GetComponent<Image>().sprite = spriteMainFlag;
            btViceBullet.transform.FindChild("txt_flag").GetComponent<Image>().sprite = spriteViceFlag;
        }
        else if (bulletType == (int)EnumTankBullet.EN_TANK_BULLET_DNNB)
        {
            // DNNB swaps both icons and flags, so the main button shows the vice gun's icon and
            // flag and the vice button the main gun's.
            btMainBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = vicGunSprite;
            btViceBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = mainGunSprite;

            btMainBullet.transform.FindChild("txt_flag").GetComponent<Image>().sprite = spriteViceFlag;
            btViceBullet.transform.FindChild("txt_flag").GetComponent<Image>().sprite = spriteMainFlag;
        }
    }

    /// <summary>
    /// itemPos is 0-based here; the useItem event carries it plus one and onUseItemRst subtracts
    /// one again, so slot 2 is sent as "3".
    /// </summary>
    public void onBtnUseItem(uint itemPos)
    {
        // Ignored when items are disabled, outside the turn, after a charge began, for watchers,
        // or for a slot past the fourth.
        if (!ChatManager.instance.getItemUseEnable()) 
        {
            return;
        }
        if (!isInTurn)
        {
            return;
        }
        if (hasFired)
            return;
        if (RoomManager.instance.IsWatcher)
        {
            return;
        }
        if (itemPos >= listUseItem.Length)
        {
            return;
        }

        var gameItems = ChatManager.instance.getGameUseItems();
        uint key = itemPos;
        if (!gameItems.ContainsKey(key))
        {
            return;
        }

        uint itemID = gameItems[key];

        var ItemDataTable = TableDataManager.instance.getTableData("ItemDataTable");
        if (ItemDataTable.ContainsKey((int)itemID))
        {
            var data = ItemDataTable[(int)itemID];
            if (data != null)
            {
                ItemDataInfo itemInfo = (ItemDataInfo)data;
                Player p = tankController.GetComponent<Player>();
                if (p != null)
                {
                    CastSkill skill = p.GetComponent<CastSkill>();
                    Vector3 Target = skill.shootSpot.transform.position;

                    // The item's skillID is requested from the tank's shoot spot in its current
                    // release direction at maximum power, tagged with a fresh SSID from CastSkill.
                    ulong ssID = skill.generateSkillSSID();
                    p.GetComponent<PlayerController>().requestFire(itemInfo.skillID, Target, skill.releaseDir, skill.maxPower, ssID);
                    var userItemPos = (key + 1).ToString();
                    KBEngine.Event.fireAll("useItem", userItemPos);
                    
                }
            }
        }
    }

    /// <summary>
    /// Redraws slot icons from ChatManager's slot-to-item map: slots with no entry or item id 0
    /// hide their icon, and each slot below four with a non-zero id loads its icon asynchronously
    /// and shows it.
    /// </summary>
    private void updateUseItem()
    {
        if (!ChatManager.instance.getItemUseEnable())
        {
            return;
        }
        if (RoomManager.instance.IsWatcher)
        {
            for (int i = 0; i < listUseItem.Length; ++i)
            {
                Transform tsf = listUseItem[i].transform.FindChild("bg_icon/icon_item");
                tsf.GetComponent<Image>().sprite = spriteItemDisable;
                tsf.gameObject.SetActive(true);
            }
            return;
        }
        var gameItems = ChatManager.instance.getGameUseItems();
        for (int i = 0; i < listUseItem.Length; ++i )
        {
            if (!gameItems.Any((a) => a.Key == i && a.Value != 0))
            {
                listUseItem[i].transform.FindChild("bg_icon/icon_item").gameObject.SetActive(false);
            }
        }

        foreach (var item in gameItems)
        {
            if (item.Key < listUseItem.Length)
            {
                if (item.Value > 0)
                {
                    int index = (int)item.Key;
                    var tsf = listUseItem[index].transform.FindChild("bg_icon/icon_item");
                    var img = tsf.GetComponent<Image>();
                    ResourceHelper.instance.getItemIcon((int)item.Value, (sp =>
                    {
                        // The sprite is assigned only when it differs from the current one.
                        if (img.sprite != sp)
                        {
                            img.sprite = sp;
                        }
                    }));
                    tsf.gameObject.SetActive(true);
                }
            }
        }
    }

    public void onUseItemRst(string itemPos, int opResult)
    {
        // itemPos arrives 1-based, as onBtnUseItem sent it, so one is subtracted to get the slot
        // key before the slots are redrawn; an empty string changes nothing.
        if (itemPos.Length > 0)
        {
            uint iItemPos = uint.Parse(itemPos);
            ChatManager.instance.delGameUseItems(iItemPos - 1);
            updateUseItem();
        }
    }

    public void turnStart(int id)
    {
        // Only the local entity's turn enables the controls and clears hasFired, allowing one new
        // charge this turn.
        if (id == KBEngineApp.app.entity_id)
        {
            isInTurn = true;
            hasFired = false;
            enableQuit = true;
            setButtonEnable(true);
        }
    }

    public void turnEnd(int id)
    {
        // Held move and gun buttons are released on the controller and their flags cleared; an
        // unfinished charge is dropped without firing, since powerState 0 also stops
        // refreshPowerText.
        if (id == KBEngine.KBEngineApp.app.entity_id)
        {
            isInTurn = false;

            if (isMovePressed)
            {
                tankController.moveLeftUp();
                isMovePressed = false;
            }
			
            if (isGunPressed)
            {
                tankController.GunUpUp();
                isGunPressed = false;
            }

            if (isPowerPressed)
            {
                powerState = 0;
                isPowerPressed = false;
            }
            setButtonEnable(false);
        }
    }

    /// <summary>
    /// Bullet swap and item slots are not switched here; their handlers check isInTurn and hasFired
    /// instead.
    /// </summary>
    private void setButtonEnable(bool enable)
    {
        btPower.interactable = enable;

        btLeft.interactable = enable;
        btRight.interactable = enable;
        btUp.interactable = enable;
        btDown.interactable = enable;
        btQuit.interactable = enable;
        btNextTurn.interactable = enable;
    }

    private void onNextTurn()
    {
        // Sends nextTurn with the local player's id and 0 as the second argument.
        KBEngine.Event.fireIn("nextTurn", player.playerID, 0f);
    }

    public void onBalanceResult(bool isWin, List<object> result)
    {
        // Same release of held buttons as turnEnd, applied for every balance result without
        // checking whose turn it was.
        if(isMovePressed)
        {
            tankController.moveLeftUp();
            isMovePressed = false;
        }

        if(isGunPressed)
        {
            tankController.GunUpUp();
            isGunPressed = false;
        }

        if (isPowerPressed)
        {
            powerState = 0;
            isPowerPressed = false;
        }
        setButtonEnable(false);
    }

    /// <summary>
    /// Called every frame from RefreshUI with the controller's gunAngle; 45 becomes "45°".
    /// </summary>
    public void updateGunAngle(int angle)
    {
        txtGunAngle.text = angle+"°";
    }

    public void onBtnMapSwitch()
    {
        // show is true when the map image was visible; the map is then hidden, the player list
        // shown, and the button switched to its player-list look.
        bool show = this.smallMapImg.gameObject.activeSelf ? true : false;
        this.smallMapImg.gameObject.SetActive(!show);
        this.playerInfoTrans.gameObject.SetActive(show);
        updateMinimapSwitchBtnState(show);
    }

    void updateMinimapSwitchBtnState(bool showPlayer)
    {
        // The pressed sprite is always the other view's look, so the two stored sprites trade
        // places on each switch.
        if (showPlayer)
        {
            minimapSwitchBtn.image.sprite = playerBtnSprite;
            minimapSwitchBtn.spriteState = new SpriteState { pressedSprite = minimapBtnSprite };
        }
        else
        {
            minimapSwitchBtn.image.sprite = minimapBtnSprite;
            minimapSwitchBtn.spriteState = new SpriteState { pressedSprite = playerBtnSprite };
        }
    }

    void updatePlayerInfo()
    {
        if (!isInitPlayerInfo)
        {
            return;
        }
        if (RoomManager.instance.players == null)
        {
            return;
        }
        // Throttled to once every 0.2 seconds; the alive/total text, such as 3/4 with one tank
        // dead, updates even while the map view is shown, but health bars only update when the
        // player list is visible.
        if (Time.time - flushPlayerInfoTime < 0.2)
        {
            return;
        }
        flushPlayerInfoTime = Time.time;
        // Sorted self first, then teammates, then by playerID, matching the order initPlayerInfo
        // laid the rows out in.
        var list = RoomManager.instance.players.Values.OrderByDescending(a => RoomManager.instance.isSelf(a.playerID))
                   .ThenByDescending(b => RoomManager.instance.isTeamMember(b.playerID))
                   .ThenBy(c => c.playerID).ToList();
        playerCountText.text = string.Format("{0}/{1}", list.Count((a) => !a.isDie), list.Count);

        if (playerInfoTrans == null)
        {
            return;
        }
        if (!playerInfoTrans.gameObject.activeInHierarchy)
        {
            return;
        }
        int actCount = 0;
        int aliveCount = 0;
        foreach (TankController a in list)
        {
            Entity player = KBEngineApp.app.findEntity(a.playerID);
            {
                object temp;
                // A player missing hp or maxHP is skipped, and its row index goes to the next
                // player.
                if ((temp = player.getDefinedProperty("hp")) == null) continue;
                float hp = (float)temp;

                if ((temp = player.getDefinedProperty("maxHP")) == null) continue;
                float maxHP = (float)temp;

                if (!a.isDie)
                {
                    aliveCount++;
                }
                Slider sliderBlood = playerObjList[actCount].transform.FindChild("bar_blood_B").GetComponent<Slider>();
                sliderBlood.interactable = false;

                // Health ratio; 300 of 500 gives 0.6.
                sliderBlood.value = hp / maxHP;

                actCount++;
            }
        }
        // Rows past the last updated player are hidden.
        for (int i = actCount; i < playerObjList.Length; i++)
        {
            playerObjList[i].SetActive(false);
        }
    }

    public bool setMiniMap(RenderTexture renderTexture)
    {
        // Returns false if called before Start found the minimap image, telling the caller the
        // texture was not attached.
        if (!smallMapImg)
        {
            return false;
        }
        smallMapImg.texture = renderTexture;
        return true;
    }

    public void introduceEnd()
    {
        enableQuit = true;
        //进入不退出的阶段的退出按钮放入等第一个操作完成再能点击
        btQuit.interactable = true;
    }
	
    //面板
    PlayerController tankController;
    /// <summary>
    /// Tank components cached by onInit; null for watchers and until the main role exists.
    /// </summary>
    Movable mover;
    Hurter hurter;
    Player player;

    /// <summary>
    /// spSlider is the live charge, spLastSlider the previous shot's strength, mpSlider the
    /// remaining move distance; the wind sliders are set by refreshWind.
    /// </summary>
    Slider mpSlider, spSlider, leftWindSlider, rightWindSlider,spLastSlider;
    
    Button btMainBullet, btViceBullet,btPower,btLeft, btRight, btUp, btDown;

	
    Sprite spriteMainFlag;
    Sprite spriteItemDisable;
    Sprite spriteBulletDisable;
    Sprite spriteViceFlag;

    Button btQuit,btNextTurn;

    Text txtGunAngle;//炮口的角度

    int powerState = 0;//0未按下,1按下
    float lastPowerRatio = 0;//上一次未按下时力度的比值
    bool isInit = false; //是否初始化

    bool isInTurn = false; //在轮到我走的时候为真，非我的轮到时为假
    bool isMovePressed = false;//在移动按下为真
    bool isGunPressed = false;//在升降炮筒按下为真
    bool isPowerPressed = false;//在蓄力按下时为真
    //小地图图片
    RawImage smallMapImg;

    //主炮图片
    Sprite mainGunSprite;
    Sprite vicGunSprite;

    /// <summary>
    /// Set on charge press and cleared only by turnStart.
    /// </summary>
    bool hasFired; //本回合已经开过炮了
    private float flushPlayerInfoTime;//减少玩家刷新次数，减少性能消耗

    Button minimapSwitchBtn;
    Sprite minimapBtnSprite;
    Sprite playerBtnSprite;

    Transform miniMapTrans;
    Transform playerInfoTrans;
    /// <summary>
    /// Eight rows, filled in sorted order by initPlayerInfo.
    /// </summary>
    GameObject[] playerObjList = new GameObject[8];
    Text playerCountText;

    bool isInitPlayerInfo = false;
    /// <summary>
    /// Gate for onQuitBtnDown, separate from the button's interactable state.
    /// </summary>
    bool enableQuit = false;
}
