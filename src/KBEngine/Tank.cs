/*
 * Client-side KBEngine entity for a tank. When it is the local player, __init__ binds named
 * in-events from the game to methods of the same name. Those methods send requests to the server's
 * cell or base part, and most drop calls meant for another player id. Methods that call
 * Event.fireOut, and the set_ property handlers, pass data coming from the KBEngine side on to
 * listeners as out-events. onDestroy removes the bindings.
 */
using System.Collections.Generic;
using UnityEngine;
using KBEngine;

// <summary>
//  自定义tank表现
// </summary>
namespace KBEngine
{
	public class Tank : SceneEntity
	{

		public Tank()
		{
		
		}
		
		/* 初始化完成 */
		public override void __init__()
		{
			// The base init runs first. The bindings below are made only for the local player's
			// entity, so other tanks receive no in-events.
			base.__init__();
			if(isPlayer())
			{
				// Each binding pairs an event name with a method name given as a string, so
				// renaming a method also needs this string changed.
				Event.registerIn("tankFireStart", this, "tankFireStart");
				Event.registerIn("moveStart", this, "moveStart");
				Event.registerIn("moveForbid", this, "moveForbid");
				Event.registerIn("moveStop", this, "moveStop");
				Event.registerIn("dropBegin", this, "dropBegin");
				Event.registerIn("dropEnd", this, "dropEnd");
                Event.registerIn("sceneHaveLoaded", this, "sceneHaveLoaded");
                Event.registerIn("updateTank", this, "updateTank");
				Event.registerIn("setName", this, "setName");
				Event.registerIn("exitGame", this, "exitGame");
				Event.registerIn("giveUp", this, "giveUp");
				Event.registerIn("addFriend", this, "addFriend");
				Event.registerIn("delFriend", this, "delFriend");
				Event.registerIn("replyAddFriend", this, "replyAddFriend");
				Event.registerIn("sendChatGameing", this, "sendChatGameing");
				Event.registerIn("useItem", this, "useItem");
				Event.registerIn("voiceRecordSuccess", this, "voiceRecordSuccess");
				
				Event.registerIn("generatPillar", this, "generatPillar");
				Event.registerIn("generatWeather", this, "generatWeather");
				Event.registerIn("turnControlStart", this, "turnControlStart");
				Event.registerIn("payItem", this, "payItem");
				Event.registerIn("sendChat", this, "sendChat");
				Event.registerIn("playAnim", this, "playAnim");
				Event.registerIn("requestWatchInfo", this, "requestWatchInfo");
				Event.registerIn("reloginBattle", this, "reloginBattle");
			}
		}

		public override void onDestroy()
		{
			// Removes every in-event bound to this object; for tanks that are not the player,
			// nothing was registered.
			Event.deregisterIn(this);
		}

        /// <summary>
        /// Only sets the local position and direction; nothing is sent to the server.
        /// </summary>
        public void updateTank(Vector3 pos, Vector3 dir)
        {
            position = pos;
            direction = dir;
        }
		
		public void waitIntoRoom()
		{
			Event.fireOut("waitIntoRoom",new object[]{});
		}
		
		public void onIntoRoom(string sceneName,int playerNum,int turnTime)
        {
			Event.fireOut("onIntoRoom", new object[]{sceneName, playerNum, turnTime});
		}
		
		public void exitGame()
		{
			// baseCall goes to the entity's base part and cellCall to its cell part. Here baseCall
			// carries names, friends, chat, items and leaving; cellCall carries battle actions
			// such as firing, moving and dropping.
			baseCall("exitGame");
		}
		
		public void tankFireStart()
		{
			cellCall("tankFireStart");
		}
		
		public void tankFire(int playerID, uint skillID, Vector3 bulletPos, Vector3 bulletDir, float bulletPower, ulong ssid)
		{
			// Events carry the acting player's id; calls for any other entity are dropped, so only
			// this tank's own actions reach the server.
			if(id != playerID)
			{
				return;
			}
			
			cellCall("tankFire", new object[]{playerID, skillID, bulletPos, bulletDir, bulletPower, ssid});
		}
		
