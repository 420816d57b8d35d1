/*
 * Drives the level-up panel, showing the player's level, an experience bar and up to three reward
 * slots for that level, and sends the level-up request to the server. Awake subscribes to the
 * KBEngine level and exp events and wires every child control once. Those events, like
 * showUpgradeInfo, read level and exp from the player entity and redraw the whole panel. Reward
 * and exp data come from "LevelRewardTable" rows keyed by level, looked up again by each helper.
 * Opening the panel pauses the main panel's AI guide tip, and closing it resumes the tip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelUpgradeCtrl : MonoBehaviour 
{
    /// <summary>
    /// Sprites placed in the reward slots; diamond and gold slots also show an amount, the task
    /// slot does not.
    /// </summary>
    public Sprite diamondImg;
    public Sprite goldImg;
    public Sprite taskImg;

    /// <summary>
    /// Swapped onto the upgrade button's Image to show whether upgrading is allowed.
    /// </summary>
    public Sprite btnNormalImg;
    public Sprite btnDisableImg;

    Text playerLevelText;
    Slider playerExpSlider;
    Button upgradeBtn;
    /// <summary>
    /// Alternate button shown while the bar is not full; its click only fires the guide event and
    /// never sends the upgrade request.
    /// </summary>
    Button upgradeBtnImp;
    Text expText;
    GameObject expEffect;
    GameObject successEffect;

    /// <summary>
    /// Slot arrays are indexed 0..2 and must keep length 3 to match the loops in initControl and
    /// showReward.
    /// </summary>
    Image[] backImg = new Image[3];
    Image[] rewardImg = new Image[3];
    Text[] numText = new Text[3];

    MainPanelCtrl mainPanel;

    void Awake()
    {
        // Handlers are bound by method name string, so renaming onRefreshPlayerLevel or
        // onRefreshPlayerExp silently stops the refresh; OnDestroy removes both.
        KBEngine.Event.registerOut("onRefreshPlayerLevel", this, "onRefreshPlayerLevel");
        KBEngine.Event.registerOut("onRefreshPlayerExp", this, "onRefreshPlayerExp");
        gameObject.AddComponent<DisableEasytouch>();
        gameObject.AddComponent<BlurBackground>();
        initControl();
    }

    void initControl()
    {
        // The panel root is itself a Button, so a click on it closes the panel.
        transform.GetComponent<Button>().onClick.AddListener(onClosePanelClick);
        upgradeBtn = transform.FindChild("bg/upgrade").GetComponent<Button>();
        upgradeBtn.onClick.AddListener(onUpgradeClick);
        upgradeBtnImp = transform.FindChild("bg/upgradeImp").GetComponent<Button>();
        upgradeBtnImp.onClick.AddListener(onClick);
        // Each slot i expects children "bg/rewardi", "bg/rewardi/imgi" and "bg/rewardi/numi"; if
        // one is missing, Awake throws here.
        for(int i = 0; i < 3; i++)
        {
            string path = "bg/reward"+i;
            backImg[i] = transform.FindChild(path).GetComponent<Image>();
            path = "bg/reward"+i+"/img"+i;
            rewardImg[i] = transform.FindChild(path).GetComponent<Image>();
            path = "bg/reward"+i+"/num"+i;
            numText[i] = transform.FindChild(path).GetComponent<Text>();
        }
        playerLevelText = transform.FindChild("bg/level").GetComponent<Text>();
        playerExpSlider = transform.FindChild("bg/exp").GetComponent<Slider>();
        expText = transform.FindChild("bg/expText").GetComponent<Text>();

        // Both effects start hidden; the success effect is only shown by playSuccessEffect.
        expEffect = transform.FindChild("bg/exp/expEffect").gameObject;
        expEffect.SetActive(false);
        successEffect = transform.FindChild("bg/levelup_eff").gameObject;
        successEffect.SetActive(false);
    }

    void OnEnable()
    {
        // The main panel is looked up once and cached; if it is not found yet, the next enable
        // tries again.
        if (!mainPanel)
        {
            mainPanel = UIManager.instance.getPanelInMain<MainPanelCtrl>();
        }
        if (mainPanel)
        {
            mainPanel.cancelShowAIGuideTip();
        }
    }

    void OnDisable()
    {
        if (mainPanel)
        {
            mainPanel.delayShowAIGuideTip();
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void onClosePanelClick()
    {
        // In guide mode the guide system is told the panel was closed before it hides.
        if (RoomManager.instance.isGuideMode())
        {
            string eventKey = "guide_event_close_level_upgrade_ui";
            GuideSectionManager.instance.fireOutGuideEvent(eventKey);
        }
        gameObject.SetActive(false);
    }

    public void showUpgradeInfo()
    {
        // Both properties are unboxed straight to uint, so the entity must store them as uint or
        // the cast throws.
        uint level = (uint)KBEngine.KBEngineApp.app.player().getDefinedProperty("level");
        uint exp = (uint)KBEngine.KBEngineApp.app.player().getDefinedProperty("exp");
        showPlayerLevel(level);
        showPlayerExp(level, exp);
        showReward(level);
    }

    void showPlayerLevel(uint level)
    {
        playerLevelText.text = level.ToString();
    }

    void showPlayerExp(uint level, uint exp)
    {
        float sliderValue = 0;
        int maxExp = getExp(level);
        // Fill ratio, capped at 1. Example: exp 150 and maxExp 200 give 0.75, text "150/200" and a
        // disabled upgrade button; exp 250 gives 1.25, capped to 1, which enables it.
        sliderValue = (float)exp/maxExp;
        sliderValue = sliderValue > 1 ? 1 : sliderValue;
        playerExpSlider.value = sliderValue;
        expText.text = exp + "/" + maxExp;
        // Disabling the Button component, not its GameObject, keeps the button visible with the
        // disabled sprite while ignoring clicks.
        if(sliderValue < 1)
        {
            upgradeBtnImp.gameObject.SetActive(true);
            upgradeBtn.enabled = false;
            upgradeBtn.GetComponent<Image>().sprite = btnDisableImg;
        }
        else
        {
            upgradeBtnImp.gameObject.SetActive(false);
            upgradeBtn.enabled = true;
            upgradeBtn.GetComponent<Image>().sprite = btnNormalImg;
        }
    }

    /// <summary>
    /// 显示奖励
    /// </summary>
    /// <param name="level">Level.</param>
    void showReward(uint level)                                         
    {
        // index counts how many of the three reward kinds this level grants and picks the slot
        // layout below; a level with no table row makes all three false.
        int index = 0;
        bool diamond = hasDiamondReward(level);
        bool gold = hasGoldReward(level);
        bool task = hasTaskReward(level);
        if(diamond)
        {
            index++;
        }
        if(gold)
        {
            index++;
        }
        if(task)
        {
            index++;
        }
        switch(index)
        {
        // No rewards: every slot is hidden, and so is the upgrade button itself.
        case 0:
            for(int i = 0; i < 3; i++)
            {
                backImg[i].gameObject.SetActive(false);
            }
            //升级按钮
            upgradeBtn.gameObject.SetActive(false);
            break;
        // A single reward goes in the middle slot; diamond takes precedence over gold, and gold
        // over task.
        case 1:
            backImg[0].gameObject.SetActive(false);
            backImg[1].gameObject.SetActive(true);
            backImg[2].gameObject.SetActive(false);
            if(diamond)
            {
                rewardImg[1].sprite = diamondImg;
                numText[1].gameObject.SetActive(true);
                numText[1].text = getDiamondNum(level).ToString();
            }
            else if(gold)
            {
                rewardImg[1].sprite = goldImg;
                numText[1].gameObject.SetActive(true);
                numText[1].text = getGoldNum(level).ToString();
            }
            else if(task)
            {
                rewardImg[1].sprite = taskImg;
                numText[1].gameObject.SetActive(false);
            }
            break;
        // Two rewards use slots 0 and 1 in diamond, gold, task order: diamond+gold fills 0 and 1,
        // diamond+task puts task in 1, and gold+task moves gold to 0 and task to 1.
        case 2:
            backImg[0].gameObject.SetActive(true);
            backImg[1].gameObject.SetActive(true);
            backImg[2].gameObject.SetActive(false);
            bool tempDiamond = false;
            if(diamond)
            {
                rewardImg[0].sprite = diamondImg;
                numText[0].gameObject.SetActive(true);
                numText[0].text = getDiamondNum(level).ToString();
                tempDiamond = true;
            }
            if(gold)
            {
                if(tempDiamond)
                {
                    rewardImg[1].sprite = goldImg;
                    numText[1].gameObject.SetActive(true);
                    numText[1].text = getGoldNum(level).ToString();
                }
                else
                {
                    rewardImg[0].sprite = goldImg;
                    numText[0].gameObject.SetActive(true);
                    numText[0].text = getGoldNum(level).ToString();
                }
            }
            if(task)
            {
                rewardImg[1].sprite = taskImg;
                numText[1].gameObject.SetActive(false);
            }
            break;
        // All three rewards: diamond, gold and task fill slots 0, 1 and 2 in that order.
        case 3:
            backImg[0].gameObject.SetActive(true);
            backImg[1].gameObject.SetActive(true);
            backImg[2].gameObject.SetActive(true);

            rewardImg[0].sprite = diamondImg;
            numText[0].gameObject.SetActive(true);
            numText[0].text = getDiamondNum(level).ToString();
            rewardImg[1].sprite = goldImg;
            numText[1].gameObject.SetActive(true);
            numText[1].text = getGoldNum(level).ToString();
            rewardImg[2].sprite = taskImg;
            numText[2].gameObject.SetActive(false);
            break;
        }
    }
    /// <summary>
    /// Each has* and get*Num helper repeats the table lookup; a missing row counts as no reward or
    /// an amount of 0, and a zero amount also means no reward.
    /// </summary>
    bool hasDiamondReward(uint level)
    {
        object obj = getTableObject(level);
        if(obj == null)
        {
            return false;
        }
        return ((LevelRewardDataInfo)obj).diamond != 0;
    }
    bool hasGoldReward(uint level)
    {
        object obj = getTableObject(level);
        if(obj == null)
        {
            return false;
        }
        return ((LevelRewardDataInfo)obj).gold != 0;
    }
    bool hasTaskReward(uint level)
    {
        object obj = getTableObject(level);
        if(obj == null)
        {
            return false;
        }
        return ((LevelRewardDataInfo)obj).task;
    }

    int getDiamondNum(uint level)
    {
        object obj = getTableObject(level);
        if(obj == null)
        {
            return 0;
        }
        return ((LevelRewardDataInfo)obj).diamond;
    }

    int getGoldNum(uint level)
    {
        object obj = getTableObject(level);
        if(obj == null)
        {
            return 0;
        }
        return ((LevelRewardDataInfo)obj).gold;
    }

    /// <summary>
    /// Shared lookup for every reward and exp helper; the uint level is cast to int to match the
    /// table keys, and a level without a row yields null.
    /// </summary>
    object getTableObject(uint level)
    {
        var tableData = TableDataManager.instance.getTableData("LevelRewardTable");
        if(!tableData.ContainsKey((int)level))
        {
            return null;
        }
        object levelRewardData = null;
        tableData.TryGetValue((int)level, out levelRewardData);
        return levelRewardData;
    }

    int getExp(uint level)
    {
        object obj = getTableObject(level);
        // A level with no row counts as 1 exp, as on the main panel's bar, so the bar shows full.
        if(obj == null)
        {
            return 1;
        }
        return ((LevelRewardDataInfo)obj).exp;
    }

    void onClick()
    {
        if (RoomManager.instance.isGuideMode())
        {
            string eventKey = "guide_event_click_level_upgrade";
            GuideSectionManager.instance.fireOutGuideEvent(eventKey);
        }
    }

    void onUpgradeClick()
    {
        if (RoomManager.instance.isGuideMode())
        {
            string eventKey = "guide_event_click_level_upgrade";
            GuideSectionManager.instance.fireOutGuideEvent(eventKey);
        }
        uint level = (uint)KBEngine.KBEngineApp.app.player().getDefinedProperty("level");
        // If this level grants a task reward and getAllDailyNum(true) returns exactly 3, the
        // player must confirm in a message box first; confirming calls onCallBackUpgrade, and
        // cancelling does nothing.
        bool needTask = hasTaskReward(level);
        var dayCount = TaskInfoMgr.Instance.getAllDailyNum(true);
        if (needTask && dayCount == 3)
        {
            MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Level.UpgradeOrCancel"), LocalUtil.getText("Level.TaskFull"), LocalUtil.getText("Level.ContinueUpgrade"), () => 
                {
                    onCallBackUpgrade();
                }, null);
        }
        else
        {
            // Otherwise the request goes to the server at once; the panel is redrawn only when
            // onRefreshPlayerLevel arrives.
            KBEngine.Event.fireIn("upgradeLevel");
        }
    }

    public void onCallBackUpgrade()
    {
        KBEngine.Event.fireIn("upgradeLevel");
    }

    public void onRefreshPlayerLevel(uint level)
    {
        // The effect is reset and any running effect coroutine stopped first, so an earlier
        // 2-second timer cannot hide the newly started effect early.
        successEffect.SetActive(false);
        StopAllCoroutines();
        // A hidden panel skips the redraw and the effect, since Unity cannot start a coroutine on
        // an inactive object.
        if (!gameObject.activeInHierarchy || !gameObject.activeSelf)
        {
            return;
        }
        QuickSDKEventHandle.instance.setQuickRole(false);
        showUpgradeInfo();
        StartCoroutine(playSuccessEffect());
    }

    IEnumerator playSuccessEffect()
    {
        successEffect.SetActive(true);
        // The effect stays visible for two seconds of scaled time.
        yield return new WaitForSeconds(2f);
        successEffect.SetActive(false);
    }

    public void onRefreshPlayerExp(uint exp)
    {
        // The whole panel is redrawn from the player entity's current level and exp.
        showUpgradeInfo();
    }
}
