/*
 * Controller for one tank driven by a server entity, extending TankController with input handling,
 * server sync and event relays. For the local main role, FixedUpdate sends position and body
 * rotation to the server, and movement, gun and fire input become Player, Movable and CastSkill
 * calls. Engine events registered in initEvent drive animation and movement for the tank whose ID
 * matches playerID. Movable's drop callbacks go out to the engine as dropBegin and dropEnd events,
 * and OnDestroy undoes both kinds of registration. onTerminalSkilll finishes a double skill by
 * firing the chain again and scheduling the next turn.
 */
using UnityEngine;
using System.Collections;
using KBEngine;
using System.Collections.Generic;


public class PlayerController : TankController
{
    /// <summary>
    /// Found in Start. Until then gunAngle returns 0, and FixedUpdate needs it to read the body
    /// rotation.
    /// </summary>
    private Transform tankBody; 

    /// <summary>
    /// World position at the last send to the server; starts at the origin, so the first move away
    /// from it triggers a send.
    /// </summary>
    private Vector3 lastLocalPos = Vector3.zero;

    //获取CastSkill的gunAngle
    public int gunAngle
    {
        get
        {
            // Maps the body's z Euler angle from 0..360 into -180..180, adds the CastSkill gun
            // angle and truncates to int. Example: body z 350 and gun angle 30 give -10 + 30 = 20.
            if (tankBody != null)
            {
                float angle = 0;
                if (tankBody.localEulerAngles.z > 180)
                {
                    angle = tankBody.localEulerAngles.z - 360;
                }
                else
                {
                    angle = tankBody.localEulerAngles.z;
                }
                return (int)( angle + tankCastSkill.gunAngle );
            }
            return 0;
        }
    }

	void Start(){
        tankBody = this.transform.FindChild("body");
	}

    protected override void initEvent()
    {
        // Engine events are added on top of the base registrations. Movable's drop events are
        // plain C# events, so OnDestroy unsubscribes them separately.
        base.initEvent();
        KBEngine.Event.registerOut("onTankFireStart" , this , "onTankFireStart");
        KBEngine.Event.registerOut("onMoveStart" , this , "onMoveStart");
        KBEngine.Event.registerOut("onMoveStop" , this , "onMoveStop");
        KBEngine.Event.registerOut("onMoveForbid", this, "onMoveForbid");
        KBEngine.Event.registerOut("onDropBegin" , this , "onDropBegin");
        KBEngine.Event.registerOut("onDropEnd" , this , "onDropEnd");
        KBEngine.Event.registerOut("onFlyToTarget", this, "onFlyToTarget");
        KBEngine.Event.registerOut("onTerminalSkilll", this, "onTerminalSkilll");
        GetComponent<Movable>().dropBeginEvent += dropBegin;
        GetComponent<Movable>().dropEndEvent += dropEnd;
    }