		public void moveStart(int playerID)
		{
			if(id != playerID)
			{
				return;
			}

			cellCall("moveStart");
		}
		
		public void moveForbid(int playerID)
		{
			if(id != playerID)
			{
				return;
			}
			
			cellCall("moveForbid");
		}
		
		public void moveStop(int playerID)
		{
			if(id != playerID)
			{
				return;
			}
			
			cellCall("moveStop");
		}
		
		public void dropBegin(int playerID, Vector3 pos, float dist)
		{
			if(id != playerID)
			{
				return;
			}
			
			// The player id is removed; only pos and dist are sent.
			cellCall("dropBegin", new object[]{pos, dist});
		}

		public void dropEnd(int playerID, Vector3 pos, float dist)
		{
			if(id != playerID)
			{
				return;
			}
			
			cellCall("dropEnd", new object[]{pos, dist});
		}

		public void sceneHaveLoaded()
		{
			cellCall("sceneHaveLoaded");
		}

		public void voiceRecordSuccess(string audioID, string text)
		{
			// Sent under the server method name boardVoice.
			cellCall("boardVoice", new object[] {audioID, text});
		}

		public void setName(string name)
		{
			baseCall("setName", new object[]{name});
		}

		public void giveUp()
		{
			cellCall("giveUp");
		}
		
		public void generatPillar(uint pillarType, Vector3 pos)
		{
			cellCall("generatPillar", new object[]{pillarType, pos});
		}
		
		public void generatWeather(uint weatherType, Vector3 pos)
		{
			cellCall("generatWeather", new object[]{weatherType, pos});
		}
		
		public void turnControlStart()
		{
			cellCall("turnControlStart");
		}
		
		public void playAnim(string animName)
		{
			cellCall("playAnim", new object[]{animName});
		}

		public void addFriend(ulong friendID, uint trans)
		{
			baseCall("addFriend", new object[]{friendID, trans});
		}

		public void onTankFireStart()
		{
			// Fires this entity's id so listeners can tell which tank started firing.
			Event.fireOut("onTankFireStart",new object[]{id});
		}
		
		public void onTankFire(int playerID, uint skillID, Vector3 bulletPos, Vector3 bulletDir, float bulletPower, ulong ssid)
		{
			Event.fireOut("onTankFire",new object[]{playerID, skillID, bulletPos, bulletDir, bulletPower, ssid});
		}
		
		public void onBulletDestroy(int playerID, uint skillID, ulong skillSerialID, Vector3 bulletPos, Vector3 bulletDir, float releasePower)
		{
			Event.fireOut("onBulletDestroy",new object[]{playerID, skillID, skillSerialID, bulletPos, bulletDir, releasePower});
		}
		
		public void onMoveStart()
		{
			Event.fireOut("onMoveStart",new object[]{id});
		}
		
		public void onMoveForbid()
		{
			Event.fireOut("onMoveForbid",new object[]{id});
		}
		
		public void onMoveStop()
		{
			Event.fireOut("onMoveStop",new object[]{id});
		}
		
		public void onDropBegin(int playerID, Vector3 pos, float dist)
		{
			Event.fireOut("onDropBegin",new object[]{playerID, pos, dist});
		}
		public void onDropEnd(int playerID, Vector3 pos, float dist)
		{
			Event.fireOut("onDropEnd",new object[]{playerID, pos, dist});
		}
		
		public void set_wind(object old)
		{
			// Property change handler; the old value is unused. It fires only for the local
			// player's entity and reads the current value back with getDefinedProperty.
			if(KBEngineApp.app.entity_id != id)
				return;

			// The cast requires the stored wind property to be a float.
			Event.fireOut("onRefreshWind",new object[]{(float)getDefinedProperty("wind") });
		}

		public void set_snow(object old)
		{
			if(KBEngineApp.app.entity_id != id)
				return;
				
			Event.fireOut("onRefreshSnow",new object[]{ (float)getDefinedProperty("snow")});
		}
		
