/*
 * Drives the aiming needle of the main role's tank. Start caches components and child transforms,
 * hides the aiming markers on other players' tanks, and loads the limit sprite asynchronously.
 * refreshGunAngle rotates the needle to the ground angle plus the gun angle and swaps in the limit
 * sprite at the edge of the range. initGunAnglePointer places the max and min markers, and
 * endAdjustGunAngle restores the normal sprite.
 */
using UnityEngine;
using System.Collections;

public class TankPointer : MonoBehaviour {

    public Sprite limitSprite;
   
    private Sprite normalSprite;
    private SpriteRenderer firePointerRenderer;

    private Transform firePointer;

    //显示火力范围
    private Transform fireTips;
    private Transform maxPointer;
    private Transform minPointer;

    private Player player;
    private CastSkill tankCastSkill;
    private Movable movable;


    // Use this for initialization
    void Start () {
        player = transform.GetComponent<Player>();
        tankCastSkill = transform.GetComponent<CastSkill>();
        movable = transform.GetComponent<Movable>();
        firePointer = transform.FindChild("body/Direction/FirePointer");
        firePointerRenderer = firePointer.GetComponent<SpriteRenderer>();
        // The sprite set in the scene is kept so it can be restored after the limit sprite has
        // been shown.
        normalSprite = firePointerRenderer.sprite;

        fireTips = transform.FindChild("body/Direction");
        maxPointer = transform.FindChild("body/Direction/Max");
        minPointer = transform.FindChild("body/Direction/Min");

        if(player != null && !player.IsMainRole())
        {
            fireTips.gameObject.SetActive(false);
        }

        StartCoroutine(loadLimitPointerSprite());
    }

    //动态加载达到最大值时指针的sprite
    IEnumerator loadLimitPointerSprite()
    {
        //前面是Assets了
        string spriteName = "Art/Effect/Images/FirePointerMAX.png";
        ResourceLoader res = new ResourceLoader(spriteName, typeof(Sprite));
        // Until this yield finishes, limitSprite keeps whatever was assigned in the inspector.
        yield return res;
        limitSprite = res.resource as Sprite;
    }

    public void refreshGunAngle()
    {
        if (player != null && !player.IsMainRole())
        {
            return;
        }

        if(tankCastSkill == null)
        {
            return;
        }

        if(tankCastSkill.angleState != CastSkill.AngleState.AngleState_Nothing)
        {
            // The limit sprite appears only while the angle is moving toward the bound it has
            // reached: rising at the maximum, or falling at the minimum.
            if ((tankCastSkill.angleState > CastSkill.AngleState.AngleState_Nothing && tankCastSkill.gunAngle >= tankCastSkill.MaxGunAngle) ||
                (tankCastSkill.angleState < CastSkill.AngleState.AngleState_Nothing && tankCastSkill.gunAngle <= tankCastSkill.minGunAngle))
            {
                //火力最大值时，箭头颜色变化
                firePointerRenderer.sprite = limitSprite;
                //新手  两列火箭炮 火力最大值显示指针时上报
                if (RoomManager.instance.isGuideMode() && tankCastSkill.gunAngle >= tankCastSkill.MaxGunAngle)
                {
                    // While at the maximum in guide mode, this event fires on each refresh.
                    string guide_event = "guide_event_angle_limit";
                                        
                    GuideSectionManager.instance.fireOutGuideEvent(guide_event);
                }
            }
            else
            {
                firePointerRenderer.sprite = normalSprite;
            }
        }
        else
        {
            firePointerRenderer.sprite = normalSprite;
        }

        Vector3 newRotation;
        newRotation = new Vector3();
        //变为0是为了防止之前方向是b,换方向选技能看到的方向没变，是之前的方向
        newRotation.x = 0;
        newRotation.y = 0;
        // The needle angle is the ground slope plus the gun angle. For example, 10 + 30 gives 40
        // when facing forward and 180 - 40 = 140 when facing backward.
        float horizonalAngle = movable.horizonalAngle + tankCastSkill.gunAngle;
        newRotation.z = movable.isMoveForward()? horizonalAngle: (180 - horizonalAngle);
        firePointer.rotation = Quaternion.Euler(newRotation);
       
       
    }

    public void initGunAnglePointer()
    {
        if (tankCastSkill == null)
        {
            return;
        }

        Vector3 newRotation;
        newRotation = new Vector3();
        newRotation.x = 0;
        newRotation.y = 0;
        // The maximum and minimum markers use the same forward and backward rule as the needle,
        // with the gun's limit angles in place of the current angle.
        float horizonalAngle = movable.horizonalAngle + tankCastSkill.MaxGunAngle;
        newRotation.z = movable.isMoveForward() ? horizonalAngle : (180 - horizonalAngle);
        maxPointer.rotation = Quaternion.Euler(newRotation);

        horizonalAngle = movable.horizonalAngle + tankCastSkill.minGunAngle;
        newRotation.z = movable.isMoveForward() ? horizonalAngle : (180 - horizonalAngle);
        minPointer.rotation = Quaternion.Euler(newRotation);
    }

    //结束调整大炮火力
    public void endAdjustGunAngle()
    {
        //火力最大时，指针变为红色，此时需恢复
        firePointerRenderer.sprite = normalSprite;
    }
}
