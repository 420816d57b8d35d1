/*
 * Flies a bullet along a parabola shaped by wind and gravity until another living tank comes
 * within a radius of it. From then on it turns toward that tank and flies straight, at a speed set
 * by the release power. pushPathData must run first: it sets the start time, the launch values and
 * the radius, which is read from the skill's "radius" track parameter. A status effect loaded in
 * Start stays hidden until a target is found, is then shown on that tank, and is destroyed
 * together with the bullet.
 */
using UnityEngine;
using System.Collections.Generic;
using gamelogic;

public class BulletChangePath : BulletPath
{
    /// <summary>
    /// Becomes true on the first frame a target is found and never resets, so the parabola is not
    /// resumed and the direction is not re-aimed.
    /// </summary>
    bool changePath = false;
    /// <summary>
    /// pushPathData overwrites this value; a missing "radius" parameter gives 0, so only a tank at
    /// zero distance would count.
    /// </summary>
    float radius = 5f;
    Vector3 flyPathDir;

    GameObject effectObj;
    public BulletChangePath() { }

    protected override void Start()
    {
        base.Start();

        string effectPath = "Prefabs/Effect/StateEffect/status_eff_17.prefab";
        // The load may finish after this component is gone; then `this` compares false and the
        // effect is destroyed here, since OnDestroy has already run.
        ResourceLoader.loadResource(effectPath, new Vector2() { x = 10000 }, Quaternion.identity, go =>
        {
            effectObj = go as GameObject;
            effectObj.SetActive(false);
            if (!this)
            {
                Destroy(effectObj);
            }
        });
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (effectObj)
        {
            Destroy(effectObj);
        }
    }
    public override void pushPathData(Vector2 force, CastSkill castSkill, SkillData skillData, float releasePower)
    {
        base.pushPathData(force, castSkill, skillData, releasePower);
        radius = getRadius();
    }

    /// <summary>
    /// float.Parse throws if the first value is not numeric.
    /// </summary>
    float getRadius()
    {
        List<string> param;
        if (skillData.trackParam.TryGetValue("radius", out param) && param.Count > 0)
        {
            return float.Parse(param[0]);
        }
        return 0f;
    }

    /// <summary>
    /// Returns the first match in dictionary order, not the nearest tank; the caster and dead tanks
    /// are skipped.
    /// </summary>
    Transform getTankInRange()
    {
        Dictionary<int, TankController> playerList = RoomManager.instance.players;
        foreach (TankController player in playerList.Values)
        {
            if (player.playerID == tankCastSkill.player.playerID)
            {
                continue;
            }
            ///死亡的坦克不判断
            if (player.isDie)
            {
                continue;
            }
            if (isInCircle(transform.position, player.transform.position, radius))
            {
                return player.transform;
            }
        }
        return null;
    }

    bool isInCircle(Vector3 centerPos, Vector3 pos, float radius)
    {
        // Both points become Vector2, so z is ignored: a bullet at (0,0,0) and a tank at (3,4,9)
        // are 5 apart, which is inside radius 5.
        return Vector2.Distance(centerPos, pos) <= radius;
    }

    void UpdatePos()
    {
        BulletAction action = GetComponent<BulletAction>();
        if (action != null)
        {
            if (action.stop)
            {
                return;
            }
        }

        // This search runs every frame, even after the lock, but its result is only used before
        // the lock.
        Transform target = getTankInRange();
        if (!changePath && target != null)
        {
            changePath = true;

            // The direction is fixed at the moment of locking, so later movement of the target is
            // not followed.
            flyPathDir = (target.position - transform.position).normalized;

            if (effectObj != null)
            {
                effectObj.transform.position = target.position;
                effectObj.transform.rotation = target.rotation;
                effectObj.SetActive(true);
            }
        }
        if (changePath)
        {
            transform.up = flyPathDir;
            // Moves at releasePower units per second: with releasePower 2 and a 0.02 s frame, the
            // bullet advances 0.04 units.
            transform.position += flyPathDir * Time.deltaTime * releasePower;
            return;
        }


        // The position comes in closed form from the elapsed time t rather than by adding up
        // steps: with vx 3, vy 4, wind 0 and t 1, the offset is (3, 4 − 4.9) = (3, −0.9).
        float flyTime = Time.time - startTime;

        //求出x轴与y轴速度
        float velX = 0f;
        float velY = 0f;

        //求出当前位置下的x与y坐标
        velX = initVelocity.x * flyTime + 0.5f * wind * flyTime * flyTime;
        velY = initVelocity.y * flyTime + 0.5f * getAccY() * flyTime * flyTime;



        Vector2 nextPos = new Vector2(initPos.x + velX, initPos.y + velY);
        Vector2 lastPos = transform.position;
        transform.position = nextPos;
        transform.rotation = Quaternion.identity;

        // flyDir holds the raw, unnormalized displacement of this frame.
        flyDir = nextPos - lastPos;

        transform.up = flyDir.normalized;
        // For leftward travel the bullet is mirrored around its vertical axis after being aimed
        // along flyDir.
        if (flyDir.x < 0)
        {
            transform.Rotate(new Vector3(0, 180, 0));
        }
    }


    // Update is called once per frame
    protected override void Update()
    {
        // startTime stays 0 until pushPathData runs, so before launch neither the movement nor the
        // base off-screen check happens.
        if (startTime != 0f)
        {
            base.Update();
            UpdatePos();
        }
    }

    float getAccY()
    {
        return -9.8f;
    }
}
