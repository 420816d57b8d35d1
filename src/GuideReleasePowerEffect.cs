/*
 * Guide step that puts a marker on the guide_sl_sp power bar showing the launch power the caster
 * needs to hit the sufferer. onEnter finds both tanks and the bar by name and creates the marker
 * under the bar; Update then recomputes the power from the caster's current aim each frame, stores
 * it in GuideManager.guideReleasePower and slides the marker along the bar. If any of the three
 * objects is missing, no marker is made and Update does nothing.
 */
using UnityEngine;

/**
 * 发射力量特效显示
 */
public class GuideReleasePowerEffect : GuideBase
{
    public GameObject effectPerfab;
    public string casterName;
    public string sufferName;

    private GameObject effectObj;
    private GameObject caster;
    private GameObject suffer;
    private GameObject uiPowerObj;

    private float maxPower = 20;

    // Use this for initialization
    void Start ()
    {
        
	}

    public override void onEnter()
    {
        base.onEnter();
        guidePowerEffect();
    }

    // 添加引导特效
    void guidePowerEffect()
    {
        uiPowerObj = GameObject.Find("guide_sl_sp");
        caster = GameObject.Find(casterName);
        suffer = GameObject.Find(sufferName);

        if(caster == null || suffer == null || uiPowerObj == null)
        {
            return;
        }

        // Re-entering replaces the earlier marker instead of adding a second one.
        if(effectObj != null)
        {
            GameObject.Destroy(effectObj);
        }

        effectObj = GameObject.Instantiate(effectPerfab);
        effectObj.transform.SetParent(uiPowerObj.transform, false);
    }

    void refreshEffectPos()
    {
        if(uiPowerObj == null)
        {
            return;
        }

        if(effectObj == null)
        {
            return;
        }

        float releasePower = getReleasePower();
        GuideManager.instance.guideReleasePower = releasePower;

        float scale = releasePower / maxPower;
        float uiWidth = uiPowerObj.GetComponent<RectTransform>().sizeDelta.x;
        // Maps power 0..maxPower onto -width/2..+width/2 in the bar's local space: with width 400
        // and power 10, 0.5 * 400 - 200 = 0.
        float posX = scale * uiWidth - uiWidth / 2; 
        Vector3 pos = effectObj.transform.localPosition;
        pos.x = posX;
        effectObj.transform.localPosition = pos;
    }

    float getReleasePower()
    {
        // 获得初始的发射方向
        Vector2 dir = getReleaseDir();

        // 获得实际的速度
        Vector2 casterPosV2 = new Vector2(caster.transform.position.x, caster.transform.position.y);
        Vector2 sufferPosV2 = new Vector2(suffer.transform.position.x, suffer.transform.position.y);
        float deltaX = sufferPosV2.x - casterPosV2.x;
        float deltaY = sufferPosV2.y - casterPosV2.y;

        // Solves x = v*dir.x*t, y = v*dir.y*t + g*t*t/2 for v squared. Example: dir (0.707,
        // 0.707), deltaX 10, deltaY 0 gives -490 / (0 - 0.5 * 10) = 98, so v is about 9.9; an aim
        // that cannot reach the target gives a negative value, and Sqrt returns NaN.
        float value = 0.5f * getAcc() * deltaX * deltaX / (dir.x * dir.x * deltaY - dir.x * dir.y * deltaX);
        return Mathf.Sqrt(value);
    }

    Vector2 getReleaseDir()
    {

        Vector2 dir = Vector2.left;

        if(isLeft())
        {
            dir = Vector2.right;
        }

        Movable move = caster.GetComponent<Movable>();
        CastSkill cast = caster.GetComponent<CastSkill>();
        // The launch elevation is the body's horizonalAngle plus the gun's gunAngle.
        float angle = move.horizonalAngle + cast.gunAngle;

        // Mirrors the angle for left-facing shots, so a positive elevation tilts the shot upward
        // on either side.
        if(dir != Vector2.right)
        {
            angle = -angle;
        }

        return Quaternion.Euler(0f, 0f, angle) * dir;
    }

    bool isLeft()
    {
        return caster.transform.position.x <= suffer.transform.position.x;
    }

    float getAcc()
    {
        return -9.8f;
    }

    public override void onLeave()
    {
        base.onLeave();

        // 销毁掉对象
        if(effectObj != null)
        {
            GameObject.Destroy(effectObj);
        }
    }

    // Update is called once per frame
    void Update () {
        refreshEffectPos();
    }
}