		public void set_enableSnow(object old)
		{
			if(KBEngineApp.app.entity_id != id)
				return;

			// The byte flag becomes a bool: 0 is false, anything else is true.
			Event.fireOut("onRefreshEnableSnow",new object[] { (byte)getDefinedProperty("enableSnow") == 0 ? false : true});
		}
		
		public void set_enableFog(object old)
		{
			if(KBEngineApp.app.entity_id != id)
				return;

			Event.fireOut("onRefreshEnableFog",new object[]{ (byte)getDefinedProperty("enableFog") == 0 ? false : true});
		}
		
		public void onGameStart()
		{
			Event.fireOut("onGameStart", new object[]{});
		}
		
		// 某人退出游戏（目前只保存在房间里阶段）
		public void onExitGame(uint id)
		{
			// The id fired is the parameter, which hides this entity's own id inside the method.
			Event.fireOut("onExitGame", new object[]{id});
		}
		//刷新积分
		public void onPlayerScore(uint id, uint score)
		{
			// Listeners must subscribe to the exact name onRefresPlayerScore.
			Event.fireOut("onRefresPlayerScore", new object[]{id, score});
		}

		public void onBoardVoice(uint playerID, string playerName, string audioID, string text)
		{
			Event.fireOut("onVoiceReceived", new object[]{playerID, playerName, audioID, text});	
		}
		
		public void onIntroduce(List<object> rounders)
		{
			Event.fireOut("onIntroduce", new object[]{rounders});		
		}

		public void onBalanceResult(byte isWin,List<object> result)
		{
			// isWin arrives as a byte and is passed on as a bool, with 0 meaning false; result is
			// passed through unchanged.
			Event.fireOut("onBalanceResult",new object[] {isWin == 0 ? false : true,result});
		}

		public void onFlyToTarget(uint playerID,uint targetID,float length)
		{
			Debug.Log("onFlyTarget"+playerID+"targetID"+targetID+"length"+length);
			Event.fireOut("onFlyToTarget",new object[] {playerID,targetID,length});
		}

		public void useItem(string itemPos)
		{
			baseCall("useItem", new object[]{itemPos});
		}

		public void payItem(string orderID,uint itemID)
		{
             Debug.Log("===============payItem:"+orderID +", itemID:"+ itemID);
             baseCall("payItem", new object[] { orderID, itemID });
		}
		
		public void onUseItemRst(string itemPos, int opResult)
		{
			Event.fireOut("eventUseItemRst", new object[] { itemPos, opResult });
		}
		
		public void onGeneratorFire(byte enable, Vector3 randomPos)
		{
			Event.fireOut("onGeneratorFire", new object[] { enable == 0 ? false : true, randomPos });
		}
		
		public void onGeneratorWindPillar(byte enable, Vector3 randomPos, byte forward)
		{
			// Both byte flags become bools; randomPos is passed on as it is.
			Event.fireOut("onGeneratorWindPillar", new object[] { enable == 0 ? false : true, randomPos, forward == 0 ? false : true });
		}
		
		public void onRefreshWindPillarFlyDir(byte forward)
		{
			Event.fireOut("onRefreshWindPillarFlyDir", new object[] { forward == 0 ? false : true });
		}

		public void sendChatGameing(ulong senddbid, uint curChatType, string sender, string content, string audioStr)
		{
			// Sent to the cell as sendChatInGame, with this entity's id inserted as the second
			// argument after senddbid.
			cellCall("sendChatInGame", new object[]{senddbid, id, curChatType, sender, content, audioStr});
		}

		public void onRecvChatInGame(ulong senddbid, uint entityID, uint chatType, string sender, string content, string audioStr)
		{	
			Event.fireOut("eventReciveGameingChat", new object[]{senddbid, entityID, chatType, sender, content, audioStr});
		}
		public void onFriendInfoList(Dictionary<string, object> infos)
		{
			Event.fireOut("eventFriendInfoList",new object[] {infos});
		}

