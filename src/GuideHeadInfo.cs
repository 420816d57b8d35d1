/*
 * Runs a guide-only health bar and name tag over a tank. Start sets both HP values to 1000 and
 * asynchronously loads the Fight/TankHeadInfo UI under this transform; Update does nothing until
 * that load has delivered it. subHp lowers curHp, calls Player.OnDie once a hit reaches the
 * remaining HP, optionally fires a guide event, and spawns a floating damage number. On the first
 * Update after loading, the bar sprite and name are set once; every later frame the bar follows
 * curHp/maxHp and the tag is flipped 180 degrees while the tank's yaw is past 90.
 */
using UnityEngine;
using UnityEngine.UI;


public class GuideHeadInfo : MonoBehaviour
{

    Player player;
    Hurter hurt;

    Text nameTxt;
    Slider bloodSlider;

    RectTransform headInfoTrans;

    /// <summary>
    /// Public so other code can read or change it; hidden from the Inspector because Start
    /// overwrites both values with 1000.
    /// </summary>
    [HideInInspector]
    public float curHp;

    [HideInInspector]
    public float maxHp;

    bool isInit = false;

    // Use this for initialization
    void Start()
    {
        player = GetComponent<Player>();
        hurt = GetComponent<Hurter>();

        curHp = maxHp = 1000f;

        // The callback may run later; until it does headInfoTrans stays null and Update returns
        // early.
        ResourceLoader.loadUIResource("Fight/TankHeadInfo", (GameObject go) =>
        {
            if(go != null)
            {
                headInfoTrans = go.GetComponent<RectTransform>();
                headInfoTrans.SetParent(this.transform);
                headInfoTrans.localPosition = Vector3.zero;
                nameTxt = TransformUtil.findChild<Text>(headInfoTrans, "txt_name", false);
                bloodSlider = TransformUtil.findChild<Slider>(headInfoTrans, "sl_blood", false);
            }
        });       

    }


    //有hp改变的时候调用
    public void subHp(float hp, bool fireEvent, Transform attacker, Transform suffer)
    {
        string eventName;
        // Strictly greater, so a hit equal to the remaining HP kills: curHp 100 with hp 100 goes
        // to 0 and OnDie, while hp 40 leaves 60.
        if (curHp > hp)
        {
            curHp -= hp;
            eventName = "guide_event_player_no_die";
        }
        else
        {
            curHp = 0;
            // Once curHp is 0, any later hit of zero or more comes back to this branch.
            player.OnDie();
            eventName = "guide_event_player_die";
        }

        // 判断是否发送事件
        if(fireEvent)
        {
            GuideSectionManager.instance.fireOutGuideEvent(eventName);
        }

        GameObject hurtInst = (GameObject)Instantiate(hurt.hurtObj, this.transform.position, Quaternion.Euler(0, 0, 0));

        if (hurtInst == null) return;
        hurtInst.SetActive(true);
        GuideHurtFlutter flutter = hurtInst.AddComponent<GuideHurtFlutter>();
        // The shown number is hp truncated to an int, so 37.9 shows as 37.
        flutter.showFlutter((int)hp, attacker, suffer);
        hurtInst.AddComponent<AutoDestroy>();
    }

    // Update is called once per frame
    void Update()
    {
        if (headInfoTrans == null) return;
        if (!isInit)
        {
            initHPbar();
            initName();
            isInit = true;
        }

        updateRota();
        updateBlood();
    }

    void updateRota()
    {
        // eulerAngles.y lies in 0 to 360, so a yaw of 270 flips the tag just like 180 does, while
        // 45 leaves it unrotated.
        if (transform.rotation.eulerAngles.y > 90)
        {
            headInfoTrans.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
        else
        {
            headInfoTrans.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }

    void initHPbar()
    {
        ResourceHelper.instance.getFightImg(RoomManager.instance.getHPbarNameForGame(player.playerID), (Sprite sprite) =>
        {
            bloodSlider.fillRect.GetComponent<Image>().sprite = sprite;
        });
    }

    void initName()
    {
        // 获取多语言
        bool isChinese = false;
        if(GlobalConfig.instance != null)
        {
            if (GlobalConfig.instance.Language == LanguageType.zh_CN)
            {
                isChinese = true;
            }
        }

        string playerName = isChinese ? "敌人" : "Enemy";

        // Only the main role shows its account name from the KBEngine player entity; every other
        // tank is labelled Enemy or 敌人.
        if (player.IsMainRole())
        {
            playerName = (string)KBEngine.KBEngineApp.app.player().getDefinedProperty("name");
            if (string.IsNullOrEmpty(playerName))
            {
                playerName = isChinese ? "新玩家" : "NEW PLAYER";
            }
        }
        // getNameColor's result is used as a format string, with the name filling {0}.
        nameTxt.text = string.Format(RoomManager.instance.getNameColor(player.playerID, false), playerName);
    }

    void updateBlood()
    {
        // Guards the division; the ratio is clamped to 0..1, so 250/1000 gives 0.25 and a negative
        // curHp gives 0.
        if (maxHp == 0) return;
        float curvalue = curHp / maxHp;

        if (curvalue > 1) curvalue = 1;
        if (curvalue < 0) curvalue = 0;

        bloodSlider.value = curvalue;
    }
}
