/*
 * Turns a bullet into an area trigger. A tank entering it gets enterRegion with the skill serial,
 * the skill ID and the seconds since pushSkillData; a tank leaving it gets leaveRegion. Tanks
 * inside are tracked so each one is released when the bullet is destroyed. Touching a
 * DestroyedObject stores it and terminates the skill, and FixedUpdate terminates again on the
 * first detect point that touches it. Colliders rejected by isTargetDie, and pillar colliders, are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class BulletRegionTrigger : BulletAction
{
    List<TankController> enterTankList = new List<TankController>();
    float beginTime;
    public BulletRegionTrigger()
    { }

    public override void pushSkillData(SkillData data, CastSkill cast, ulong skillSerialID,float releasePower)
    {
        base.pushSkillData(data, cast, skillSerialID, releasePower);
        // The start of the elapsed time passed to enterRegion: a tank entering 1.5 s after this
        // call gets 1.5.
        beginTime = Time.time;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isTargetDie(other))
            return;
        //////子弹火柱使能判断
        if (isFirePillar(other))
            return;
        //////子弹风柱使能判断
        if (isWindPillar(other))
            return;
        DestroyedObject destroyedObject = other.GetComponent<DestroyedObject>();
        if (destroyedObject != null)
        {
            detectedObject = destroyedObject;
            terminalSkilll();
        }
        else
        {
            Player player = other.GetComponentInParent<Player>();
            if (player != null)
            { 
                TankController controller = player.GetComponent<TankController>();
                if (controller != null)
                {
                    Debug.Log("坦克进入触发区域,tankID"+controller.playerID);
                    float time = Time.time - beginTime;
                    // enterRegion runs on every entry, including repeated entries by colliders of
                    // a tank already inside, while the list keeps only one entry per tank.
                    controller.enterRegion(skillSerialID, skillID, time);
                    if (!enterTankList.Contains(controller))
                    {
                        enterTankList.Add(controller);
                    }
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Exits that isTargetDie rejects are skipped, so such a tank stays listed and gets
        // leaveRegion only from OnDestroy.
        if (isTargetDie(other))
            return;
        Player player = other.GetComponentInParent<Player>();
        if (player != null)
        {
            TankController controller = player.GetComponent<TankController>();
            if (controller != null)
            {
                Debug.Log("坦克离开触发区域, tankID" + controller.playerID);
                // leaveRegion runs as soon as any collider of the tank exits, even if others are
                // still inside.
                controller.leaveRegion(skillSerialID);
                if (enterTankList.Contains(controller))
                {
                    enterTankList.Remove(controller);
                }
            }
        }
    }


    void FixedUpdate()
    {
        detectTouchObject();
    }

    void detectTouchObject()
    {
        if (detectedObject == null || stop)
            return;
        foreach (Transform point in detectPoints)
        {
            if (detectedObject.isTouch(point.position))
            {
                stop = true;
                terminalSkilll();
                break;
            }
        }
    }
    /// <summary>
    /// Every tank still listed gets leaveRegion before the base cleanup, so none stays registered
    /// in a region that no longer exists.
    /// </summary>
    protected override void OnDestroy()
    {
        if (enterTankList.Count > 0)
        {
            enterTankList.ForEach(a => {
                a.leaveRegion(skillSerialID);
            });
            enterTankList.Clear();
        }
        base.OnDestroy();
    }
}
