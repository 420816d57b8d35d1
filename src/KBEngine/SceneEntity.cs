/*
 * Binds battle actions from the UI to the cell part of the matching tank entity and turns server
 * battle notifications into UI events. __init__ registers its handlers on every instance, so each
 * scene entity receives every event of these names. Each outgoing handler then forwards through
 * cellCall only when the event's playerID equals this entity's id. The server-called on* methods
 * and set_isInTurn fire out events, while tankAttrList is replaced and tankStateList is appended
 * or trimmed as attribute and state updates arrive.
 */
namespace KBEngine
{
  using System; 
  using UnityEngine; 
  using System.Collections.Generic;
  using KBEngine;
	 	
	public class SceneEntity : Entity 
	{
		/// <summary>
		/// Holds whatever list the last onTankAttributeList delivered, and getTankAttrList returns
		/// that same instance.
		/// </summary>
		List<System.Object> tankAttrList = new List<System.Object>();
		/// <summary>
		/// Holds state ids in arrival order, and duplicates are allowed.
		/// </summary>
		public List<UInt32> tankStateList = new List<uint>();

		public SceneEntity():base()
		{
			
		}
	
		override public void __init__()
		{
			Event.registerIn("die", this, "die");
			Event.registerIn("enterRegion", this, "enterRegion");
			Event.registerIn("leaveRegion", this, "leaveRegion");
			Event.registerIn("calHurt", this, "calHurt");
			Event.registerIn("skillStateTrigger", this, "skillStateTrigger");
			Event.registerIn("refreshPos", this, "refreshPos");
			Event.registerIn("bulletDestroy", this, "bulletDestroy");
			Event.registerIn("nextTurn", this, "nextTurn");
			Event.registerIn("tankFire", this, "tankFire");
			Event.registerIn("aiFireNotice", this, "aiFireNotice");
			Event.registerIn("introduceEnd", this, "introduceEnd");
			Event.registerIn("addDelayValue", this, "addDelayValue");
		}

		override public void onDestroy()
		{
			// Removes every in-event registration held by this object, so a destroyed entity no
			// longer filters or forwards battle events.
			Event.deregisterIn(this);
		}
		
		override public void onEnterWorld()
		{
			base.onEnterWorld();
		}

		override public void onLeaveWorld()
		{
			base.onLeaveWorld();
		}

        public List<System.Object> getTankAttrList()
		{
			return tankAttrList;
		}

		public void die(int playerID)
        {
            // With several tanks in a scene, every entity sees every die event, and this id check
            // lets only the entity the event names forward it.
            if (playerID != id)
                return;
            cellCall("die");
        }
		public void enterRegion(int playerID, UInt64 skillSerialID, UInt32 skillID, float elapseTime)
		{
			if (playerID != id)
				return;

            // The skill serial id, skill id and elapsed time go to this entity's cell part, and
            // leaveRegion later pairs with it through the same skillSerialID.
            cellCall("enterRegion", skillSerialID, skillID, elapseTime);
		}
		public void leaveRegion(int playerID, UInt64 skillSerialID)
		{
			if (playerID != id)
				return;

            cellCall("leaveRegion", skillSerialID);
        }
		public void calHurt(int playerID, int attackPlayerID, UInt32 skillID, List<System.Object> hurtLengthList, List<System.Object> sufferList)
		{
            if (playerID != id)
                return;
            // The hurt and sufferer lists are passed through unchanged, so their element layout
            // must match the server method's definition.
            cellCall("calHurt", attackPlayerID, skillID, hurtLengthList, sufferList);
		}
		public void skillStateTrigger(int playerID, UInt32 skillID)
		{
            if (playerID != id)
                return;
            cellCall("skillStateTrigger", skillID);
        }
        public void bulletDestroy(int playerID, UInt32 skillID, UInt64 skillSerialID, Vector3 bulletPos, Vector3 bulletDir, float releasePower)
        {
            if (id != playerID)
                return;
            cellCall("bulletDestroy", skillID, skillSerialID, bulletPos, bulletDir, releasePower);
		}
		public void nextTurn(int playerID, float delay)
		{
            if (playerID != id)
                return;
		    // Besides the id check, nextTurn forwards only while the isInTurn property is 1. For
		    // example, a value of 0 drops the request, and a property not boxed as byte makes the
		    // cast throw.
		    bool isMyTurn = ((byte)getDefinedProperty("isInTurn") == 1 ? true : false);
		    if(!isMyTurn)
                return;
			// Unlike the other forwards, nextTurn passes playerID back to the cell along with the
			// delay.
			cellCall("nextTurn", playerID, delay);
		}


		public void introduceEnd(int playerID)
		{
            if (playerID != id)
                return;
			
			cellCall("introduceEnd");
		}

		public void addDelayValue(int playerID, float value)
		{
            if (playerID != id)
                return;
			
			cellCall("addDelayValue", value);
		}

		public void onDie(int playerID)
        {
            Event.fireOut("onDie", playerID);
		}

		public void onSubHp(int playerID, byte subByAttack, float hp)
        {
			// A subByAttack of 1 becomes true, and any other byte becomes false.
			Event.fireOut("onSubHp", playerID, subByAttack==1 ? true : false, hp);
		}

		public void set_isInTurn(object old)
		{
			bool isMyTurn = ((byte)getDefinedProperty("isInTurn") == 1 ? true : false);
			// Fires whenever isInTurn changes and reports this entity's id together with whether
			// the new value is 1.
			Event.fireOut("inTurn", id, isMyTurn);
		}

		public void onTankAttributeList(UInt32 id, List<System.Object> attrList)
		{
			// Stores the received list by reference, replacing the previous one rather than
			// merging.
			tankAttrList = attrList;
		}

		public void onAddState(UInt32 id, UInt32 stateID)
		{
			// States for every id land in this one list. Remove drops only the first match, so a
			// state added twice stays until it has been removed twice.
			tankStateList.Add(stateID);
			Event.fireOut("onAddState", id, stateID);	//玩家添加状态
		}

		public void onRemoveState(UInt32 id, UInt32 stateID)
		{
			tankStateList.Remove(stateID);
			Event.fireOut("onRemoveState", id, stateID);	//玩家移除状态
		}

		public void onRefresHurtFlutter(byte sub, int hp, byte critical, UInt32 attackID, UInt32 sufferID)
		{
			// Both byte flags are turned into bools, where 1 gives true and anything else gives
			// false.
			Event.fireOut("onRefresHurtFlutter", sub==1 ? true : false, hp, critical==1 ? true : false, attackID, sufferID);
		}
    }
} 
