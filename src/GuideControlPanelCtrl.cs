/*
 * The guide-mode version of the battle control panel. Awake decides whether this script or the
 * normal ControlPanelCtrl runs. Start caches the UI, wires press and release handlers and engine
 * events, then preloads the guide skills and announces game start after a delay. Update keeps
 * retrying onInit until the main role exists, which fills player, mover, castSkill and
 * tankController. Until then, the input handlers ignore presses. Releasing the power button casts
 * the skill picked by the current guide section, and spSlider scaled by 20 is the launch power.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GuideControlPanelCtrl : MonoBehaviour 
{	
    /// <summary>
    /// These four stay null until onInit finds the main role; every handler that reads them checks
    /// for null first.
    /// </summary>
    private Player player = null;    
	private Movable mover = null; 
	private CastSkill castSkill = null;
    private TankController tankController = null;

	private Button btPower = null;
    private Button btLeft = null;
    private Button btRight = null;
    private Button btUp = null;
    private Button btDown = null;

    private Text txtGunAngle = null;

    // 两个炮弹
    private Button btMainBullet = null;
    private Button btViceBullet = null;
    private Sprite mainGunSprite = null;
    private Sprite vicGunSprite = null;

    private Slider mpSlider = null;
    private Slider spSlider = null;
    private Slider spLastSlider = null;

    /// <summary>
    /// This becomes true only when onInit succeeds, so Update calls onInit every frame before that.
    /// </summary>
    private bool init = false;
	/// <summary>
	/// This is true while the power button is held; refreshPowerSlider only charges the slider in
	/// that state.
	/// </summary>
	private bool powerState = false;
	/// <summary>
	/// This is the slider value of the last shot, shown on spLastSlider as a marker for the next
	/// charge.
	/// </summary>
	private float lastPowerRatio = 0f;

    /// <summary>
    /// Index 0 is the main-gun skill and index 1 is the sub-gun skill used in guide section 1. The
    /// list must hold at least one entry, or two for section 1.
    /// </summary>
    public List<uint> guideSkills = new List<uint>();

    private void Awake()
	{
        // Awake runs even on a disabled component, so this script can enable itself in guide mode
        // or hand control to the normal panel otherwise.
        bool guideMode = RoomManager.instance.isGuideMode();
        if (guideMode)
        {
            enabled = true;
        }
        else
        {
            transform.GetComponent<ControlPanelCtrl>().enabled = true;
        }
    }
	
	// Use this for initialization
	void Start () 
	{
        initControl();

        hideSomeControl();
    }

    private void initControl()
    {
        Transform panel = transform.FindChild("bg_bottom");
        mpSlider = panel.Find("sl_mp").GetComponent<Slider>();
        spSlider = panel.Find("sl_sp/sl_sp").GetComponent<Slider>();
        spLastSlider = panel.Find("sl_sp/sl_lastsp").GetComponent<Slider>();

        btLeft = transform.Find("bg_remote/bt_left").GetComponent<Button>();
        btRight = transform.Find("bg_remote/bt_right").GetComponent<Button>();
        btUp = transform.Find("bg_remote/bt_up").GetComponent<Button>();
        btDown = transform.Find("bg_remote/bt_down").GetComponent<Button>();
        btPower = transform.Find("bg_power/bt_power").GetComponent<Button>();

        txtGunAngle = transform.Find("bg_remote/tank_angle/txt_angle").GetComponent<Text>();

        btMainBullet = panel.Find("bt_maingun").GetComponent<Button>();
        btViceBullet = panel.Find("bt_vicegun").GetComponent<Button>();

        // The minimap, quit button, next-turn banner and watch title are hidden because the guide
        // does not use them.
        transform.FindChild("minimap").gameObject.SetActive(false);
        transform.FindChild("bt_quit").gameObject.SetActive(false);
        transform.FindChild("bg_power/bg_next_turn").gameObject.SetActive(false);
        transform.Find("bg_watch_title").gameObject.SetActive(false);

        EventTriggerListener.Get(btRight.gameObject).onDown = onMoveRightBtnDown;
        EventTriggerListener.Get(btRight.gameObject).onUp = onMoveRightBtnUp;
        EventTriggerListener.Get(btLeft.gameObject).onDown = onMoveLeftBtnDown;
        EventTriggerListener.Get(btLeft.gameObject).onUp = onMoveLeftBtnUp;
        EventTriggerListener.Get(btUp.gameObject).onDown = onGunUpDown;
        EventTriggerListener.Get(btUp.gameObject).onUp = onGunUpUp;
        EventTriggerListener.Get(btDown.gameObject).onDown = onGunDownDown;
        EventTriggerListener.Get(btDown.gameObject).onUp = onGunDownUp;
        EventTriggerListener.Get(btPower.gameObject).onDown = onPowerBtnDown;
        EventTriggerListener.Get(btPower.gameObject).onUp = onPowerBtnUp;

        // These listeners are matched by method name, and OnDestroy removes them all.
        KBEngine.Event.registerOut("onGameStart", this, "onGameStart");
        KBEngine.Event.registerOut("cancelMove", this, "cancelMove");
        KBEngine.Event.registerOut("onAddCanvas", this, "onAddCanvas");

        StartCoroutine(delayGameStart());
    }

    private void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    private void hideSomeControl()
    {
        // This covers the four item slots, 0 to 3. Setting alpha to 0 hides each icon while
        // leaving the button in place.
        for (uint i = 0; i < 4; ++i)
        {
            string itemName = "bg_bottom/bt_useitem" + i + "/bg_icon/icon_item";
            Transform icon = transform.FindChild(itemName).transform;
            Image img = icon.GetComponent<Image>();
            Color color = img.color;
            color.a = 0f;
            img.color = color;
        }
    }

    private IEnumerator delayGameStart()
    {
        // Each skill prefab is loaded in turn, and each load finishes before the next starts.
        foreach (uint skillID in guideSkills)
        {
            yield return StartCoroutine(SkillCache.instance.loadPrefab(skillID));
        }

        // After all prefabs load and two more seconds pass, game start and the scene-show guide
        // event are fired in that order.
        yield return new WaitForSeconds(2f);
        KBEngine.Event.fireOut("onGameStart");

        string eventName = "guide_event_show_scene";
        GuideSectionManager.instance.fireOutGuideEvent(eventName);
    }

    private bool onInit()
    {
        GameObject roleObj = RoomManager.instance.getMainRole();
        if (roleObj == null)
        {
            return false;
        }

        player = roleObj.GetComponent<Player>();
        mover = player.GetComponent<Movable>();
        // This sets a movement budget of 3; refreshAngleText divides by the same 3, so the mp
        // slider starts full.
        mover.leftMoveDist = 3f;
        castSkill = player.GetComponent<CastSkill>();
        tankController = player.GetComponent<TankController>();
        tankController.setGunAngleAction(callbackGunAngle);

        StartCoroutine(showBulletIcon());

        return true;   
    }

    private IEnumerator showBulletIcon()
    {
        // The main sprite is loaded before the sub sprite, and both buttons are assigned only
        // after both loads finish.
        yield return StartCoroutine(loadGunIconSpriteImp(true));
        yield return StartCoroutine(loadGunIconSpriteImp(false));

        btMainBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = mainGunSprite;
        btViceBullet.transform.FindChild("bullet_icon").GetComponent<Image>().sprite = vicGunSprite;
    }

    private IEnumerator loadGunIconSpriteImp(bool mainGun)
    {
        string spriteName = "Art/UI/Icons/" + getGunSpriteName(mainGun) + ".png";
        ResourceLoader res = new ResourceLoader(spriteName, typeof(Sprite));
        yield return res;

        if (mainGun)
        {
            mainGunSprite = res.resource as Sprite;
        }
        else
        {
            vicGunSprite = res.resource as Sprite;
        }
    }

    private string getGunSpriteName(bool mainGun)
    {
        Dictionary<int, object> table = TableDataManager.instance.getTableData("TankDataInfoTable");
        // If the guide tank ID has no table row, an empty icon name is returned and the load path
        // uses it unchanged.
        if (!table.ContainsKey(player.guideTankID))
        {
            return string.Empty;
        }

        TankDataInfo tankInfo = (TankDataInfo)table[player.guideTankID];
        return mainGun ? tankInfo.mainGunIcon : tankInfo.vicGunIcon;
    }

    // 平衡后的大炮角度
    public void callbackGunAngle(float angle)
    {
        // The cast to int truncates, so 45.8 is shown as "45°".
        txtGunAngle.text = ((int)angle) + "°";
    }

    // 画面向右平移
    private void onMoveRightBtnDown(GameObject go)
    {
        if (mover == null)
        {
            return;
        }

        // A moveState of 1 moves right, −1 moves left, and 0 stops.
        mover.moveState = 1;
    }

    private void onMoveRightBtnUp(GameObject go)
    {
        if (mover == null)
        {
            return;
        }

        mover.moveState = 0;
    }

    // 画面左平移
    private void onMoveLeftBtnDown(GameObject go)
    {
        if (mover == null)
        {
            return;
        }

        mover.moveState = -1;
    }

    private void onMoveLeftBtnUp(GameObject go)
    {
        if (mover == null)
        {
            return;
        }

        mover.moveState = 0;
    }

    private void onGunUpDown(GameObject go)
    {
        if (castSkill == null)
        {
            return;
        }

        castSkill.startAdjustGunAngle(true);        
    }

    private void onGunUpUp(GameObject go)
    {
        if (castSkill == null)
        {
            return;
        }
        castSkill.endAdjustGunAngle(true);        
    }

    private void onGunDownDown(GameObject go)
    {
        if (castSkill == null)
        {
            return;
        }
        castSkill.startAdjustGunAngle(false);
    }

    private void onGunDownUp(GameObject go)
    {
        if (castSkill == null)
        {
            return;
        }
        castSkill.endAdjustGunAngle(false);   
    }

    private void onPowerBtnDown(GameObject go)
    {
        // Each press restarts charging from zero.
        spSlider.value = 0f;
        powerState = true;
    }

    private void onPowerBtnUp(GameObject go)
    {
        float POWER_RATIO = 20f;

        string eventName = "guide_event_power_button_up";
        GuideSectionManager.instance.fireOutGuideEvent(eventName);

        powerState = false;

        // In guide section 0, a shot close to the required power is snapped onto it. For example,
        // a slider value of 0.5 gives power 10; with requirePower 12 the accepted window is 8.04
        // to 15.96, so power becomes 12 and the slider becomes 0.6.
        int sectionID = (int)KBEngine.KBEngineApp.app.player().getDefinedProperty("curGuideSection");
        uint skillID = guideSkills[0];

        if (sectionID == 0)
        {            
            float curPower = this.spSlider.value * POWER_RATIO;
            float requirePower = GuideManager.instance.guideReleasePower;

            if (curPower > 0.67f * requirePower && curPower < 1.33f * requirePower)
            {
                curPower = requirePower;
                spSlider.value = curPower / POWER_RATIO;
            }
        }
        else if (sectionID == 1)
        {
            // 副炮弹
            skillID = guideSkills[1];
        }

        // This is read after any snapping, so the marker shows the power that was actually fired.
        lastPowerRatio = spSlider.value;

        CastSkill cs = player.GetComponent<CastSkill>();
        CameraController.instance.setButtonPressed();
        ulong ssid = cs.generateSkillSSID();
        // The cast uses the CastSkill's current releaseDir, set by the gun-angle buttons, not a
        // computed aim.
        player.castSkill(skillID, cs.shootSpot.transform.position, cs.releaseDir, POWER_RATIO * spSlider.value, ssid);
    }   

    public void onGameStart()
    {
    }

    public void cancelMove(int id)
    {
        // Movement stops only when the event is for the local player's entity.
        if (id == KBEngine.KBEngineApp.app.entity_id)
        {
            mover.moveState = 0;
        }
    }

    public void onAddCanvas()
    {
        // Unity's overloaded equality makes this == null true once the component has been
        // destroyed, so the event is ignored then.
        if (this == null || this.gameObject == this)
        {
            return;
        }

        GameObject guideCanvas = transform.FindChild("guide_panel/guide_Dialogue").gameObject;
        Canvas dialogueCanvas = guideCanvas.AddComponent<Canvas>();
        // A separate Canvas with overrideSorting lets the guide dialogue set its own draw order
        // apart from the parent canvas.
        dialogueCanvas.overrideSorting = true;
    }

    private void refreshPowerSlider()
    {
        if (player == null)
        {
            return;
        }

        spLastSlider.value = lastPowerRatio;

        if (powerState)
        {
            // Charging adds 0.32 per second, so an empty slider fills in about 3.1 seconds. At the
            // cap it stays at 1, and the marker is moved to 1 as well.
            float powerValue = spSlider.value + Time.deltaTime * 0.32f;
            if (powerValue > 1f)
            {
                powerValue = 1f;
                lastPowerRatio = powerValue;
            }
            spSlider.value = powerValue;
        }
    }

    private void refreshAngleText()
    {
        if (mover == null)
        {
            return;
        }

        // This shows the remaining movement budget as a fraction of 3.
        mpSlider.value = mover.leftMoveDist / 3f;
    }
    
	// Update is called once per frame
	void Update () 
	{
        if (!init)
        {
           init =  onInit();            
        }
        refreshPowerSlider();
        refreshAngleText();

        // Every left-click fires a guide event, whatever the click lands on.
        if (Input.GetMouseButtonDown(0))
        {
            string eventName = "guide_event_left_mouse_press_down";
            GuideSectionManager.instance.fireOutGuideEvent(eventName);
        }
    }   
}