    //坦克主角同步位置到服务器
    void FixedUpdate()
    {
        if (isMainRole() == false)
        {
            return;
        }

        // Guide mode sends no position updates.
        if (RoomManager.instance.isGuideMode())
        {
            return;
        }

        // Sends only after moving more than 0.01 since the last send. The position goes out as (x,
        // z, y); for example (1, 2, 3) is sent as (1, 3, 2).
        if (Vector3.Distance(lastLocalPos, gameObject.transform.position) > 0.01f)
        {
            KBEngine.Event.fireIn("updateTank",
                new Vector3(gameObject.transform.position.x, gameObject.transform.position.z, gameObject.transform.position.y),
                tankBody.rotation.eulerAngles);
            lastLocalPos = gameObject.transform.position;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        KBEngine.Event.deregisterOut(this);

        // The Movable events are unsubscribed only if the component is still present.
        Movable mover = GetComponent<Movable>();
        if (mover != null)
        {
            mover.dropBeginEvent -= dropBegin;
            mover.dropEndEvent -= dropEnd;
        }
    }

    public override void moveLeftDown()
    {
        if (!canOperatorTank())
        {
            return;
        }

        // While a forbid-move state is active, the press only turns the tank to face left, settles
        // it on the ground and updates its direction, with no movement. The matching release then
        // also returns early, so the base stop is not called.
        if (player.isForbidMove())
        {
            mover.setForwardDir(false);
            mover.delayPutOnGround();
            StartCoroutine(mover.delayUpdateTankDirection());
            return;
        }

        base.moveLeftDown();
    }

	public override void moveLeftUp(){
        if (!canOperatorTank())
        {
            return;
        }

        if (player.isForbidMove())
        {
            return;
        }

        base.moveLeftUp();
	}


	public override void moveRightDown()
    {
        if (!canOperatorTank())
        {
            return;
        }

        if (player.isForbidMove())
        {
            // Right-hand counterpart of moveLeftDown's forbid-move branch, facing right.
            mover.setForwardDir(true);
            mover.delayPutOnGround();
            StartCoroutine(mover.delayUpdateTankDirection());
            return;
        }
        base.moveRightDown();
	}

	public override void moveRightUp(){
        if (!canOperatorTank())
        {
            return;
        }
        
        if (player.isForbidMove())
        {
            return;
        }

        base.moveRightUp();
	}

	public void GunUpDown()
    {
		player.OnGunAdjustBegin ();
		// The flag is true for the up button and false for the down button; the matching release
		// passes the same flag to endAdjustGunAngle.
		tankCastSkill.startAdjustGunAngle (true);
	}

	public void GunUpUp()
    {
		player.OnGunAdjustEnd ();
		tankCastSkill.endAdjustGunAngle (true);
	}

	public void GunDownDown()
    {
		player.OnGunAdjustBegin ();
		tankCastSkill.startAdjustGunAngle (false);
	}

	public void GunDownUp()
    {
		player.OnGunAdjustEnd ();
		tankCastSkill.endAdjustGunAngle (false);
	}

	public void FireStart()
    {
        tankFireStart();
    }

    /// <summary>
    /// ratio scales maxPower; for example ratio 0.5 with maxPower 100 requests power 50. A skill ID
    /// of 0 means nothing is fired, and each request gets a fresh skillSSID.
    /// </summary>
    public void Fire(float ratio)
    {

        if (!canOperatorTank())
        {
            return;
        }
        CastSkill castSkill = player.GetComponent<CastSkill>();

        uint skillID = castSkill.getSkillID(); 
        if (skillID == 0)
        {
            return;
        }
        //瞬发技能配置为魔法技能,当进行蹭蹭操作时使用魔法技
        castSkill.setCastSkill(skillID);

        ulong skillSSID = castSkill.generateSkillSSID();

        requestFire(skillID, castSkill.shootSpot.transform.position,(Vector3)castSkill.releaseDir, castSkill.maxPower*ratio,skillSSID);
  
    }

    /// <summary>
    /// Runs when a double skill's terminal skill (the last of its chain) ends on this tank: fires the
    /// skill once more, its whole chain, after a short delay, clears both IDs so it fires only once,
    /// and asks for the next turn after 2 seconds, or 4 when the chain has a separate terminal skill.
    /// </summary>
    public void onTerminalSkilll(int id, float releasePower)
    {
        if (playerID != id)
        {
            return;
        }
        CastSkill castSkill = player.GetComponent<CastSkill>();
        if (castSkill.curSkillID == 0)
        {
            return;
        }
        Debug.Log("tank:" + id + "释放技能结束，触发终止技能事件");
        StartCoroutine(delayCastSkill(castSkill.curSkillID, castSkill.shootSpot.transform.position, (Vector3)castSkill.releaseDir, releasePower));

        float delayNextTurnTime = 2;
        if (castSkill.curSkillID != castSkill.terminalSkillID)
        {                  
            //终止技存在时，技能结束需要延后.(为啥是4秒?，技能放完1秒，终止技放完1秒，然后回合提前s时)
            delayNextTurnTime = 4;
        }

        // The coroutine already received curSkillID as an argument, so clearing both IDs here does
        // not cancel the delayed shot. A repeated event then returns at the zero check.
        castSkill.curSkillID = 0;
        castSkill.terminalSkillID = 0;
        KBEngine.Event.fireIn("nextTurn", castSkill.player.playerID, delayNextTurnTime);
    }

    /// <summary>
    /// Waits 0.5 seconds, then fires with the position and direction captured when the event
    /// arrived, but with a skillSSID generated at fire time.
    /// </summary>
    private IEnumerator delayCastSkill(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower)
    {
        yield return new WaitForSeconds(0.5f);
        CastSkill castSkill = player.GetComponent<CastSkill>();
        ulong skillSSID = castSkill.generateSkillSSID();
                
        requestFire(skillID, releasePos, releaseDir, releasePower, skillSSID);
    }

    void tankFireStart()
    {
        if (!canOperatorTank() )
        {
            return;
        }
        // Tells the server that firing has started and plays the hold animation locally.
        KBEngine.Event.fireIn("tankFireStart");
        player.FireStart();
    }

    /// <summary>
    /// Relays Movable's local drop callbacks for this tank to the engine.
    /// </summary>
    public void dropBegin(int id, Vector3 touchPos, float dist)
    {
        if (player == null || playerID != id)
        {
            return;
        }
        KBEngine.Event.fireIn("dropBegin", id, touchPos, dist);
    }

    public void dropEnd(int id, Vector3 touchPos, float dist)
    {
        if (player == null || playerID != id)
        {
            return;
        }
        KBEngine.Event.fireIn("dropEnd", id, touchPos, dist);
    }

    public void onTankFireStart(int id)
    {
        if (player == null || playerID != id)
        {
            return;
        }

        // The main role already played the hold in tankFireStart, so only other tanks animate
        // here.
        if (!isMainRole())
            player.FireStart();
    }


    public void onMoveStart(int id)
    {
        if (player == null || playerID != id)
        {
            return;
        }
        player.OnBeginMove();
    }

    public void onMoveForbid(int id)
    {
        if (player == null || playerID != id)
        {
            return;
        }

        player.OnForbidMove();
    }

    public void onMoveStop(int id)
    {
        if (player == null || playerID != id)
        {
            return;
        }

        player.OnEndMove();
    }

    public void onDropBegin(int id, Vector3 pos, float dist)
    {
        if (player == null || playerID != id)
        {
            return;
        }
        // Engine drop events for this tank go to smoothMover.
        smoothMover.onDropBegin(pos, dist);
    }


    public void onDropEnd(int id, Vector3 pos, float dist)
    {
        if (player == null || playerID != id)
        {
            return;
        }
        smoothMover.onDropEnd(pos, dist);
    }

    /// <summary>
    /// Moves the tank next to the target, 0.5 above it and offset by length along x on the side
    /// this tank is already on. Tries the full offset, then half, through getScenePosition, which
    /// treats Vector3.zero as no position found; otherwise it uses the raised target position.
    /// Example: tank at x 5, target at x 2, length 3 tries x 5, then 3.5.
    /// </summary>
    public void onFlyToTarget(uint id, uint targetID, float length)
    {

        if (player == null || playerID != id)
        {
            return;
        }

        TankController target = RoomManager.instance.getPlayer((int)targetID);
        if (target == null)
        {
            return;
        }

        Vector3 targetPos = Vector3.zero;
        //目标位置
        Vector3 fromPos = target.transform.position;
        fromPos.y += 0.5f;

        //坦克有偏移
        Vector3 dir = transform.position.x >= target.transform.position.x ? new Vector3(1, 0) : new Vector3(-1, 0);
        targetPos = fromPos + dir * length;

        //寻找指定位置附近所有的障碍物位置
        Vector3 pos = DestroyedObject.getScenePosition(targetPos, 0f);
        if (pos == Vector3.zero)
        {
            targetPos = fromPos + dir * (length*0.5f);
            pos = DestroyedObject.getScenePosition(targetPos, 0f);
            if (pos == Vector3.zero)
            {
                pos = fromPos;
            }
        }

        transform.position= pos;
        Movable movable = GetComponent<Movable>();
        if (movable != null)
        {
            // After the direct position jump, Movable settles the tank onto the ground.
            movable.delayPutOnGround();
        }
    }
}