		public void onNotifyFriendScore(ulong DBID,int score)
		{
			Event.fireOut("onNotifyFriendScore",new object[]{DBID,score});
		}
		public void onReciveChat(uint chatType, uint sendID, ulong sendDBID, string sender, string content, string audioStr)
		{
			Event.fireOut("onReciveChat", new object[]{chatType, sendID, sendDBID, sender, content, audioStr});
		}

		public void sendChat(ulong playerID, uint curChatType, string sender, string content, string audioStr)
		{
            // A literal 0 is inserted as the third argument, between curChatType and sender.
            baseCall("sendChat", new object[] { playerID, curChatType, 0, sender, content, audioStr });
        }

		public void onPlayAnim(string animName)
		{
			Event.fireOut("onPlayAnim", new object[] { animName});
		}

		public void delFriend(ulong friendID)
		{
			baseCall("delFriend", new object[]{friendID});
		}

		public void replyAddFriend(ulong friendID ,uint isAgree)
		{
			baseCall("replyAddFriend" , new object[]{friendID,isAgree});
		}

		public void onFriendOnlineScoreState(string infos)
		{
			Event.fireOut("onFriendOnlineScoreState",new object[] {infos});
		}
		
		public void onNotifyFriendOnOff(ulong DBID ,uint state)
		{
			Event.fireOut("eventFriendStateChange",new object[] { DBID,state});
		}

		public void onMsgTips(uint msgID)
		{
			Event.fireOut("eventMsgTips",new object[] { msgID});
		}

		public void reloginBattle()
		{
			cellCall("reloginBattle");
		}
		
		public void refreshPos(int entityID, Vector3 pos, Vector3 dir)
		{
			if(id != entityID)
			{
				return;
			}
			
			// Only pos and dir are sent; entityID only decides whether this tank acts.
			cellCall("refreshPos", new object[]{pos, dir});
		}
		
		public void onFire(int aiPlayerID, uint skillID, Vector3 pos, Vector3 dir, float power, uint ssid)
		{
			// Fired again under the name onAiFire.
			Event.fireOut("onAiFire",new object[]{aiPlayerID, skillID, pos, dir, power, ssid});
		}
		
		public void aiFireNotice(int playerID, uint skillID, Vector3 pos, Vector2 dir, float power, uint ssid)
		{
			if(playerID != id)
			{
				return;
			}

			// dir is a Vector2 here, while tankFire and onFire use a Vector3.
			cellCall("aiFireNotice", new object[] { playerID, skillID, pos, dir, power, ssid });
		}
		
		public void onAiFireNotice(int playerID, uint skillID, Vector3 pos, Vector2 dir, float power, uint ssid)
		{
			if(playerID != id)
			{
				return;
			}

			Event.fireOut("onAiFireNotice", new object[] { playerID, skillID, pos, dir, power, ssid });
		}
		
		public void onAiMoveStart(byte moveForward, Vector3 pos)
		{
			// This entity's id is the first argument; moveForward stays a raw byte, unlike the
			// flags turned into bools elsewhere.
			Event.fireOut("onAiMoveStart", new object[] { id, moveForward, pos});
		}
		
		public void onAiMoveStop()
		{
			Event.fireOut("onAiMoveStop", new object[] { id });
		}
		
		public void onIsAiRoom()
		{
			Event.fireOut("onIsAiRoom", new object[]{});
		}

		public void requestWatchInfo()
		{
			cellCall("requestWatchInfo");
		}

		public void onBulletInfos(string strInfo)
		{
			Event.fireOut("onBulletInfos", new object[]{strInfo});
		}
		
		public void onWatchersChange(uint iNum)
		{
			Event.fireOut("onWatchersChange", new object[]{iNum});
		}
		
		public void onAiRefreshDir(int entityID, Vector3 dir)
		{
			// Direction updates for other entities are ignored.
			if(entityID != id)
				return;

			Event.fireOut("onAiRefreshDir", new object[] { entityID, dir });
		}
	}
}
