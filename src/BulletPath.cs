/*
 * Base for bullet movement components. pushPathData stores the skill, the caster, the release
 * power, the launch time, and the initial velocity and position, all of which subclasses read to
 * move the bullet. The wind property supplies horizontal acceleration and is zero in AI rooms.
 * Start schedules removal of the parent object after 10 seconds, and Update destroys the bullet as
 * soon as the camera reports it out of sight.
 */
using UnityEngine;
using System.Collections;

using gamelogic;

public class BulletPath : MonoBehaviour
{
    /// <summary>
    /// Zero means the bullet has not been launched; subclasses check this before moving.
    /// </summary>
    protected float startTime = 0f;

    [HideInInspector]
    public SkillData skillData;
    [HideInInspector]
    public CastSkill tankCastSkill;

    protected Vector2 initVelocity = new Vector2 ();
    protected Vector2 initPos = new Vector2 ();

    [HideInInspector]
    public Vector2 dir = Vector2.zero;
    [HideInInspector]
    public Vector2 flyDir = Vector2.right;


    public bool autoAdjustAng=true;

    protected float releasePower = 1f;

    protected float wind
    {
        get
        {
            if (RoomManager.instance.isAiRoom)
                return 0;
            return RoomManager.instance.wind;
        }
    }

    protected virtual void Start()
    {
        StartCoroutine(AutoDestroy());
    }

    protected virtual void OnDestroy()
    {
    }

    IEnumerator AutoDestroy()
    {
        yield return new WaitForSeconds(10f);
        // Only the parent object is destroyed; a bullet without a parent is not removed by this
        // timer.
        if (transform.parent != null)
        {
            Destroy(transform.parent.gameObject);
        }
    }

    public virtual void pushPathData(Vector2 force,CastSkill castSkill,SkillData skillData,float releasePower)
    {
        this.skillData = skillData;
        tankCastSkill = castSkill;
        this.releasePower = releasePower;
        startTime = Time.time;
        initVelocity = force;
        initPos = transform.position;
    }

    protected virtual void Update()
    {
        if (CameraController.instance != null&&CameraController.instance.isPosOutSight(transform.position))
        {
            // The onTerminalSkilll event, carrying the player ID and release power, fires only for
            // the main role using a double skill with a current skill ID set.
            if (tankCastSkill != null && tankCastSkill.player.IsMainRole() && tankCastSkill.player.isDoubleSkill() && tankCastSkill.curSkillID != 0)
            {
                KBEngine.Event.fireOut("onTerminalSkilll", new object[] { tankCastSkill.player.playerID, releasePower });
            }
            Destroy(gameObject);
            return;
        }
    }
}
