/*
 * Runs the main lobby screen: a top bar (score, gold, diamonds, level and exp, daily star chest),
 * a row of bottom buttons, and four swipeable pages (rank, hall, shop, daily) held by a
 * ScrollPanels object placed under the base UI root. Awake builds the controls and pages, and
 * Start registers KBEngine out-events and fills the bar from the player entity; onMainRoleInited
 * retries that fill if the player was not ready yet. Buttons route through moveToPanel, and the
 * page-changed listener updates button sprites and per-page content, then restarts onPanelChenged,
 * which fires a ready or free table state in from the page shown. Shop tab requests are queued by
 * setShopType and consumed once by updateShopInfo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using StarForce;
using TDTank;
using LitJson;
using DG.Tweening;

public class MainPanelCtrl : MonoBehaviour{
    /// <summary>
    /// Number of star images on the daily bar and the length of starObjList; onStarUpdate also
    /// derives chest indices from it (taskStarMax - 1 = 2, taskStarMax - 2 = 1).
    /// </summary>
    private const int taskStarMax = 3;

    private GameObject topPanelObj;
    private GameObject bottomPanelObj;

    public Sprite spriteBtnSelect;
    public Sprite spriteBtnNormal;
    private Sprite spriteBtnRoom;
    private Sprite spriteBtnHall;

    public Sprite iconStarBG;
    public Sprite iconStar;
    public Sprite iconStarFix;
    public Material MaterExpFull;
    private Material MaterExpNormal;
    public Sprite BG;
    private GameObject blurBGGO;

    //当前界面显示类型
    private BottomBtnType currentPanelType = BottomBtnType.BottomBtnType_main;
    /// <summary>
    /// Indexed by (int)BottomBtnType and sized to BottomBtnType_max; initBottomCtrl fills the slots
    /// for main, daily, rankPanel, mail, score, store and set.
    /// </summary>
    private GameObject[] bottomBtnList = new GameObject[(int)BottomBtnType.BottomBtnType_max];

    //个人信息控件
    private GameObject playerObj;
    private GameObject diamondObj;
    private GameObject goldObj;
    private GameObject scoreObj;

    private GameObject[] starObjList = new GameObject[taskStarMax];
    private GameObject[] boxObjList = new GameObject[3];
    private GameObject starAnimObj;
    private Slider playerExpSlider;
    private Text nameText;
    /// <summary>
    /// Latest flag from onRefreshRoom; showBackRoomEffect decides from this field, not from its own
    /// parameter.
    /// </summary>
    private bool showBackEffect;
    private GameObject backRoomObjEffect;
    private GameObject bg;

    private ScrollPanels scrollPanels;
    private List<BottomBtnType> scrollPanelList;
    //重置shop界面用到的状态
    private ShopTabType? shopTabType;
    /// <summary>
    /// Scroll position handed to the shop together with shopTabType.
    /// </summary>
    private float goldVerticalNormalizedPosition;
    /// <summary>
    /// The running onPanelChenged coroutine, kept so each new page change can stop the previous one
    /// and only the last page shown is acted on.
    /// </summary>
    private Coroutine coroutPanelChenge;

    private FeedbackPanelCtrl feedbackPanelCtrl;
    private LevelUpgradeCtrl upgradeCtrl;
    private GameObject FriendTipObj;

    private GameObject backRoomLeftObj;
    private GameObject backRoomRightObj;
    private Button backLeftBtn;
    private Button backRightBtn;

    /// <summary>
    /// Set by initData once a Player entity is found, so onMainRoleInited does not fill the data a
    /// second time.
    /// </summary>
    private bool bInited = false;

    /// <summary>
    /// The list order is the page index: rank 0, hall 1, shop 2, daily 3. It must match the prefab
    /// order given to scrollPanels.init, whose start index 1 is the hall.
    /// </summary>
    public MainPanelCtrl()
    {
        //初始化需要左右滑动的界面
        List<BottomBtnType> list = new List<BottomBtnType>();
        list.Add(BottomBtnType.BottomBtnType_rankPanel);
        list.Add(BottomBtnType.BottomBtnType_main);
        list.Add(BottomBtnType.BottomBtnType_store);
        list.Add(BottomBtnType.BottomBtnType_daily);
        this.scrollPanelList = list;
    }

    /// <summary>
    /// Order matters: the two roots must be found before initControl and initBottomCtrl search
    /// under them, and MoneyAnimMgr is added here because onStarCoroutine reaches it through
    /// MoneyAnimMgr.Instance.
    /// </summary>
    void Awake()
    {
        loadLocalImage();
        topPanelObj = transform.Find("main_resource").gameObject;
        bottomPanelObj = transform.Find("main_function/panel_btn_function").gameObject;

        initScrollPanels();
        initBG();
        initControl();
        initBottomCtrl();

        gameObject.AddComponent<MoneyAnimMgr>();
    }


    // Use this for initialization
    void Start(){
        initEvents();
        initData();
    }

    void OnDisable()
    {
        // Stops the star reward and ready-state coroutines, so they never finish while the panel
        // is disabled; a star reward cut short takes its popup and blur away at once.
        StopAllCoroutines();
        if (starAnimObj != null && starAnimObj.activeSelf)
        {
            Destroy(starAnimObj);
            enableBlurBG(false);
        }
    }

    void Update()
    {
        if (RoomManager.instance != null && RoomManager.instance.isGuideMode() && Input.GetMouseButtonDown(0))
        {
            //录制交互
            string evtName = "guide_event_left_mouse_press_down";
            GuideSectionManager.instance.fireOutGuideEvent(evtName);
        }
    }


    void OnDestroy()
    {
        // The swipe pages, the background and the blur live under the base UI root, not under this
        // object, so they have to be destroyed here.
        if (scrollPanels)
        {
            GameObject.Destroy(scrollPanels.gameObject);
        }
        if (bg)
        {
            GameObject.Destroy(bg);
        }
        if (blurBGGO)
        {
            GameObject.Destroy(blurBGGO);
        }
        // Removes every out-event registration made in initEvents, so no handler is called on a
        // destroyed panel.
        KBEngine.Event.deregisterOut(this);
    }

    /// <summary>
    /// Handlers are bound by method name strings, so renaming any of the public handlers below
    /// requires changing the matching string here too.
    /// </summary>
    private void initEvents()
    {
        KBEngine.Event.registerOut("onMainRoleInited", this, "onMainRoleInited");

        KBEngine.Event.registerOut("eventStarUpdate", this, "onStarUpdate");
        KBEngine.Event.registerOut("onRefreshDiamond", this, "onRefreshDiamond");
        KBEngine.Event.registerOut("eventDiamondIncrease", this, "onDiamondIncrease");
        KBEngine.Event.registerOut("eventDiamondUpdate", this, "onDiamondUpdate");

        KBEngine.Event.registerOut("onRefreshGold", this, "onRefreshGold");
        KBEngine.Event.registerOut("eventTaskReward", this, "onTaskReward");

        KBEngine.Event.registerOut("onRefreshPlayerExp", this, "onRefreshPlayerExp");
        KBEngine.Event.registerOut("onRefreshPlayerLevel", this, "onRefreshPlayerLevel");

        KBEngine.Event.registerOut("eventPackChange", this, "onShopChange");

        KBEngine.Event.registerOut("onGetDailyContinuWinReward", this, "onGetDailyContinuWinReward");
        KBEngine.Event.registerOut("onRefreshName", this, "onRefreshName");
        KBEngine.Event.registerOut("onRefreshRoom", this, "onRefreshRoom");

        KBEngine.Event.registerOut("onLoadDailytaskTipsPanel", this, "onLoadDailytaskTipsPanel");
        KBEngine.Event.registerOut("onGiftBagRes", this, "onGiftBagRes");

        KBEngine.Event.registerOut("finishGuide", this, "finishGuide");
    }

    /// <summary>
    /// Loads the localized hall and room button sprites asynchronously; an empty localized name
    /// skips that load. Each callback calls updateLoadImgName, which picks whichever sprite fits
    /// the current state, so the order the loads finish in does not matter.
    /// </summary>
    private void loadLocalImage()
    {
        string imgSprite = LocalImgUtil.getText("Main.txtRoom");
        if (!string.IsNullOrEmpty(imgSprite))
        {
            ResourceLoader.loadResource("Art/UI/" + imgSprite + ".png", typeof(Sprite), delegate (object go) {
                spriteBtnRoom = go as Sprite;
                updateLoadImgName();
            });
        }
        imgSprite = LocalImgUtil.getText("Main.txtHall");
        if (!string.IsNullOrEmpty(imgSprite))
        {
            ResourceLoader.loadResource("Art/UI/" + imgSprite + ".png", typeof(Sprite), delegate (object go) {
                spriteBtnHall = go as Sprite;
                updateLoadImgName();
            });
        }

    }

    /// <summary>
    /// Wires the top bar buttons and caches the controls that later handlers write to; it must run
    /// before initData or the events touch these fields.
    /// </summary>
    private void initControl()
    {
        //专属等级
        topPanelObj.transform.FindChild("bg_player_exp").GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnLevelup();
        });
        //专属星级
        topPanelObj.transform.FindChild("bar_taskreward").GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnTaskStar();
        });

        //增加金币
        topPanelObj.transform.FindChild("bar_gold/btn_add").GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnAddGold();
        });
        //增加钻石
        topPanelObj.transform.FindChild("bar_diamond/btn_add").GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnAddDiamond();
        });

        GameObject GiftBagBtn = transform.FindChild("GiftBagButton").gameObject;

        //增加礼包
        GiftBagBtn.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnGiftBag();
        });

        diamondObj = topPanelObj.transform.FindChild("bar_diamond").gameObject;
        goldObj = topPanelObj.transform.FindChild("bar_gold").gameObject;
        scoreObj = topPanelObj.transform.FindChild("bar_score").gameObject;

        playerObj = topPanelObj.transform.FindChild("bg_player_exp").gameObject;
        nameText = playerObj.transform.FindChild("txt_name").GetComponent<Text>();
        playerExpSlider = playerObj.transform.FindChild("player_exp").GetComponent<Slider>();
        
        playerExpSlider.interactable = false;
        
        // Keeps the slider fill's normal material so checkUpGradeAnim can switch back from
        // MaterExpFull.
        Transform tr = playerObj.transform.FindChild("player_exp/Fill Area/Fill");
        if (tr != null)
        {
            MaterExpNormal = tr.GetComponent<Image>().material;
        }

        // The back-to-hall tips start hidden; showBackRoomEffect turns them on when the player is
        // on another page.
        backRoomLeftObj = transform.FindChild("backroom_tips/BackRoom_tips_left").gameObject;
        backRoomLeftObj.SetActive(false);
        backRoomRightObj = transform.FindChild("backroom_tips/BackRoom_tips_right").gameObject;
        backRoomRightObj.SetActive(false);

        backRoomObjEffect = bottomPanelObj.transform.FindChild("bt_hall/eff").gameObject;
        backRoomObjEffect.SetActive(false);

        backLeftBtn = transform.FindChild("backroom_tips/BackRoom_tips_left/Button").GetComponent<Button>();
        backLeftBtn.onClick.AddListener(
            delegate ()
            {
                onBackRoomLeftClick();
            });

        backRightBtn = transform.FindChild("backroom_tips/BackRoom_tips_right/Button").GetComponent<Button>();
        backRightBtn.onClick.AddListener(
            delegate ()
            {
                onBackRoomRightClick();
            });


        // Tapping a resource bar opens the shared tip panel, placed at that bar's local x position
        // by onBtnResTips.
        scoreObj.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnResTips((int)Main_Btn_Tip_Type.ShowScore);
        });
        goldObj.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnResTips((int)Main_Btn_Tip_Type.ShowMoney);
        });
        diamondObj.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnResTips((int)Main_Btn_Tip_Type.ShowDiamond);
        });
        

        //每日登陆
        for (int i = 0; i < taskStarMax; i++)
        {
            starObjList[i] = topPanelObj.transform.FindChild("bar_taskreward/img_star" + i).gameObject;
        }

        // Box names are numbered from 1, so boxObjList[0] holds img_box_1 and boxObjList[2] holds
        // img_box_3.
        for (int i = 0; i < 3; i++)
        {
            boxObjList[i] = topPanelObj.transform.FindChild("bar_taskreward/img_box/img_box_" + (i + 1)).gameObject;
        }

        // FriendTip arrives asynchronously and is stretched to fill this panel; until then
        // FriendTipObj is null, which the page-change listener checks for.
        ResourceLoader.loadUIResource("Common/FriendTip", delegate (GameObject go)
        {
            this.FriendTipObj = go;
            RectTransform rt = go.transform as RectTransform;
            rt.SetParent(transform);
            rt.localScale = Vector3.one;
            rt.offsetMax = Vector2.zero;
            rt.offsetMin = Vector2.zero;
        });
    }

    /// <summary>
    /// Caches the bottom buttons by type and attaches one click handler to each type from
    /// BottomBtnType_mail up to BottomBtnType_max.
    /// </summary>
    private void initBottomCtrl()
    {
        bottomBtnList[(int)BottomBtnType.BottomBtnType_main] = bottomPanelObj.transform.FindChild("bt_hall").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_daily] = bottomPanelObj.transform.FindChild("bt_daily").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_rankPanel] = bottomPanelObj.transform.FindChild("bt_leaderboard").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_mail] = bottomPanelObj.transform.FindChild("bt_mail").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_score] = bottomPanelObj.transform.FindChild("bt_score").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_store] = bottomPanelObj.transform.FindChild("bt_shop").gameObject;
        bottomBtnList[(int)BottomBtnType.BottomBtnType_set] = bottomPanelObj.transform.FindChild("bt_set").gameObject;

        for (BottomBtnType i = BottomBtnType.BottomBtnType_mail; i < BottomBtnType.BottomBtnType_max; i++)
        {
            // Copies the loop variable so each delegate captures its own button type rather than
            // the value the loop ends with.
            BottomBtnType temp = i;
            Button btn = bottomBtnList[(int)i].GetComponent<Button>();
            btn.onClick.AddListener(delegate ()
            {
                int curIndex = scrollPanels.getCurIndex();
                BottomBtnType curType = getBottomBtnType(curIndex);
                // Entering the shop from another page resets it to the tank tab with position 1.0
                // and applies that at once, before the move starts.
                if (temp == BottomBtnType.BottomBtnType_store && curType != BottomBtnType.BottomBtnType_store)
                {
                    setShopType(ShopTabType.ShopTabType_tank, 1.0f);
                    int storeIndex = getScrollPanelIndex(BottomBtnType.BottomBtnType_store);
                    updateShopInfo(storeIndex);
                }
                moveToPanel(temp);
            });
        }
    }

    /// <summary>
    /// Shows the room sprite while a RoomInfoPanelCtrl in the base root is active, otherwise the
    /// hall sprite. The name comparison skips reassigning a sprite that is already shown, and
    /// nothing changes while the chosen sprite has not loaded yet.
    /// </summary>
    private void updateLoadImgName()
    {
        if (this.transform == null)
        {
            return;
        }

        Sprite sprite = spriteBtnHall;
        RoomInfoPanelCtrl panelCtrl = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
        if (panelCtrl != null && panelCtrl.gameObject.activeSelf)
        {
            sprite = spriteBtnRoom;
        }

        Transform trans = this.transform.Find("main_function/panel_btn_function/bt_hall/img_hall");
        if (trans != null && sprite != null)
        {
            if (trans.GetComponent<Image>().sprite == null || trans.GetComponent<Image>().sprite.name != sprite.name)
            {
                trans.GetComponent<Image>().sprite = sprite;
            }            
        }

    }
    /// <summary>
    /// Retries initData when the main role arrives after Start found no Player entity.
    /// </summary>
    public void onMainRoleInited(string strEntityType)
    {
        if (!bInited)
        {
            initData();
        }
    }

    /// <summary>
    /// Does nothing unless the current player entity's class is Player; bInited is set before the
    /// properties are read, so a later onMainRoleInited does not repeat this.
    /// </summary>
    private void initData()
    {
        Entity player = KBEngine.KBEngineApp.app.player();
        if (player == null || player.className != "Player")
        {
            UnityEngine.Debug.Log("player entity is null in maininit");
            return;
        }

        bInited = true;
        int score = (int)player.getDefinedProperty("score");
        scoreObj.transform.FindChild("Text").GetComponent<Text>().text = score.ToString();
        
        ResourceHelper.instance.getScoreIcon(score, delegate(Sprite sprite) {
            scoreObj.transform.FindChild("icon_score").GetComponent<Image>().sprite = sprite;
        });


        nameText.text = (string)player.getDefinedProperty("name");

        //进入大厅
        bottomBtnList[(int)BottomBtnType.BottomBtnType_main].GetComponent<Image>().sprite = spriteBtnSelect;
        GameObject GiftBagBtn = transform.FindChild("GiftBagButton").gameObject;
        // The gift bag button stays hidden during the guide; finishGuide shows it again.
        if (RoomManager.instance != null && RoomManager.instance.isGuideMode())
        {
            GiftBagBtn.SetActive(false);
        }
        else
        {
            GiftBagBtn.SetActive(true);
        }

        // Moves to the hall page and sets the hall sprite on its button.
        enterMainPanel(null, true);

        // Fills diamonds, stars, gold, the daily red dot and the level bar from current data,
        // since the matching events may already have fired before this panel registered for them.
        onDiamondUpdate();
        onStarUpdate();
        showGold();
        bool bTips = TaskInfoMgr.Instance.getRewardFlag();
        onTaskReward(bTips);

        showPlayerLevelInfo();
    }

    /// <summary>
    /// Creates a full-screen sliced background under the base UI root, set as its first child so it
    /// draws behind the other base UI; OnDestroy removes it.
    /// </summary>
    private void initBG()
    {
        bg = new GameObject("BG");
        bg.layer = LayerMask.NameToLayer("UI");
        bg.transform.SetParent(UIManager.instance.getBaseUIRoot());
        bg.transform.SetAsFirstSibling();
        RectTransform trans = bg.AddComponent<RectTransform>();
        trans.offsetMin = Vector2.zero;
        trans.offsetMax = Vector2.zero;
        trans.anchorMin = Vector2.zero;
        trans.anchorMax = Vector2.one;
        trans.localScale = Vector3.one;
        Image image = bg.AddComponent<Image>();
        image.sprite = BG;
        image.type = Image.Type.Sliced;
    }

    //初始化大厅背景模糊
    private void createBlurBG()
    {
        blurBGGO = new GameObject("Blur", new System.Type[] { typeof(Image), typeof(Canvas) });
        blurBGGO.transform.SetParent(UIManager.instance.getBaseUIRoot());
        blurBGGO.layer = LayerMask.NameToLayer("UI");


        RectTransform rtfm = blurBGGO.transform as RectTransform;
        rtfm.localScale = Vector3.one;
        rtfm.anchorMin = Vector2.zero;
        rtfm.anchorMax = Vector2.one;
        rtfm.offsetMin = Vector2.zero;
        rtfm.offsetMax = Vector2.zero;

        Image image = blurBGGO.GetComponent<Image>();
        image.color = new Color() { a = 0.0f };

        Canvas cv = blurBGGO.GetComponent<Canvas>();
        cv.overrideSorting = true;
        cv.sortingLayerName = "main";
        ResourceManager.instance.loadResource("Art/UI/Main/Blur.mat", typeof(Material), delegate (object o)
        {
            if (o == null)
            {
                return;
            }
            image.material = o as Material;
        });



    }

    /// <summary>
    /// Shows or hides the blur. Hiding, whether or not the blur was ever built, also calls
    /// MsgboxManager.checkMsgInfo; enabling it the first time creates it, and a new GameObject
    /// starts active.
    /// </summary>
    public void enableBlurBG(bool isEnable)
    {
        if (blurBGGO)
        {
            blurBGGO.SetActive(isEnable);

            if (MsgboxManager.instance && !isEnable)
            {
                MsgboxManager.instance.checkMsgInfo();
            }

        }
        else
        {
            if (isEnable)
            {
                createBlurBG();
            }
            else
            {
                if (MsgboxManager.instance)
                {
                    MsgboxManager.instance.checkMsgInfo();
                }
            }
        }

    }

    /// <summary>
    /// Guide events are fired both before the check and after the panel opens. When the exp is not
    /// enough, tip type 4 (the level tip) is shown instead of the upgrade panel.
    /// </summary>
    private void onBtnLevelup()
    {
        if (RoomManager.instance.isGuideMode())
        {
            //录制交互
            string evtName = "guide_event_click_upgrade_btn";
            GuideSectionManager.instance.fireOutGuideEvent(evtName);
        }

        if (!checkLevelUP())
        {
            onBtnResTips(4, "");
            return;
        }

        if (upgradeCtrl == null)
        {
            // The controller is looked up in the tip root once and cached for later clicks.
            upgradeCtrl = UIManager.instance.getPanelInTip<LevelUpgradeCtrl>();
        }

        upgradeCtrl.gameObject.SetActive(true);
        upgradeCtrl.gameObject.transform.SetAsLastSibling();
        upgradeCtrl.showUpgradeInfo();

        if (RoomManager.instance.isGuideMode())
        {
            //录制交互
            string evtName = "guide_event_open_upgradeLevel";
            GuideSectionManager.instance.fireOutGuideEvent(evtName);
        }
    }

    /// <summary>
    /// True when the player's exp reaches the exp listed for the current level in LevelRewardTable,
    /// e.g. a level whose row says 1000 with exp 1200 gives true; a level missing from the table
    /// gives false.
    /// </summary>
    private bool checkLevelUP()
    {

        uint level = (uint)KBEngine.KBEngineApp.app.player().getDefinedProperty("level");
        uint exp = (uint)KBEngine.KBEngineApp.app.player().getDefinedProperty("exp");

        Dictionary<int, object> configList = TableDataManager.instance.getTableData("LevelRewardTable");
        if (!configList.ContainsKey((int)level))
        {
            return false;
        }
        object obj;
        configList.TryGetValue((int)level, out obj);
        LevelRewardDataInfo info = (LevelRewardDataInfo)obj;
        return exp >= info.exp;
    }

    /// <summary>
    /// Three cases: every star reward row already claimed (starReward at least the table's row
    /// count) shows the star tip with argument 1; fewer than three stars shows the star tip with no
    /// argument; otherwise it fires dailyContinueWinReward in, and the result comes back through
    /// onGetDailyContinuWinReward.
    /// </summary>
    private void onBtnTaskStar()
    {
        int starNum = TaskInfoMgr.Instance.getStarNum();
        int starReward = TaskInfoMgr.Instance.getStarReward();
        Dictionary<int, object> configList = TableDataManager.instance.getTableData("StarRewardTable");
        if (starReward >= configList.Count)
        {
            onBtnResTips((int)Main_Btn_Tip_Type.ShowStarBox, "1");
        }
        else if (starNum != taskStarMax)
        {
            onBtnResTips((int)Main_Btn_Tip_Type.ShowStarBox, string.Empty);
        }
        else {
            KBEngine.Event.fireIn("dailyContinueWinReward");
        }
    }

    private void onBtnAddGold()
    {
        // Queues the gold tab at position 0, where onBtnAddDiamond uses the default 1. The
        // explicit updateShopInfo below covers staying on the shop page, where no page change
        // happens; when a move does happen, the page-changed listener also calls updateShopInfo,
        // and whichever call runs first consumes the request.
        setShopType(ShopTabType.ShopTabType_gold, 0);
        int curIndex = scrollPanels.getCurIndex();
        BottomBtnType curType = getBottomBtnType(curIndex);
        if (curType != BottomBtnType.BottomBtnType_store)
        {
            moveToPanel(BottomBtnType.BottomBtnType_store);
        }
        int storeIndex = getScrollPanelIndex(BottomBtnType.BottomBtnType_store);
        updateShopInfo(storeIndex);
    }
    
    private void onBtnAddDiamond()
    {
        // Same as onBtnAddGold but with the default position 1.
        setShopType(ShopTabType.ShopTabType_gold);
        int curIndex = scrollPanels.getCurIndex();
        BottomBtnType curType = getBottomBtnType(curIndex);
        if (curType != BottomBtnType.BottomBtnType_store)
        {
            moveToPanel(BottomBtnType.BottomBtnType_store);
        }
        int storeIndex = getScrollPanelIndex(BottomBtnType.BottomBtnType_store);
        updateShopInfo(storeIndex);
    }

    /// <summary>
    /// Reactivates a GiftBagPanel found directly under the base UI root; otherwise asks UIManager
    /// to show the prefab under the tip root.
    /// </summary>
    private void onBtnGiftBag()
    {
        Transform baseUIRoot = UIManager.instance.getBaseUIRoot();
        Transform giftBagPanel = baseUIRoot.Find("GiftBagPanel");
        if (giftBagPanel != null)
        {
            giftBagPanel.gameObject.SetActive(true);
        }
        else
        {
            UIManager.instance.showUI("Main/GiftBagPanel", UIManager.instance.getTipUIRoot());
        }
    }

    /// <summary>
    /// Opens the shop on the item tab, applying the tab the same way as the add-gold and
    /// add-diamond buttons.
    /// </summary>
    public void onBtnRoomPropClick()
    {
        setShopType(ShopTabType.ShopTabType_item);
        moveToPanel(BottomBtnType.BottomBtnType_store);
        int storeIndex = getScrollPanelIndex(BottomBtnType.BottomBtnType_store);
        updateShopInfo(storeIndex);
    }

    /// <summary>
    /// Only records the request; nothing changes on screen until updateShopInfo consumes it.
    /// </summary>
    public void setShopType(ShopTabType tabType, float goldVertical = 1)
    {
        shopTabType = tabType;
        goldVerticalNormalizedPosition = goldVertical;
    }

    public void onDiamondUpdate()
    {
        // The diamond count shown is the player's cash property.
        ulong cash = (ulong)KBEngine.KBEngineApp.app.player().getDefinedProperty("cash");
        onRefreshDiamond(cash);
    }

    public void onRefreshDiamond(ulong diamond)
    {
        diamondObj.transform.FindChild("Text").GetComponent<Text>().text = diamond.ToString();
    }

    /// <summary>
    /// Adds to the number already shown instead of re-reading the entity, e.g. shown "120" plus 30
    /// gives "150". Text that does not parse as an int counts as 0, so only the increase is shown.
    /// </summary>
    public void onDiamondIncrease(ulong diamond)
    {
        Text text = diamondObj.transform.FindChild("Text").GetComponent<Text>();

        int shownDiamond = 0;
        int.TryParse(text.text, out shownDiamond);
        text.text = ((ulong)shownDiamond + diamond).ToString();

    }
    /// <summary>
    /// When every reward row is claimed, all three stars show iconStarFix; otherwise the first
    /// starNum stars are lit, so starNum 2 lights stars 0 and 1 and leaves star 2 on the background
    /// sprite.
    /// </summary>
    public void onStarUpdate()
    {
        //星星更新
        int starNum = TaskInfoMgr.Instance.getStarNum();
        int starReward = TaskInfoMgr.Instance.getStarReward();
        Dictionary<int, object> configList = TableDataManager.instance.getTableData("StarRewardTable");
        for (int i = 0; i < starObjList.Length; i++)
        {
            if (starReward >= configList.Count)
            {
                starObjList[i].GetComponent<Image>().sprite = iconStarFix;
            }
            else {
                starObjList[i].GetComponent<Image>().sprite = i < starNum ? iconStar : iconStarBG;
            }
        }

        //宝箱更新
        int chestNum = 0;
        if (starReward >= configList.Count)
        {
            chestNum = taskStarMax - 1;
        }
        else if (starNum == starObjList.Length)
        {
            chestNum = taskStarMax - 2;
        }

        for (int i = 0; i < boxObjList.Length; i++)
        {
            boxObjList[i].SetActive(i == chestNum);
        }

        // The chest popup is preloaded once at most one star is missing, e.g. starNum 2 gives 3 -
        // 2 = 1 and starts the load.
        if (starObjList.Length - starNum <= 1)
        {
            //宝箱预加载
            loadStarRewardPanel();
        }

    }

    /// <summary>
    /// Loads the chest popup once, since a non-null starAnimObj returns early. It is parked
    /// inactive under the tip root until onGetDailyContinuWinReward shows it, and then the hall's
    /// AI tip is cancelled.
    /// </summary>
    private void loadStarRewardPanel()
    {
        if (starAnimObj != null)
        {
            return;
        }

        ResourceLoader.loadUIResource("Main/DailyTaskChestTips", delegate (GameObject go) {
            starAnimObj = go;
            starAnimObj.transform.SetParent(UIManager.instance.getTipUIRoot());//放到更高级的层
            starAnimObj.layer = LayerMask.NameToLayer("UI");
            starAnimObj.transform.localScale = Vector3.one;
            RectTransform trans = starAnimObj.transform as RectTransform;

            trans.offsetMin = Vector2.zero;
            trans.offsetMax = Vector2.zero;
            starAnimObj.AddComponent<DisableEasytouch>();
            MeshRenderer mr = starAnimObj.transform.GetChild(0).GetComponent<MeshRenderer>();
            if (mr != null)
            {
                mr.enabled = true;
            }
            
            starAnimObj.SetActive(false);
            cancelShowAIGuideTip();
        });
    }

    /// <summary>
    /// The argument is not used; showGold re-reads money from the player entity.
    /// </summary>
    public void onRefreshGold(ulong gold)
    {
        showGold();
    }

    /// <summary>
    /// Refreshes the stars, shows the preloaded popup if it has loaded, dims the lobby with the
    /// blur, then runs the reward animation.
    /// </summary>
    public void onGetDailyContinuWinReward()
    {
        onStarUpdate();
        if (starAnimObj != null)
        {
            starAnimObj.SetActive(true);
        }
        enableBlurBG(true);
        StartCoroutine(onStarCoroutine());
    }

    /// <summary>
    /// After 0.7 s, diamonds fly from 60 units above this panel's anchoredPosition plus half its
    /// size (anchoredPosition (0,0) and size (1280,720) give (640,420)) to getDiamondUIPos. After
    /// 2.5 s more, the popup is destroyed so the next reward preloads a fresh one, the blur is
    /// hidden and the hall's AI tip is rescheduled.
    /// </summary>
    IEnumerator onStarCoroutine()
    {
        yield return new WaitForSeconds(0.7f);

        RectTransform rt = GetComponent<RectTransform>();
        Vector2 startPos = rt.anchoredPosition + rt.sizeDelta * 0.5f;
        startPos.y += 60;


        int diamondAdd = TaskInfoMgr.Instance.getDiamondIncrease();

        MoneyAnimMgr.Instance.setAnimData(startPos, getDiamondUIPos(), (uint)diamondAdd, 0);

        yield return new WaitForSeconds(2.5f);
        if (starAnimObj != null)
        {
            Destroy(starAnimObj);
        }
        enableBlurBG(false);
        delayShowAIGuideTip();
    }

    void onCallbackRewardFinish()
    {
        onDiamondUpdate();
    }

    /// <summary>
    /// Any pack change re-reads cash; the operation type and result are not checked.
    /// </summary>
    public void onShopChange(uint opType, uint opResult)
    {
        onDiamondUpdate();
    }

    /// <summary>
    /// Exp and level changes both redraw the whole level bar.
    /// </summary>
    public void onRefreshPlayerExp(uint exp)
    {
        showPlayerLevelInfo();
    }

    public void onRefreshPlayerLevel(uint level)
    {
        showPlayerLevelInfo();
    }

    /// <summary>
    /// Turns the red dot on the daily button on or off.
    /// </summary>
    public void onTaskReward(bool bTips)
    {
        bottomPanelObj.transform.Find("bt_daily/img_flag").gameObject.SetActive(bTips);
    }

    public void onRefreshName(string name)
    {
        nameText.text = name;
    }

    /// <summary>
    /// Creates the swipe pages under the base UI root. The prefab order must match scrollPanelList,
    /// and start index 1 is the hall.
    /// </summary>
    private void initScrollPanels()
    {
        GameObject moveObj = new GameObject("ScrollPanels");
        moveObj.transform.SetParent(UIManager.instance.getBaseUIRoot());
        scrollPanels = moveObj.AddComponent<ScrollPanels>();
        scrollPanels.init(new string[]{ "Main/RankPanel",
            "Main/HallPanel",
            "Main/ShopPanel",
            "Main/DailyTaskPanel"
        }, 1);
        scrollPanels.swipeCompleteShowType = SwipeCompleteShowType.All;
        //监听开始拖动事件
        scrollPanels.onDragStart += onMoveStart;
        //监听页面发生变化事件
        scrollPanels.onPageChanged.AddListener((int lastIndex, int curIndex) => {
            //重置上一界面按钮
            if (lastIndex >= 0 && lastIndex < scrollPanelList.Count)
            {
                BottomBtnType type = getBottomBtnType(lastIndex);
                bottomBtnList[(int)type].GetComponent<Image>().sprite = spriteBtnNormal;
            }
            //设置当前界面按钮
            BottomBtnType curType = getBottomBtnType(curIndex);
            currentPanelType = curType;
            bottomBtnList[(int)curType].GetComponent<Image>().sprite = spriteBtnSelect;

            // The top bar and the friend tip are hidden only on the rank page.
            topPanelObj.SetActive(curType != BottomBtnType.BottomBtnType_rankPanel);
            if (FriendTipObj != null)
            {
                FriendTipObj.SetActive(curType != BottomBtnType.BottomBtnType_rankPanel);
            }            
            // The argument is not read; the back-to-hall tips follow showBackEffect and the page
            // now shown.
            showBackRoomEffect(true);
            //根据当前界面类型，切换不同功能
            switch (curType)
            {
                case BottomBtnType.BottomBtnType_rankPanel:
                    RankPanelCtrl panelCtrl = scrollPanels.getPanel<RankPanelCtrl>(curIndex);
                    panelCtrl.toggleRankInfo();
                        break;
                case BottomBtnType.BottomBtnType_main:
                    // On the hall, guide mode fires a guide event instead of rescheduling the AI
                    // tip.
                    if (RoomManager.instance.isGuideMode())
                    {
                        //录制交互
                        string evtName = "guide_event_click_hall";
                        GuideSectionManager.instance.fireOutGuideEvent(evtName);
                    }
                    else
                    {
                        delayShowAIGuideTip();
                    }
                    break;
                case BottomBtnType.BottomBtnType_store:
                    updateShopInfo(curIndex);
                    break;
                case BottomBtnType.BottomBtnType_daily:
                    DailytaskPanelCtrl dailyCtrl = scrollPanels.getPanel<DailytaskPanelCtrl>(curIndex);
                    if (dailyCtrl)
                    {
                        dailyCtrl.toggleTaskInfo();
                    }
                    
                    if (RoomManager.instance.isGuideMode())
                    {
                        //录制交互
                        string evtName = "guide_event_click_daily_btn";
                        GuideSectionManager.instance.fireOutGuideEvent(evtName);
                    }

                    break;
                
            }

            // Restarts the delayed state sync so rapid swipes act only on the last page shown.
            if (coroutPanelChenge != null)
            {
                StopCoroutine(coroutPanelChenge);
            }
            coroutPanelChenge = StartCoroutine(onPanelChenged());
        });
    }

    /// <summary>
    /// Only asks the room panel to schedule its AI tip while the hall or the settings entry is
    /// current, and only if that panel exists.
    /// </summary>
    public void delayShowAIGuideTip()
    {
        if (currentPanelType == BottomBtnType.BottomBtnType_main || currentPanelType == BottomBtnType.BottomBtnType_set)
        {
            RoomInfoPanelCtrl panelCtrl = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
            if (!panelCtrl)
            {
                return;
            }
            panelCtrl.delayShowAIGuideTip();
        }
    }

    public void cancelShowAIGuideTip()
    {
        cancelShowAIGuideTip(currentPanelType);        
    }

    /// <summary>
    /// Cancels only when the given type is the hall, since the tip belongs to the room panel on
    /// that page.
    /// </summary>
    void cancelShowAIGuideTip(BottomBtnType curType)
    {
        if (curType != BottomBtnType.BottomBtnType_main)
        {
            return;
        }
        RoomInfoPanelCtrl panelCtrl = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
        if (!panelCtrl)
        {
            return;
        }
        panelCtrl.cancelShowAIGuideTip();
    }

    /// <summary>
    /// 按钮点击事件
    /// </summary>
    /// <param name="type"></param>
    public void moveToPanel(BottomBtnType type)
    {
        //意见反馈界面跳转
        if (type == BottomBtnType.BottomBtnType_set)
        {
            if (feedbackPanelCtrl == null)
            {
                // The controller is cached only when found; after showUI creates the panel the
                // field stays null, so the next click looks it up again.
                feedbackPanelCtrl = UIManager.instance.getPanelInTip<FeedbackPanelCtrl>();
                if (feedbackPanelCtrl == null)
                {
                    UIManager.instance.showUI("Main/FeedbackPanel", UIManager.instance.getTipUIRoot());
                }
                else
                {
                    feedbackPanelCtrl.gameObject.SetActive(true);
                }
            }
            else
            {
                feedbackPanelCtrl.gameObject.SetActive(true);
            }
            currentPanelType = type;
            if (coroutPanelChenge != null)
            {
                StopCoroutine(coroutPanelChenge);
            }
            coroutPanelChenge = StartCoroutine(onPanelChenged());
        }
        else
        {

            if (type != currentPanelType)
            {
                cancelShowAIGuideTip();
            }
            scrollPanels.move(getScrollPanelIndex(type));
        }
    }

    /// <summary>
    /// Gives -1 for types that are not swipe pages.
    /// </summary>
    private int getScrollPanelIndex(BottomBtnType type)
    {
        if (scrollPanelList.Contains(type))
        {
            return scrollPanelList.IndexOf(type);
        }
        return -1;
    }

    /// <summary>
    /// An out-of-range index maps to the first entry, the rank page.
    /// </summary>
    private BottomBtnType getBottomBtnType(int index)
    {
        if (index >= 0 && index < scrollPanelList.Count)
        {
            return scrollPanelList[index];
        }
        return scrollPanelList[0];
    }

    /// <summary>
    /// After a 0.3 s delay, syncs the table ready state with the page shown; a restart within that
    /// delay cancels the pending sync. Feedback leaves the state alone. When READY and the UI is
    /// anything but the room, it fires FREE; when FREE and the UI is the room, it fires READY. For
    /// example, swiping from the hall to the shop while ready fires FREE.
    /// </summary>
    IEnumerator onPanelChenged()
    {
        if (!RoomInfoMgr.Instance ||  !ChatManager.instance)
        {
            yield break;
        }

        yield return new WaitForSeconds(0.3f);
        
        PlayerUIState uiState = PlayerUIState.PlayerUIState_Max;
        switch (currentPanelType)
        {
            case BottomBtnType.BottomBtnType_mail:
                uiState = PlayerUIState.PlayerUIState_Mail;
                break;
            case BottomBtnType.BottomBtnType_score:
                uiState = PlayerUIState.PlayerUIState_Score;
                break;
            case BottomBtnType.BottomBtnType_rankPanel:
                uiState = PlayerUIState.PlayerUIState_Rank;
                break;
            case BottomBtnType.BottomBtnType_main:
                uiState = PlayerUIState.PlayerUIState_Room;
                // On the hall, a room panel reporting tank selection counts as SelectTank, not
                // Room, so a ready player is set free while choosing a tank.
                RoomInfoPanelCtrl roomCtrl = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
                if (roomCtrl != null && roomCtrl.isSelectTank())
                {
                    uiState = PlayerUIState.PlayerUIState_SelectTank;
                }
                break;
            case BottomBtnType.BottomBtnType_store:
                uiState = PlayerUIState.PlayerUIState_Store;
                break;
            case BottomBtnType.BottomBtnType_daily:
                uiState = PlayerUIState.PlayerUIState_Daily;
                break;
            case BottomBtnType.BottomBtnType_set:
                uiState = PlayerUIState.PlayerUIState_Feedback;
                break;
            default:
                uiState = PlayerUIState.PlayerUIState_Room;
                break;
        }

        if (uiState == PlayerUIState.PlayerUIState_Feedback)
        {
            yield break;
        }

        int iState = RoomInfoMgr.Instance.getState(ChatManager.instance.playerDBID);

        if (uiState != PlayerUIState.PlayerUIState_Max)
        {
            if (iState == (int)ENTITY_STATE.ENTITY_STATE_READY)
            {
                if (uiState != PlayerUIState.PlayerUIState_Room)
                {
                    KBEngine.Event.fireIn("tableStateChange", (int)ENTITY_STATE.ENTITY_STATE_FREE);
                }
            }
            else if (iState == (int)ENTITY_STATE.ENTITY_STATE_FREE)
            {
                if (uiState == PlayerUIState.PlayerUIState_Room)
                {
                    KBEngine.Event.fireIn("tableStateChange", (int)ENTITY_STATE.ENTITY_STATE_READY);
                }
            }
        }

    }

    /// <summary>
    /// The slider is exp divided by the exp listed for the current level, capped at 1, e.g. 450 /
    /// 600 gives 0.75. A level missing from the table divides by 1, so any exp of 1 or more shows a
    /// full bar.
    /// </summary>
    private void showPlayerLevelInfo()
    {
        KBEngine.Player player = (KBEngine.Player)KBEngine.KBEngineApp.app.player();
        if (player == null)
        {
            return;
        }
        uint level = (uint)player.getDefinedProperty("level");
        playerObj.transform.FindChild("txt_level").GetComponent<Text>().text = level.ToString();
        
        float slider = 0.0f;
        uint exp = (uint)player.getDefinedProperty("exp");
        int maxlevelexp = getLevelExp((int)level);

        slider = (float)exp / maxlevelexp;

        if (slider >= 1.0f) {
            slider = 1.0f;
        }

        playerExpSlider.value = slider;

        // The full-bar effect is skipped in guide mode.
        if (!RoomManager.instance.isGuideMode())
        {
            checkUpGradeAnim();
        } 
    }

    /// <summary>
    /// A full bar turns on the flag effect and switches the fill to MaterExpFull; otherwise the
    /// saved normal material is restored.
    /// </summary>
    private void checkUpGradeAnim()
    {
        bool showAnim = playerExpSlider.value >= 1.0f;
        GameObject showObj = playerObj.transform.FindChild("img_flag/eff_flag").gameObject;
        showObj.SetActive(showAnim);

        Transform tr = playerObj.transform.FindChild("player_exp/Fill Area/Fill");
        if (tr != null)
        {
            tr.GetComponent<Image>().material = showAnim ? MaterExpFull : MaterExpNormal;
        }
    }

    private object getLevelObject(int level)
    {
        Dictionary<int, object> configList = TableDataManager.instance.getTableData("LevelRewardTable");

        if (!configList.ContainsKey(level))
        {
            return null;
        }
        object obj;
        configList.TryGetValue(level, out obj);
        return obj;
    }

    /// <summary>
    /// Falls back to 1 for a level missing from the table, which also keeps the division in
    /// showPlayerLevelInfo from being by zero.
    /// </summary>
    private int getLevelExp(int level)
    {
        object obj = getLevelObject(level);
        if (obj == null)
        {
            return 1;
        }
        return ((LevelRewardDataInfo)obj).exp;
    }

    /// <summary>
    /// Gold shown is the player's money property.
    /// </summary>
    private void showGold()
    {
        ulong gold = (ulong)KBEngine.KBEngineApp.app.player().getDefinedProperty("money");
        goldObj.transform.FindChild("Text").GetComponent<Text>().text = gold.ToString();
    }

    /// <summary>
    /// Applies a queued tab and then clears it, so later visits keep whatever tab the shop shows;
    /// with no queued tab, or no ShopPanelCtrl at that index, the shop is left as it is.
    /// </summary>
    private void updateShopInfo(int index)
    {
        ShopPanelCtrl shopPanelCtrl = scrollPanels.getPanel<ShopPanelCtrl>(index);
        if (shopPanelCtrl == null)
        {
            print("shopPanelCtrl == null "+ index);
            return;
        }

        if (shopTabType != null)
        {
            shopPanelCtrl.toggleShopInfo(shopTabType.Value, goldVerticalNormalizedPosition);
            shopTabType = null;
        }
    }

    /// <summary>
    /// The go argument is not used; isHall chooses the hall or room sprite for the hall button, and
    /// that sprite stays null until its load in loadLocalImage finishes.
    /// </summary>
    public void enterMainPanel(GameObject go,bool isHall)
    {
        moveToPanel(BottomBtnType.BottomBtnType_main);
        bottomBtnList[(int)BottomBtnType.BottomBtnType_main].transform.FindChild("img_hall").GetComponent<Image>().sprite = isHall ? spriteBtnHall : spriteBtnRoom;
    }

    /// <summary>
    /// Builds the diamond bar's position from this panel's size, the top bar's size, the bar's
    /// pivot and its anchoredPosition; it is the fly target in onStarCoroutine. E.g. heights 720
    /// and 100 with pivot y 0.5 give 360 - 50 + anchoredPosition.y. A missing bar gives
    /// Vector2.zero.
    /// </summary>
    public Vector2 getDiamondUIPos()
    {
        Transform diamond = topPanelObj.transform.FindChild("bar_diamond");
        if (diamond != null)
        {
            RectTransform parent = transform as RectTransform;
            RectTransform panel = topPanelObj.transform as RectTransform;
            RectTransform trans = diamond as RectTransform;
            float x = parent.rect.width * trans.pivot.x;
            float y = parent.rect.height * trans.pivot.y;
            x -= (panel.rect.width * trans.pivot.x);
            y -= (panel.rect.height * trans.pivot.y);
            x += trans.anchoredPosition.x;
            y += trans.anchoredPosition.y;
            return new Vector2(x, y);
        }
        return Vector2.zero;

    }

    //0->score 1->starbox 2->gold 3->diamond 4->upgrade level
    public void onBtnResTips(int iType , string args = "")
    {
        float posX = 0.0f;
        if (iType == (int)Main_Btn_Tip_Type.ShowScore)
        {
            posX = scoreObj.transform.localPosition.x;
        }
        else if (iType == (int)Main_Btn_Tip_Type.ShowStarBox)
        {
            posX = topPanelObj.transform.FindChild("bar_taskreward").localPosition.x;
        }
        else if (iType == (int)Main_Btn_Tip_Type.ShowMoney)
        {
            posX = goldObj.transform.localPosition.x;
        }
        else if (iType == (int)Main_Btn_Tip_Type.ShowDiamond)
        {
            posX = diamondObj.transform.localPosition.x;
        }
        else
        {
            posX = topPanelObj.transform.FindChild("bg_player_exp").transform.localPosition.x;
        }

        Transform trans = UIManager.instance.getTipUIRoot();
        MainBtnTipCtrl ctrl = UIManager.instance.getPanelInTip<MainBtnTipCtrl>();
        if (ctrl != null)
        {
            //矫正
            ctrl.transform.GetComponent<RectTransform>().sizeDelta = trans.parent.transform.GetComponent<RectTransform>().sizeDelta;
            ctrl.setTipsType(iType, args, posX);
            return;
        }
        ResourceLoader.loadUIResource("Main/MainBtnTipPanel", delegate (GameObject go) {
            go.transform.SetParent(trans);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.transform.GetComponent<RectTransform>().sizeDelta = trans.parent.transform.GetComponent<RectTransform>().sizeDelta;
            MainBtnTipCtrl btnCtrl = go.GetComponent<MainBtnTipCtrl>();
            btnCtrl.setTipsType(iType, args, posX);
        });
    }

    //主界面大厅角标显示 判断是否还有登录奖励
    public void onRefreshRoom(bool show)
    {
        showBackEffect = show;
        showBackRoomEffect(show);
    }

    /// <summary>
    /// Hidden everywhere when the flag is off or on the hall. Elsewhere the hall button effect is
    /// shown along with the left tip for rank or mail and the right tip for shop or daily, matching
    /// where the hall lies in the swipe order.
    /// </summary>
    private void showBackRoomEffect(bool show)
    {
        if (!showBackEffect)
        {
            backRoomLeftObj.SetActive(false);
            backRoomRightObj.SetActive(false);
            backRoomObjEffect.SetActive(false);
        }
        else
        {
            int curIndex = scrollPanels.getCurIndex();
            BottomBtnType curType = getBottomBtnType(curIndex);
            if (curType == BottomBtnType.BottomBtnType_main)
            {
                backRoomLeftObj.SetActive(false);
                backRoomRightObj.SetActive(false);
                backRoomObjEffect.SetActive(false);
            }
            else
            {
                backRoomObjEffect.SetActive(true);
                if (curType == BottomBtnType.BottomBtnType_mail || curType == BottomBtnType.BottomBtnType_rankPanel)
                {
                    backRoomLeftObj.SetActive(true);
                    backRoomRightObj.SetActive(false);
                }
                else if (curType == BottomBtnType.BottomBtnType_store || curType == BottomBtnType.BottomBtnType_daily)
                {
                    backRoomLeftObj.SetActive(false);
                    backRoomRightObj.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Shows the daily task tips only after login with unfinished tasks; otherwise it fires
    /// loadUIEnd with the panel name so whatever waits for that panel can continue.
    /// </summary>
    public void onLoadDailytaskTipsPanel()
    {
        if (TaskInfoMgr.Instance.getLoginFlag()
           && TaskInfoMgr.Instance.getUnfinishDailyNum() > 0)
        {
            UIManager.instance.showUI("Main/DailytaskTipsPanel", UIManager.instance.getTipUIRoot());
        }
        else
        {
            KBEngine.Event.fireOut("loadUIEnd", "DailytaskTipsPanel");
            //需要特殊处理，否则下次dailytask无法弹出来
            //若数据接受之后关卡仍处于清空场景状态，那么此时TaskInfoMgr.Instance.getLoginFlag()只会为true，故引导关卡会立即弹出
            if (RoomManager.instance.isGuideMode() && TaskInfoMgr.Instance.getLoginFlag())
            {
                TaskInfoMgr.Instance.setLoginFlag(false);
            }
        }
    }

    /// <summary>
    /// Both tip buttons return to the hall and refresh the tips.
    /// </summary>
    void onBackRoomLeftClick()
    {
        moveToPanel(BottomBtnType.BottomBtnType_main);
        showBackRoomEffect(false);
    }

    void onBackRoomRightClick()
    {
        moveToPanel(BottomBtnType.BottomBtnType_main);
        showBackRoomEffect(false);
    }

    /// <summary>
    /// Hides the level-up flag effect; the fill material is left as it is.
    /// </summary>
    public void onGameReady()
    {
        //暂时关闭此UI
        if (playerObj != null)
        {
            GameObject planeFlagObj = playerObj.transform.FindChild("img_flag/eff_flag").gameObject;
            if (planeFlagObj != null)
            {
                planeFlagObj.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Cancels the AI tip when the page at the given index is the hall, and queues the tank tab for
    /// the next shop visit.
    /// </summary>
    public void onMoveStart(int index)
    {
        cancelShowAIGuideTip(getBottomBtnType(index));
        setShopType(ShopTabType.ShopTabType_tank, 1.0f);
    }

    /// <summary>
    /// Stores the gift details in PlayerInfoMgr before opening the success panel, so they are
    /// already set when it opens.
    /// </summary>
    public void onGiftBagRes(string giftName, int diamond, int gold)
    {
        Debug.Log("=====onGiftBag giftName "+ giftName+ " ,diamond: "+ diamond+"  ,gold:"+ gold);
        PlayerInfoMgr.Instance.setGiftInfo(giftName, diamond, gold);
        UIManager.instance.showUI("Main/GiftBagSuccessPanel", UIManager.instance.getTipUIRoot());
    }

    /// <summary>
    /// Shows the gift bag button that initData hid during the guide.
    /// </summary>
    public void finishGuide()
    {
        GameObject GiftBagBtn = transform.FindChild("GiftBagButton").gameObject;
        GiftBagBtn.SetActive(true);
    }
}
