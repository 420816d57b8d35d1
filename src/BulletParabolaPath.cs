/*
 * Flies a bullet along a parabola computed in closed form from its launch point. The initial
 * velocity is the given force, scaled per axis by the skill's "x" and "y" track parameters; wind
 * acts as horizontal acceleration and gravity is fixed. Movement starts only after pushPathData
 * sets startTime, and it halts while the BulletAction on this object or a child reports stop. Each
 * frame flyDir is set to the unit direction of travel and the bullet can be turned to face it. A
 * child effect is shown while the caster's isTrail returns true.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletParabolaPath : BulletPath
{

    GameObject powerObj = null;
    public BulletParabolaPath() { }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        // Needs a BulletAction on this object or a child; the effect is looked for only among that
        // transform's direct children.
        Transform effectTransform = transform.GetComponentInChildren<BulletAction>().transform.FindChild("eff_powerup");
        if (effectTransform != null)
        {
            powerObj = effectTransform.gameObject;
        }

    }

    /// <summary>
    /// A missing or empty "x" gives 1, which means no scaling; a force of (4,6) with "x" set to 0.5
    /// gives an initial x velocity of 2.
    /// </summary>
    float getHorizontalForce()
    {
        List<string> param;
        if (skillData.trackParam.TryGetValue("x", out param) && param.Count > 0)
        {
            return float.Parse(param[0]);
        }
        return 1f;
    }

    float getVerticalForce()
    {
        List<string> param;
        if (skillData.trackParam.TryGetValue("y", out param) && param.Count > 0)
        {
            return float.Parse(param[0]);
        }
        return 1f;
    }

    public override void pushPathData(Vector2 force, CastSkill castSkill, SkillData skillData, float releasePower)
    {
        base.pushPathData(force, castSkill, skillData, releasePower);
        // The scaling must follow the base call, because that call sets initVelocity from force.
        initVelocity.x = initVelocity.x * getHorizontalForce();
        initVelocity.y = initVelocity.y * getVerticalForce();
    }

    void UpdatePos()
    {
        BulletAction action = transform.GetComponentInChildren<BulletAction>();
        if (action != null)
        {
            if (action.stop)
            {
                return;
            }
        }

        if (tankCastSkill.player.isTrail())
        {
            if (powerObj != null)
            {
                powerObj.SetActive(true);
            }
        }

        // For example, with vx 2, vy 6, wind 1 and t 0.5, the offset is x = 1 + 0.125 = 1.125 and
        // y = 3 − 1.225 = 1.775.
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

        flyDir = nextPos - lastPos;
        // Normalized only when nonzero, so a frame with no movement leaves flyDir as zero.
        if(flyDir!=Vector2.zero)
        flyDir = flyDir.normalized;

        // When autoAdjustAng is false, the identity rotation set just above stays in place.
        if (autoAdjustAng)
        {
            dir = nextPos - lastPos;
            transform.up = dir.normalized;
            if (dir.x < 0)
            {
                transform.Rotate(new Vector3(0, 180, 0));
            }
        }
    }


    // Update is called once per frame
    protected override void Update()
    {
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
