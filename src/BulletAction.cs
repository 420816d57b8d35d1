/*
 * Handles what happens when a fired bullet hits something: the area it affects, the terrain it
 * carves, the damage it reports, any follow-up skill it triggers and the end of the shooter's
 * turn. pushSkillData configures a bullet from its table row. On a hit, touchCollider either runs
 * a local guide-mode simulation or goes to bulletDestroyInfo. bulletDestroy then either explodes
 * at once or caches the result until the collision arrives, and in both cases runs CheckHurt and
 * castTriggerSkill. overlapAllCollider must refill the shared static collider list before
 * destroyTerrain or getOverlapAreaCollider read it. OnDestroy notifies the caster and ends the
 * turn.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

public class BulletAction : MonoBehaviour
{
    /// <summary>
    /// Shared by all bullets. overlapAllCollider clears and refills it, and destroyTerrain and
    /// getOverlapAreaCollider read it, so those readers see whichever explosion last called
    /// overlapAllCollider.
    /// </summary>
    static List<Collider2D> colliderList = new List<Collider2D>();
    [HideInInspector]
    public CastSkill tankCastSkill;
    [HideInInspector]
    public UInt64 skillSerialID;    //技能的ID
    [HideInInspector]
    public UInt32 skillID;
    [HideInInspector]
    public SkillData skillData;
    /// <summary>
    /// Taken from the parent object in pushSkillData. When it is null, adjustTouchPoint returns its
    /// input unchanged and direction lookups fall back to the +x axis.
    /// </summary>
    protected BulletPath bulletPath;
    /// <summary>
    /// Guards bulletDestroyEffect so that hiding the parent, spawning the destroy prefab and firing
    /// "bulletDestroy" happen at most once per bullet.
    /// </summary>
    private bool hadDestroyEffect;
    ////子弹探测点
    protected List<Transform> detectPoints = new List<Transform>();
    protected DestroyedObject detectedObject;
    protected float releasePower;

    /// <summary>
    /// Set by CheckHurt in guide mode. guideEvent only raises "guide_event_player_no_die" at
    /// destroy time while this is still false.
    /// </summary>
    private bool hasFireEvent;
    /// <summary>
    /// Set by bulletSimulateDestroy and bulletDestroyInfo. While it is false and the skill is not
    /// cast-triggered, bulletDestroy stores its arguments instead of exploding.
    /// </summary>
    private bool hadCollidered;

    /// <summary>
    /// A skillID of 0 here means nothing is cached. bulletDestroy fills it when the destroy call
    /// arrives before the collision, and bulletDestroyInfo replays it.
    /// </summary>
    private CacheBulletDestroyInfo cacheBulletDestroyInfo;
    [HideInInspector]
    public bool stop;

    protected virtual void Start()
    {
        // OnDestroy deregisters this handler, so the registration ends with the object's lifetime.
        KBEngine.Event.registerOut("bulletAdjustPos", this, "bulletAdjustPos");
        // Every child of "detect_point" is added in sibling order for subclasses to use. Without
        // that child the list stays empty.
        Transform detectPointsParent = transform.Find("detect_point");
        if(detectPointsParent != null)
        {

            for (int i = 0; i < detectPointsParent.childCount; i++)
            {
                detectPoints.Add(detectPointsParent.GetChild(i));
            }
        }
    }

    public void bulletAdjustPos(Vector3 pos)
    {
    }
    /// <summary>
    /// Expects the bullet to sit under a parent object, because transform.parent is used without a
    /// null check and should carry a BulletPath. The skill ID is cast from the table row to fit the
    /// UInt32 field.
    /// </summary>
    public virtual void pushSkillData(SkillData data, CastSkill cast, UInt64 skillSerialID, float releasePower)
    {
        skillData = data;
        bulletPath = transform.parent.GetComponent<BulletPath>();
        tankCastSkill = cast;
        this.releasePower = releasePower;
        this.skillSerialID = skillSerialID;
        this.skillID = (UInt32)skillData.skillID;

        // A nonzero duration puts an AutoDestroy on the parent, so the whole projectile is removed
        // after data.duration even if it never hits.
        if(data.duration != 0)
        {
            AutoDestroy autoDestroy = transform.parent.addComponent<AutoDestroy>();
            autoDestroy.destroyTime = data.duration;
        }

        // A bullet whose skill is triggered by a cast and whose shooter is an enemy has its parent
        // hidden as soon as it is configured.
        if (skillData.triggerType == (Byte)enTriggerType.enTriggerCastSkill &&
                    RoomManager.instance.isEnemy((UInt32)cast.player.playerID))
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The first destroyParam entry selects the shape. Later entries are read by the getters below
    /// as: circle [type, radius]; triangle [type, angle, edge]; ellipse [type, dir, focus length,
    /// length]. An empty list gives enInvalid.
    /// </summary>
    static enDestroyType getDestroyType(UInt32 skillID)
    {
        SkillData skillData = TableDataManager.instance.getSkillData(skillID);
        if (skillData.destroyParam.Count == 0)
        {
            return enDestroyType.enInvalid;
        }
        return (enDestroyType)(int)skillData.destroyParam[0];
    }

    /// <summary>
    /// Returns the radius only for a circle row with exactly two entries. Any other row gives 0.
    /// </summary>
    static float getDestroyRadius(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.circle)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 2)
            {
                return skillData.destroyParam[1];
            }
        }
        return 0f;
    }

    /// <summary>
    /// Reads the angle, in degrees, only from a triangle row with exactly three entries. Any other
    /// row gets the fixed fallback.
    /// </summary>
    static float getTriangleAngle(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.triangle)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 3)
            {
                return skillData.destroyParam[1];
            }
        }
        return 30f;
    }

    /// <summary>
    /// Like getTriangleAngle, this needs exactly three entries and otherwise returns the fixed
    /// fallback.
    /// </summary>
    static float getTriangleEdgeLen(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.triangle)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 3)
            {
                return skillData.destroyParam[2];
            }
        }
        return 1f;
    }

    /// <summary>
    /// Each ellipse getter needs exactly four entries. With fewer or more, every getter returns its
    /// own fallback, even when the type is ellipse.
    /// </summary>
    static enEllipseDir getEllipseDir(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.ellipse)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 4)
            {
                return (enEllipseDir)(int)skillData.destroyParam[1];
            }
        }
        return enEllipseDir.horizontalDir;
    }

    static float getEllipseFocuslen(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.ellipse)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 4)
            {
                return skillData.destroyParam[2];
            }
        }
        return 0.94f;
    }
     
    static float getEllipseLen(UInt32 skillID)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.ellipse)
        {
            SkillData skillData = TableDataManager.instance.getSkillData(skillID);
            if (skillData.destroyParam.Count == 4)
            {
                return skillData.destroyParam[3];
            }
        }
        return 2f;
    }

    /// <summary>
    /// Each frame, this only updates the power-up effect. Subclasses that override Update must call
    /// it themselves.
    /// </summary>
    protected virtual void Update()
    {
        refreshPowerObj();
    }

    /// <summary>
    /// Finds "eff_powerup" each frame and hides it whenever the caster's isTrail() is false. This
    /// method only ever deactivates it.
    /// </summary>
    private void refreshPowerObj()
    {
        if(tankCastSkill == null)
        {
            return;
        }
        Transform eff_powerUp = transform.FindChild("eff_powerup");
        if(eff_powerUp == null)
        {
            return;
        }
        if(!tankCastSkill.player.isTrail())
        {
            eff_powerUp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Deregistration comes before the null check, so unconfigured bullets still unregister. After
    /// that, the caster is told first, then the turn logic runs, then the guide events fire.
    /// </summary>
    protected virtual void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
        if (tankCastSkill == null)
        {
            return;
        }

        tankCastSkill.onBulletDestroy(this, gameObject);
        terminalSkilll();
        guideEvent();

    }

    /// <summary>
    /// Only in guide mode: every destroyed bullet fires the collider event. The no-die event also
    /// fires here when CheckHurt never set hasFireEvent and the main role was the shooter.
    /// </summary>
    void guideEvent()
    {
        if (RoomManager.instance.isGuideMode())
        {
            string sectionEvent = "guide_event_bullet_collider";
            GuideSectionManager.instance.fireOutGuideEvent(sectionEvent);

            if (!hasFireEvent)
            {
                if (tankCastSkill.GetComponent<TankController>().isMainRole())
                {
                    sectionEvent = "guide_event_player_no_die";
                    GuideSectionManager.instance.fireOutGuideEvent(sectionEvent);
                }

            }
        }
    }


    /// <summary>
    /// Builds a segment from one flyDir length behind pos up to pos, asks the terrain where it
    /// crosses, and puts the original z back on the result. Example: pos (5,2,-1) with flyDir (1,0)
    /// queries from (4,2) to (5,2). A crossing at (4.6,2) comes back as (4.6,2,-1).
    /// </summary>
    protected Vector3 adjustTouchPoint(Vector3 pos, DestroyedObject terrain)
    {
        if(bulletPath == null)
        {
            return pos;
        }
        float z = pos.z;
        Vector2 ray = bulletPath.flyDir * 1f;
        Vector2 start = (Vector2)pos - ray;
        pos = terrain.getIntersectPoint(start, pos);
        pos.z = z;
        return pos;
    }

    /// <summary>
    /// Also called from checkGroundObjExpoled, with the explosion position, for bullets that react
    /// to collisions.
    /// </summary>
    protected void touchCollider(Vector3 pos)
    {
        if (RoomManager.instance.isGuideMode())
        {
            bulletSimulateDestroy(pos);
            //模拟引导关爆炸事件
            string sectionEvent = "guide_event_bullet_collider";
            GuideSectionManager.instance.fireOutGuideEvent(sectionEvent);
        }
        else
        {
            bulletDestroyInfo(pos);
        }
        
    }

    /// <summary>
    /// Guide-mode path that never waits for a remote reply. It sets hadCollidered before
    /// bulletDestroy, so bulletDestroy takes its immediate branch, destroys the parent, then runs
    /// CheckHurt and castTriggerSkill.
    /// </summary>
    void bulletSimulateDestroy(Vector3 pos)
    {
        TankController controller = tankCastSkill.GetComponent<TankController>();
        Vector2 destroyObjectDir = getDestroyObjectDir(skillID);
        hadCollidered = true;
        bulletDestroyEffect(pos);
        bulletDestroySynInfo(controller.playerID, skillID, pos, (Vector3)destroyObjectDir, releasePower);


        bulletDestroy(controller.playerID, skillID, pos, (Vector3)getDestroyObjectDir(skillID), releasePower);
    }

    /// <summary>
    /// Sets hadCollidered first, so any bulletDestroy call that comes later explodes at once. If a
    /// result is already cached, it is replayed at the cached position. Otherwise the effect is
    /// shown here, and only a local main role or a non-player shooter, outside watcher mode, sends
    /// the TankController request.
    /// </summary>
    void bulletDestroyInfo(Vector3 pos)
    {


        hadCollidered = true;
        if (cacheBulletDestroyInfo.skillID != 0)
        {
            bulletDestroySynInfo(cacheBulletDestroyInfo.playerID, cacheBulletDestroyInfo.skillID, cacheBulletDestroyInfo.bulletPos, cacheBulletDestroyInfo.dir, cacheBulletDestroyInfo.releasePower);
            bulletDestroyEffect(cacheBulletDestroyInfo.bulletPos);
            GameObject.Destroy(transform.parent.gameObject);
        }
        else
        {
            bulletDestroyEffect(pos);
            TankController controller = tankCastSkill.GetComponent<TankController>();
            if (controller != null)
            {
                if (controller.isMainRole() || !controller.isPlayer())
                {
                    if (!RoomManager.instance.IsWatcher)
                    {
                        Vector2 destroyObjectDir = getDestroyObjectDir(skillID);
                        tankCastSkill.GetComponent<TankController>().bulletDestroy(controller.playerID, skillID, skillSerialID, pos, (Vector3)destroyObjectDir, releasePower);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Priority order: 10 for a double skill with a current skill, then 4 when the skill has a
    /// trigger skill, otherwise 1.
    /// </summary>
    float getTurnLeftTime()
    {
        float turnLeftTime = 1f;
        if (tankCastSkill.player.isDoubleSkill() && tankCastSkill.curSkillID != 0)
        {
            turnLeftTime = 10f;
        }
        else if (skillData.triggerSkill != 0)
        {
            turnLeftTime = 4f;
        }
        return turnLeftTime;
    }

    /// <summary>
    /// True when the other collider is a bullet whose serial ID the same caster still tracks.
    /// </summary>
    protected bool isSelfBullet(Collider2D other)
    {
        BulletAction bullet = other.GetComponent<BulletAction>();
        if (bullet != null && tankCastSkill.getBullet(bullet.skillSerialID) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides the whole parent rather than only this object. The destroy prefab, if any, is spawned
    /// at pos and given an AutoDestroy. The event carries the skill's cameraFollow value.
    /// </summary>
    public void bulletDestroyEffect(Vector3 pos)
    {
        if (!hadDestroyEffect)
        {
            this.transform.parent.gameObject.SetActive(false);
            SkillCacheInfo skillCache = SkillCache.instance.getSkillPrefabObj(skillID);
            if (skillCache.destroyObj != null)
            {
                GameObject destroyObj = GameObject.Instantiate(skillCache.destroyObj, pos, default(Quaternion)) as GameObject;
                destroyObj.SetActive(true);
                destroyObj.AddComponent<AutoDestroy>();
            }

            KBEngine.Event.fireOut("bulletDestroy", skillData.cameraFollow);
            hadDestroyEffect = true;
        }
    }

    /// <summary>
    /// Applies each listed explosion's area effects in list order. Unlike bulletDestroySynInfo,
    /// there is no teleport, effect or damage here. Each pass refills the shared list before its
    /// readers run.
    /// </summary>
    public static void bulletsDestroy(List<WatchBulletInfos> bulletList)
    {
        foreach(WatchBulletInfos info in bulletList)
        {
            overlapAllCollider(info.skillID, info.bulletPos, info.bulletDir);
            destroyTerrain(info.skillID, info.bulletPos, info.bulletDir);

            refreshPlayerOnGround(info.skillID, info.bulletPos, info.bulletDir);

            checkGroundObjExpoled(info.skillID, info.bulletPos, info.bulletDir);
        }
    }
    /// <summary>
    /// overlapAllCollider must come first, because the next three steps read the list it fills. The
    /// teleport comes last, after terrain has been carved.
    /// </summary>
    public static void bulletDestroySynInfo(Int32 playerID, UInt32 skillID, Vector3 pos, Vector3 dir, float releasePower)
    {
        overlapAllCollider(skillID, pos, dir);
        destroyTerrain(skillID, pos, dir);

        refreshPlayerOnGround(skillID, pos, dir);

        checkGroundObjExpoled(skillID, pos, dir);

        teleportTank(playerID, skillID, pos);
    }
    /// <summary>
    /// Cached results are replayed by bulletDestroyInfo once the collision arrives.
    /// GameObject.Destroy only takes effect at the end of the frame, so CheckHurt and
    /// castTriggerSkill below still run on this instance in either branch.
    /// </summary>
    public void bulletDestroy(Int32 playerID, UInt32 skillID, Vector3 pos, Vector3 dir, float releasePower)
    {
        if(hadCollidered || skillData.triggerType == (Byte)enTriggerType.enTriggerCastSkill)
        {

            bulletDestroySynInfo(playerID, skillID, pos, dir, releasePower);

            bulletDestroyEffect(pos);

            GameObject.Destroy(transform.parent.gameObject);
        }
        else
        {
            // CheckHurt below reads the overlap list, so this hit fills it now instead of leaving
            // the previous explosion's colliders there.
            overlapAllCollider(skillID, pos, dir);
            cacheBulletDestroyInfo.playerID = playerID;
            cacheBulletDestroyInfo.skillID = skillID;
            cacheBulletDestroyInfo.bulletPos = pos;
            cacheBulletDestroyInfo.dir = dir;
            cacheBulletDestroyInfo.releasePower = releasePower;
        }

        CheckHurt(skillID, pos, dir);

        castTriggerSkill(playerID, skillID, pos, releasePower);
    }

    /// <summary>
    /// Reads the table row for skillID, not this bullet's skillData. Fire and wind pillar triggers
    /// only raise a weather event at pos on the main role's client. Any other trigger is fired
    /// along the bullet's flight direction by the shooter's side.
    /// </summary>
    void castTriggerSkill(Int32 playerID, UInt32 skillID, Vector3 pos, float releasePower)
    {
        SkillData skillData = TableDataManager.instance.getSkillData(skillID);
        if (skillData.triggerSkill == 0)
        {
            return;
        }
        //fire hurricane
        TankController tank = RoomManager.instance.getPlayer(playerID);
        // The shooter may have left the room, in which case nothing is triggered.
        if (tank == null)
        {
            return;
        }
        CastSkill caster = tank.GetComponent<CastSkill>();
        if (caster.getSkillReleaseType((UInt32)skillData.triggerSkill) == SkillReleaseType.enFirePillarRelease)
        {
            if(caster.player.IsMainRole())
            {
                KBEngine.Event.fireIn("generatWeather", (uint)WeatherType.enFirePillar, pos);
            }
        }
        else if (caster.getSkillReleaseType((UInt32)skillData.triggerSkill) == SkillReleaseType.enWindPillarRelease)
        {
            if (caster.player.IsMainRole())
            {
                KBEngine.Event.fireIn("generatWeather", (uint)WeatherType.enWindPillar, pos);
            }
        }
        else if (caster.player.IsMainRole() || !caster.GetComponent<TankController>().isPlayer() )//只有自己施放的子弹，才能放
        {
            if (!RoomManager.instance.IsWatcher)
            {
                Vector3 dir = bulletPath == null ? Vector3.right : (Vector3)bulletPath.flyDir;
                UInt64 skillSSID = caster.generateSkillSSID();
                // A new serial ID is generated for each triggered shot, so it can be told apart
                // from this bullet.
                caster.GetComponent<TankController>().requestFire((UInt32)skillData.triggerSkill, pos, dir, releasePower, skillSSID);
            }
        }
        
        // Triggers that come from casting end the turn with a 1 second delay from the main role's
        // client, whatever branch ran above.
        if(caster.player.IsMainRole() && !RoomManager.instance.IsWatcher && (skillData.triggerType == (Byte)enTriggerType.enTriggerCastSkill
            || skillData.triggerType == (Byte)enTriggerType.enTriggerCastSkillWhenStop))
        {
            KBEngine.Event.fireIn("nextTurn", caster.player.playerID, 1f);
        }
    }

    /// <summary>
    /// Queries a circle that encloses the whole destroy shape, so the list can include colliders
    /// outside the real shape. getOverlapAreaCollider refines it. Example: a circle skill with
    /// radius 1.5 queries a radius of 1.5 around pos. An invalid type queries a radius of 0.
    /// </summary>
    public static void overlapAllCollider(UInt32 skillID, Vector3 pos, Vector2 dir)
    {
        colliderList.Clear();
        Vector2 circumcircleCenter = getCircumcircleCenterPos(skillID, pos, dir);
        float circumcircleRadius = getCircumcircleRadius(skillID);
        Collider2D[] list = Physics2D.OverlapCircleAll(circumcircleCenter, circumcircleRadius);
        foreach(Collider2D collider in list)
        {
            colliderList.Add(collider);
        }
    }

    /// <summary>
    /// Runs only for skills flagged to destroy terrain. Every DestroyedObject in the shared list is
    /// carved with the same shape, and the shape parameters are looked up again for each collider.
    /// An invalid type carves nothing.
    /// </summary>
    static void destroyTerrain(UInt32 skillID, Vector3 pos, Vector3 dir)
    {
        SkillData skillData = TableDataManager.instance.getSkillData(skillID);
        if(!skillData.checkDestroyTerrain)
        {
            return;
        }
        enDestroyType destroyType = getDestroyType(skillID);

        foreach (Collider2D item in colliderList)
        {
            DestroyedObject destroyedObj = item.GetComponent<DestroyedObject>();
            if (destroyedObj == null)
            {
                continue;
            }
            if (destroyType == enDestroyType.circle)
            {
                float radius = getDestroyRadius(skillID);
                destroyedObj.destroyCircle(pos, radius);
            }
            else if (destroyType == enDestroyType.triangle)
            {
                float theta = getTriangleAngle(skillID);
                float len = getTriangleEdgeLen(skillID);
                destroyedObj.destroyTriangle(pos, dir, theta, len);
            }
            else if (destroyType == enDestroyType.ellipse)
            {
                float focuslen = getEllipseFocuslen(skillID);
                float length = getEllipseLen(skillID);
                destroyedObj.destroyEllipse(pos, dir, focuslen, length);
            }
        }
    }

    /// <summary>
    /// The local list hides the static one. Movables in the refined area are asked to settle. Both
    /// callers run this after destroyTerrain.
    /// </summary>
    static void refreshPlayerOnGround(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        List<Collider2D> colliderList = getOverlapAreaCollider(skillID, pos, dir);
        foreach (Collider2D item in colliderList)
        {
            Movable movable = item.GetComponentInParent<Movable>();
            if (movable != null)
            {
                movable.delayPutOnGround();
            }
        }
    }

    /// <summary>
    /// Only damaging skills set off other bullets. The list is a fresh copy, so a chained
    /// touchCollider that refills the shared list does not disturb this loop.
    /// </summary>
    static void checkGroundObjExpoled(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        SkillData skillData = TableDataManager.instance.getSkillData(skillID);
        if(!skillData.hasHurt)
        {
            return;
        }
        List<Collider2D> colliderList = getOverlapAreaCollider(skillID, pos, dir);
        foreach (Collider2D item in colliderList)
        {
            BulletAction bullet = item.GetComponent<BulletAction>();
            if (bullet == null)
            {
                continue;
            }

            //触碰就爆炸
            if (bullet.skillData.triggerParam == (Byte)enTriggerParam.enTouch)
            {
                // Destroying the other bullet's parent later runs that bullet's own OnDestroy.
                GameObject.Destroy(bullet.transform.parent.gameObject);
            }
            //触碰才出碰撞效果
            else if(bullet.skillData.triggerParam == (Byte)enTriggerParam.enCollider)
            {
                bullet.touchCollider(pos);
            }
        }
    }

    /// <summary>
    /// pos is a Vector2, so the shooter's new position has z set to 0 before adjustTeleportPos
    /// corrects it.
    /// </summary>
    static void teleportTank(Int32 playerID, UInt32 skillID, Vector2 pos)
    {
        SkillData destroySkillData = TableDataManager.instance.getSkillData(skillID);
         TankController tank = RoomManager.instance.getPlayer(playerID);
        if (tank == null)
        {
            return;
        }
        CastSkill caster = tank.GetComponent<CastSkill>();
        if (caster == null)
        {
            return;
        }
        // Only a teleport skill fired by the local main role moves its shooter to the impact
        // point.
        if (caster.player.IsMainRole() && destroySkillData.releaseType == (UInt16)SkillReleaseType.enTeleportExplodePos)
        {
            caster.player.transform.position = pos;

            Movable movable = caster.player.GetComponent<Movable>();
            if (movable != null)
            {
                movable.adjustTeleportPos();
            }
        }
    }

    /// <summary>
    /// The refined area is computed once and used by both the guide branch and the real-damage
    /// branch.
    /// </summary>
    void CheckHurt(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        List<Collider2D> colliderList = getOverlapAreaCollider(skillID, pos, dir);
        
        TankController controller = tankCastSkill.GetComponent<TankController>();
        if(RoomManager.instance.isGuideMode())
        {

            bool isMainRoleFire = controller.isMainRole();
            //无目标被杀时，也需要进入此逻辑
            if (colliderList.Count == 0) {
                if (isMainRoleFire)
                {
                    hasFireEvent = true;
                    string sectionEvent = "guide_event_player_no_die";
                    GuideSectionManager.instance.fireOutGuideEvent(sectionEvent);
                }
            }
            
            foreach (Collider2D item in colliderList)
            {
                GuideHeadInfo info = item.GetComponentInParent<GuideHeadInfo>();
                if(info == null)
                {
                    continue;
                }
                if(controller == info.GetComponent<TankController>())
                {
                    continue;
                }
                // Guide damage comes from a GuideHurt on this bullet. Without one, targets are
                // skipped and hasFireEvent stays unchanged.
                GuideHurt guideHurt = GetComponent<GuideHurt>();
                if(guideHurt != null)
                {
                    hasFireEvent = true;
                    info.subHp(guideHurt.hurt, isMainRoleFire, controller.transform, info.transform);
                }
            }
        }
        else if (controller.isMainRole() || !controller.isPlayer())//只有自己施放的子弹，才能受到碰撞
        {
            if (!RoomManager.instance.IsWatcher)
            {
                Hurter hurter = controller.GetComponent<Hurter>();
                if (hurter != null)
                {
                    // hurtLengthList holds distances and sufferList holds player IDs. They are
                    // filled together, so index i in both lists refers to the same target.
                    List<object> hurtLengthList = new List<object>();
                    List<object> sufferList = new List<object>();
                    // One entry is added for each collider in the area, not for each player.
                    // Example: pos (3,0) with a target whose hurtTrans is at (0,4,0) records a
                    // distance of 5.
                    foreach (Collider2D item in colliderList)
                    {
                        Hurter targetHurt = item.GetComponentInParent<Hurter>();
                        if (targetHurt == null)
                        {
                            continue;
                        }
                        UInt32 playerID = (UInt32)targetHurt.GetComponent<Player>().playerID;
                        sufferList.Add(playerID);
                        float targetDistance = ((Vector3)pos - targetHurt.hurtTrans.position).magnitude;
                        hurtLengthList.Add(targetDistance);

                    }
                    hurter.onCalHurt(this, skillID, hurtLengthList, sufferList);
                }
            }
        }
    }

    /// <summary>
    /// Uses the normalized bulletPath.dir, or +x without a path. An ellipse whose direction entry
    /// is horizontal or vertical is fixed to that axis, whatever way the bullet flew.
    /// </summary>
    Vector2 getDestroyObjectDir(UInt32 skillID)
    {
        Vector2 dir = Vector2.right;
        if (bulletPath != null)
        {
            dir = bulletPath.dir.normalized;
        }
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.ellipse)
        {
            enEllipseDir ellipseDir = getEllipseDir(skillID);
            if (ellipseDir == enEllipseDir.horizontalDir)
            {
                dir = new Vector2(1, 0);
            }
            else if (ellipseDir == enEllipseDir.verticalDir)
            {
                dir = new Vector2(0, 1);
            }
        }
        return dir;
    }

    /// <summary>
    /// Circle: its radius. Ellipse: its length entry. Triangle: with legs a and apex angle A, c =
    /// a·|cos(A/2)| and radius = a²/(2c), which is a/(2cos(A/2)). The degrees are converted with
    /// 3.1415 as π. Example: a=1, A=30 gives c≈0.966 and radius≈0.518.
    /// </summary>
    static float getCircumcircleRadius(UInt32 skillID)
    {
        float radius = 0f;
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.circle)
        {
            radius = getDestroyRadius(skillID);
        }
        else if (destroyType == enDestroyType.triangle)
        {
            float a = getTriangleEdgeLen(skillID);
            float A = getTriangleAngle(skillID);
            float c = a * Mathf.Abs(Mathf.Cos(A / 180f * 3.1415f * 0.5f));
            radius = (a * a) / c / 2f;
        }
        else if (destroyType == enDestroyType.ellipse)
        {
            radius = getEllipseLen(skillID);
        }
        return radius;
    }

    /// <summary>
    /// Only a triangle moves the center away from pos, using the standard circumcenter formula on
    /// its three vertices. Example: the vertices (0.966,0), (0,-0.259) and (0,0.259) give a center
    /// of about (0.448,0). Coincident or collinear vertices, such as an angle of 0, make both
    /// denominators zero.
    /// </summary>
    static Vector2 getCircumcircleCenterPos(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        Vector2 circumcircleCenterPos = pos;
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.triangle)
        {
            Vector2[] trianglePoint = getTriangleVertex(skillID, pos, dir);
            float x1 = trianglePoint[0].x;
            float y1 = trianglePoint[0].y;
            float x2 = trianglePoint[1].x;
            float y2 = trianglePoint[1].y;
            float x3 = trianglePoint[2].x;
            float y3 = trianglePoint[2].y;
            float A12 = x1 * x1 - x2 * x2 + y1 * y1 - y2 * y2;
            float A13 = x1 * x1 - x3 * x3 + y1 * y1 - y3 * y3;
            circumcircleCenterPos.x = (A12 * (y1 - y3) - A13 * (y1 - y2)) / (2 * (y1 - y3) * (x1 - x2) - 2 * (y1 - y2) * (x1 - x3));
            circumcircleCenterPos.y = (A12 * (x1 - x3) - A13 * (x1 - x2)) / (2 * (y1 - y2) * (x1 - x3) - 2 * (y1 - y3) * (x1 - x2));
        }
        return circumcircleCenterPos;
    }

    /// <summary>
    /// The apex lies catheti ahead of pos along dir. The two other vertices lie one edge length
    /// back from the apex, at ±angle/2 around -dir, so the base sits across pos. Example: pos
    /// (0,0), dir (1,0), edge 1, angle 30 gives (0.966,0), (0,-0.259) and (0,0.259).
    /// </summary>
    static Vector2[] getTriangleVertex(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        float triangleLen = getTriangleEdgeLen(skillID);
        float triangleAngle = getTriangleAngle(skillID);
        float catheti = triangleLen * Mathf.Abs(Mathf.Cos(triangleAngle / 180f * 3.1415f * 0.5f));
        Vector2 firstVertex = pos + dir * catheti;
        Vector2 tempDir1 = Quaternion.Euler(0, 0, triangleAngle * 0.5f) * (-dir);
        Vector2 tempDir2 = Quaternion.Euler(0, 0, -triangleAngle * 0.5f) * (-dir);
        Vector2 secondVertex = firstVertex + tempDir1 * triangleLen;
        Vector2 thridVertex = firstVertex + tempDir2 * triangleLen;
        return new Vector2[] { firstVertex, secondVertex, thridVertex };
    }

    /// <summary>
    /// Keeps only colliders from the shared list that belong to a Player or a bullet. Null entries
    /// are skipped, because objects can be destroyed after the overlap query.
    /// </summary>
    static List<Collider2D> getOverlapAreaCollider(UInt32 skillID, Vector2 pos, Vector2 dir)
    {
        List<Collider2D> colliderList = new List<Collider2D>();
        Vector2 circumcircleCenter = getCircumcircleCenterPos(skillID, pos, dir);
        Vector2 targetPos = Vector2.zero;
        foreach (Collider2D item in BulletAction.colliderList)
        {
            if (item == null)
            {
                continue;
            }
            Player player = item.GetComponentInParent<Player>();
            if (player != null)
            {
                targetPos = player.hurter.hurtTrans.position;
            }
            else if (item.GetComponent<BulletAction>() != null)
            {
                targetPos = item.GetComponent<BulletAction>().transform.position;
            }
            else
            {
                continue;
            }
            // The ray starts at pos but is aimed from the circumcircle center toward the target.
            // It only hits the Default layer within 1000 units. The hit point is what gets tested
            // against the shape, not the target itself.
            Vector2 raycastDir = targetPos - circumcircleCenter;
            raycastDir.Normalize();
            RaycastHit2D raycast = Physics2D.Raycast(pos, raycastDir, 1000, 1 << LayerMask.NameToLayer("Default"));
            if (raycast.collider == null)
            {
                continue;
            }
            if (isInArea(skillID, pos, dir, raycast.point))
            {
                colliderList.Add(item);
            }
        }
        return colliderList;
    }

    /// <summary>
    /// An invalid type, or a point outside the triangle, returns false.
    /// </summary>
    static bool isInArea(UInt32 skillID, Vector2 center, Vector2 dir, Vector2 hitPos)
    {
        enDestroyType destroyType = getDestroyType(skillID);
        if (destroyType == enDestroyType.circle)
        {
            float radius = getDestroyRadius(skillID);
            return DestroyedObject.inCircle(center, hitPos, radius);
        }
        else if (destroyType == enDestroyType.triangle)
        {
            Vector2[] trianglePoint = getTriangleVertex(skillID, center, dir);
            if(DestroyedObject.inTriangle(hitPos, trianglePoint[0], trianglePoint[1], trianglePoint[2]))
            {
                return true;
            }
        }
        else if (destroyType == enDestroyType.ellipse)
        {
            float focuslen = getEllipseFocuslen(skillID);
            float length = getEllipseLen(skillID);
            // The foci lie focuslen on each side of the center along dir. Example: center (0,0),
            // dir (1,0) and focuslen 0.5 give foci at (0.5,0) and (-0.5,0).
            Vector2 focus1 = center + dir * focuslen;
            Vector2 focus2 = center - dir * focuslen;
            return DestroyedObject.inEllipse(hitPos, focus1, focus2, length);
        }
        return false;
    }

    protected bool isTargetDie(Collider2D collider)
    {
        Player targetPlayer = collider.GetComponentInParent<Player>();
        if (targetPlayer == null)
        {
            return false;
        }
        TankController targetController = targetPlayer.GetComponent<TankController>();
        if (targetController != null && targetController.isDie)
        {
            return true;
        }
        return false;
    }

    protected bool isCasterSelf(Collider2D collider)
    {
        if(collider == null || tankCastSkill == null)
        {
            return false;
        }
        Player targetPlayer = collider.GetComponentInParent<Player>();
        Player player = tankCastSkill.GetComponent<Player>();
        if (player != null && targetPlayer != null && player == targetPlayer)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for a dead target or for the shooter's own tank. Either check alone is enough.
    /// </summary>
    protected bool invalidCollider(Collider2D collider)
    {
        if(isTargetDie(collider))
        {
            return true;
        }
        if(isCasterSelf(collider))
        {
            return true;
        }
        return false;
    }

    protected bool isFirePillar(Collider2D collider)
    {
        BulletFirePillarTrigger fire = collider.GetComponent<BulletFirePillarTrigger>();
        return fire != null;
    }

    protected bool isWindPillar(Collider2D collider)
    {
        BulletWindPillarTrigger wind = collider.GetComponent<BulletWindPillarTrigger>();
        return wind != null;
    }

    /// <summary>
    /// Watchers do nothing here, and only the shooter's side proceeds. A single skill ends the turn
    /// with getTurnLeftTime, or after 1 second if the bullet died outside the camera view. A double
    /// skill only fires onTerminalSkilll, for the bullet whose skill is the caster's terminal
    /// skill.
    /// </summary>
    protected void terminalSkilll() 
    {
        if(RoomManager.instance.IsWatcher)
        {
            return;
        }
        if (tankCastSkill.player.IsMainRole() || !tankCastSkill.GetComponent<TankController>().isPlayer())
        {
            
            if (!tankCastSkill.player.isDoubleSkill())
            {
                float turnLeftTime = getTurnLeftTime();
                if(CameraController.instance != null && CameraController.instance.isPosOutSight(transform.position))
                {
                    turnLeftTime = 1f;
                }
                KBEngine.Event.fireIn("nextTurn", tankCastSkill.player.playerID, turnLeftTime);
            }
            else if (tankCastSkill.curSkillID != 0 && skillID == tankCastSkill.terminalSkillID)
            {
                KBEngine.Event.fireOut("onTerminalSkilll", tankCastSkill.player.playerID, releasePower);
            }
        }
    }
}
