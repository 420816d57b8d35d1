/*
 * Connects a tank's Player, Movable, SmoothMove and CastSkill components to the KBEngine event
 * system. Gameplay calls go inward through fireIn, tagged with playerID. The outward events
 * registered at Awake reach every tank, and each handler compares the event's id with playerID so
 * only the matching tank acts. requestFire casts locally (when isPlayer) and sends tankFire;
 * onTankFire replays the cast only on tanks that are not the main role, so the local tank does not
 * cast twice. All handlers are deregistered in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using KBEngine;
using System;

public class TankController : MonoBehaviour {

	protected CastSkill         tankCastSkill;
	protected Movable           mover;

	protected SmoothMove        smoothMover;

	[HideInInspector]
	public Player               player;
	[HideInInspector]
	public int                  playerID;
	[HideInInspector]
	public byte                 camp;
	[HideInInspector]
	public bool                 isDie;
	[HideInInspector]
	public SceneEntity      tankEntity;

	/// <summary>
	/// Setting position moves the tank at once, while destPosition hands the target to SmoothMove.
	/// </summary>
	public Vector3 position{
		set{
			transform.position = value;
		}
	}

	public Vector3 destPosition{
		set{
			smoothMover.destPosition = value;
		}
	}

	public Vector3 direction{
		get{
			return smoothMover.direction;
		}
		set{
			smoothMover.direction = value;
		}
	}

	void Awake()
	{
		player = GetComponent<Player>();

		// SmoothMove is added when missing so direction and destPosition always have a target;
		// Movable and CastSkill are not added.
		smoothMover = GetComponent<SmoothMove>();
		if(smoothMover == null)
		{
			smoothMover = gameObject.AddComponent<SmoothMove>();
		}

		mover = GetComponent<Movable>();
		tankCastSkill = GetComponent<CastSkill>();

		initEvent();
	}
	
	protected virtual void initEvent()
	{
		KBEngine.Event.registerOut("onTankFire", this, "onTankFire");
		KBEngine.Event.registerOut("onDie", this, "onDie");
		KBEngine.Event.registerOut("onRelive", this, "onRelive");
		KBEngine.Event.registerOut("onSubHp", this, "onSubHp");
		KBEngine.Event.registerOut("onRefresHurtFlutter", this, "onRefresHurtFlutter");
		KBEngine.Event.registerOut("onBulletDestroy", this, "onBulletDestroy");
	}

	protected virtual void OnDestroy()
	{
		KBEngine.Event.deregisterOut(this);
	}

	/// <summary>
	/// False when there is no client app; otherwise compares this tank's id with the local entity
	/// id.
	/// </summary>
	public bool isMainRole()
	{
		if(KBEngineApp.app == null){
			return false;
		}
		return playerID == KBEngineApp.app.entity_id;
	}
	public virtual bool isPlayer()
	{
		return true;
	}
	
	public void setGunAngleAction(Action<float> action)
	{
		if(tankCastSkill != null)
		{
			tankCastSkill.ActionAngle = action;
		}
	}

	public  bool   canOperatorTank()
	{
		return !isDie;
	}
	
	/// <summary>
	/// moveState -1 moves left, 1 moves right and 0 stops; each button release sets 0. All four are
	/// ignored while dead or while the player forbids movement.
	/// </summary>
	public virtual void moveLeftDown()
	{
		if(!canOperatorTank())	return;

		if(player.isForbidMove()) return;

		mover.moveState = -1;
		mover.setCtrlBtnState(-1);
	}
	
	public virtual void moveLeftUp()
	{
		if(!canOperatorTank())   return;
		
		if(player.isForbidMove()) return;
		
		mover.moveState = 0;
		mover.setCtrlBtnState(0);
	}

	public virtual void moveRightDown()
	{
		if(!canOperatorTank())   return;
		
		if(player.isForbidMove()) return;
		
		mover.moveState = 1;
		mover.setCtrlBtnState(1);
	}
	
	public virtual void moveRightUp()
	{	
		if(!canOperatorTank())   return;
		
		if(player.isForbidMove()) return;
		
		mover.moveState = 0;
		mover.setCtrlBtnState(0);
	}

	public void calHurt(int attackPlayerID, UInt32 skillID, List<object> hurtLengthList, List<object> sufferList)
	{
		KBEngine.Event.fireIn("calHurt", playerID, attackPlayerID, skillID,
		                      hurtLengthList, sufferList);
	}

	public void die()
	{
		KBEngine.Event.fireIn("die", playerID);
	}

	public void enterRegion(UInt64 skillSerialID, UInt32 skillID, float elapseTime)
	{
		KBEngine.Event.fireIn("enterRegion", playerID, skillSerialID,  skillID, elapseTime);
	}

	public void leaveRegion(UInt64 skillSerialID)
	{
		KBEngine.Event.fireIn("leaveRegion", playerID, skillSerialID);
	}

	public void skillStateTrigger(UInt32 skillID)
	{
		KBEngine.Event.fireIn("skillStateTrigger", playerID, skillID);
	}

	public void requestFire(uint skillID, Vector3 releasePos, Vector3 releaseDir, Single releasePower, UInt64 skillSSID)
	{
		// isPlayer is virtual; when it returns false the local cast is skipped but tankFire is
		// still sent.
		if(isPlayer()){
			player.castSkill(skillID, releasePos, releaseDir, releasePower, skillSSID);
		}
		KBEngine.Event.fireIn("tankFire", playerID, skillID, releasePos, releaseDir, releasePower, skillSSID);
	}

	public void onTankFire(int id, uint skillID, Vector3 releasePos, Vector3 releaseDir, Single releasePower, UInt64 ssid)
	{
		if(player == null || playerID != id)  return;

		if(!isMainRole())
		{
			player.castSkill(skillID, releasePos, releaseDir, releasePower, ssid);
		}
	}

	public void bulletDestroy(int playerid, uint skillID, ulong skillSerialID, Vector3 bulletPos, Vector3 bulletDir, float releasePower)
	{
		KBEngine.Event.fireIn("bulletDestroy", playerid, skillID, skillSerialID, bulletPos, bulletDir, releasePower);
	}

	public void onBulletDestroy(int id, uint skillID, UInt64 skillSerialID, Vector3 bulletPos, Vector3 bulletDir, float releasePower)
	{
		if(player == null || playerID != id)  return;

		// Uses the live bullet when CastSkill still tracks that serial id; otherwise the static
		// call handles the destruction from the synced values alone.
		BulletAction bulletAction = player.GetComponent<CastSkill>().getBullet(skillSerialID);
		if(bulletAction != null){
			bulletAction.bulletDestroy(id, skillID, bulletPos, bulletDir, releasePower);
		}else{
			BulletAction.bulletDestroySynInfo(id, skillID, bulletPos, bulletDir, releasePower);
		}
	}

	public void onDie(int id)
	{
		// The isDie check makes repeated die events for the same tank do nothing.
		if(player == null || playerID != id || isDie)  return;

		mover.moveState = 0;
		isDie = true;
		player.OnDie();
		
		Vector3 pos = transform.position;
		// Only z changes; x and y stay where the tank died.
		pos.z = 0.1f;
		transform.position = pos;

		stopTankSound();
		removeEffect();
	}

	public void onRelive(int id)
	{
		// Only acts on a dead tank, so a relive without a prior death is ignored.
		if(player == null || playerID != id || !isDie)  return;

		mover.moveState = 0;

		isDie = false;
		player.OnRelive();
	}

	public void onSubHp(int id, bool subByAttack, float hp)
	{
		if(player == null || playerID != id) return;
		
		// Hp lost from an attack is skipped here; onRefresHurtFlutter plays the hit reaction for
		// that case, the critical variant when critical is set.
		if(subByAttack){
			return;
		}
		//受伤
		player.OnHit();
	}

	public void onRefresHurtFlutter(bool sub, int hp, bool critical, uint attackID, uint sufferID)
	{
		if(player == null || playerID != sufferID)  return;
		
		if(!sub){
			return;
		}
		if(critical){
			//暴击
			player.onAcuteHit();
		}else{
			player.OnHit();
		}
		
	}

	void removeEffect()
	{
		// State effects may sit under the root or under body, so both places are cleared.
		Transform trans = transform.FindChild("stateEffect");
		removeChildObj(trans);
		trans = transform.FindChild("body/stateEffect");
		removeChildObj(trans);
	}

	void removeChildObj(Transform parent)
	{
		if(parent == null){
			return;
		}

		// Goes backwards and detaches each child first, because Destroy only takes effect at frame
		// end and the child would otherwise still count as attached.
		for(int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			if(child == null){
				continue;
			}
			child.parent = null;
			Destroy(child.gameObject);
		}
	}

	public void stopTankSound()
	{
		TankAnimSound sound = GetComponent<TankAnimSound>();
		if(sound != null)
		{
			sound.stopSound();
		}
	}

}
