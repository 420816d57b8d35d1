/*
 * Binds the local player's UI requests to server calls and relays the server's replies and
 * property changes back to the UI. Once the entity knows it is the local player, __init__
 * registers in-events by name, and each one lands on a same-named method that forwards its
 * arguments through baseCall. Methods the server invokes, such as the on* and set_* ones, turn
 * into Event.fireOut notifications. The only state kept locally is playerDBID and the tanks table,
 * which onTankInfoList rebuilds. onDestroy removes every in-event registration this object made.
 */
namespace KBEngine
{
  using System; 
  using UnityEngine; 
  using System.Collections.Generic;
  using KBEngine;
  using System.IO.Compression;
 	
	public class Player : Entity 
	{
		/// <summary>
		/// Maps tankDBID to the info dictionary received for that tank. The whole table is cleared
		/// and refilled on each onTankInfoList, and getTankDict hands out this same instance, so
		/// holders of it see later refills.
		/// </summary>
		public Dictionary<ulong, Dictionary<string, System.Object>> tanks = new Dictionary<ulong,Dictionary<string,System.Object>>();
		public UInt64 playerDBID;	//玩家真实的dbid (onSelfDBID)

		public Player():base()
		{
		}
	
        /// <summary>
        /// Runs the base initialisation before any registration, then binds handlers only if this
        /// entity is the one the local client controls.
        /// </summary>
        override public void __init__()
		{
            base.__init__();
			
			// Entities representing other players skip this block, so UI-issued events such as
			// createTable or buyItem are bound to this entity alone.
			if(isPlayer())
			{
				// Each registerIn binds an in-event name to the method of that name on this
				// object, given as a string. Renaming a method without updating its string
				// silently drops the binding.
				Event.registerIn("startGame", this, "startGame");
				Event.registerIn("setName", this, "setName");
				Event.registerIn("addFriend", this, "addFriend");
				Event.registerIn("delFriend", this, "delFriend");
				Event.registerIn("replyAddFriend", this, "replyAddFriend");
				
				// Tells listeners that login has finished and the main role exists, passing
				// className so they can tell which entity class became the player.
				Event.fireOut("onLoginSuccessfully");
				Event.fireOut("onMainRoleInited", className);

				Event.registerIn("createTable", this, "createTable");
				Event.registerIn("quitTable", this, "quitTable");
				Event.registerIn("joinTable", this, "joinTable");
				Event.registerIn("quickJoinTable", this, "quickJoinTable");
				Event.registerIn("searchTable", this, "searchTable");
				Event.registerIn("changePlayerInfo", this, "changePlayerInfo");
				Event.registerIn("changeReady", this, "changeReady");
				Event.registerIn("refreshTableList", this, "refreshTableList");
				Event.registerIn("refreshTableInfo", this, "refreshTableInfo");

				Event.registerIn("operSeat", this, "operSeat");
				Event.registerIn("removeSeatPlayer", this, "removeSeatPlayer");
				Event.registerIn("changeSceneid", this, "changeSceneid");
				Event.registerIn("changeRoundSpeed", this, "changeRoundSpeed");
				Event.registerIn("changeItemOnOff", this, "changeItemOnOff");
				Event.registerIn("changeEnterPoint", this, "changeEnterPoint");
				Event.registerIn("cancelEnterPwd", this, "cancelEnterPwd");
				Event.registerIn("inviteFriendJoin", this, "inviteFriendJoin");
				Event.registerIn("replyInviteFriendJoin", this, "replyInviteFriendJoin");
				Event.registerIn("sendChat", this, "sendChat");
                Event.registerIn("buyItem", this, "buyItem");
                Event.registerIn("sellItem", this, "sellItem");
                Event.registerIn("buyItemForAuto", this, "buyItemForAuto");
                // The UI event is named userconfig, but the handler calls the server method
                // setUserConfig.
                Event.registerIn("userconfig", this, "userconfig");
                Event.registerIn("dailytaskGetReward", this, "dailytaskGetReward");
                Event.registerIn("requestChangeDailyQuest", this, "requestChangeDailyQuest");
                Event.registerIn("dailyContinueWinReward", this, "dailyContinueWinReward");
                Event.registerIn("upgradeLevel", this, "upgradeLevel");
                Event.registerIn("finishGuide", this, "finishGuide");
                Event.registerIn("setCurGuideSection", this, "setCurGuideSection");
                Event.registerIn("requestRank", this, "requestRank");
                Event.registerIn("addGuideBalance", this, "addGuideBalance");
                Event.registerIn("payItem", this, "payItem");
                Event.registerIn("sendFeedback", this, "sendFeedback");
                Event.registerIn("onFeedbackSuccess", this, "onFeedbackSuccess");
                Event.registerIn("pushInviteOfflineFriend", this, "pushInviteOfflineFriend");
                Event.registerIn("recvJPushAlias", this, "recvJPushAlias");
                Event.registerIn("tableStateChange", this, "tableStateChange");

                Event.registerIn("watchBattle", this, "watchBattle");
                Event.registerIn("reloginHall", this, "reloginHall");

                Event.registerIn("inviteAIPlayerBattle", this, "inviteAIPlayerBattle");
                Event.registerIn("getDevicedInfo", this, "getDevicedInfo");

                Event.registerIn("freshguide",this, "freshguide");
                Event.registerIn("getGiftBag",this, "getGiftBag");
                
			}
		}

         /// <summary>
         /// Returns the live dictionary rather than a copy, so changes made by callers alter the
         /// stored tank data.
         /// </summary>
         public Dictionary<ulong, Dictionary<string, System.Object>> getTankDict()
        {
            return tanks;
        }

        override public void onDestroy()
        {
            // Deregistration comes first, so no UI event can be dispatched to this object after
            // the base teardown runs.
            Event.deregisterIn(this);
            base.onDestroy();
        }
        

        //------------------------------------对服务端调用的接口处理中  开始------------------------------------

        //被服务端传回玩家真实的dbid（目前这个dbid用不到）
        public void onSelfDBID(UInt64 DBID)
        {
            // The value is stored before the event fires, and the event carries no arguments, so
            // listeners must read playerDBID from this entity.
            playerDBID = DBID;
            Event.fireOut("onSelfDBID");
        }
        //发送开始游戏请求
        public void startGame(UInt32 tankID, UInt64 tankDBID, UInt32 matchType)
        {
            // Arguments are forwarded as given. Their count, order and types must match the
            // server-side startGame definition.
            baseCall("startGame", tankID, tankDBID, matchType);
        }
        //同步服务器时间
        public void onSyncTime(UInt32 serverTime)
        {
            Event.fireOut("eventSyncTime", serverTime);
        }
        //发送改名的请求
        public void setName(string name)
        {
			baseCall("setName", name);
        }
        //发送发送添加好友的请求
        public void addFriend(UInt64 friendID, UInt32 trans)
        {
            baseCall("addFriend", friendID, trans);
        }
        //发送删除好友的请求
        public void delFriend(UInt64  friendID)
        {
            baseCall("delFriend", friendID);
        }
        //发送添加是否同意添加好友
        public void replyAddFriend(UInt64 friendID, UInt32 isAgree)
        {
            baseCall("replyAddFriend", friendID, isAgree);
        }
        //设备id
        public void getDevicedInfo(string deviceID, string deviceType)
        {
            baseCall("getDevicedInfo", deviceID, deviceType);
        }
        public void onStrMsgInfo(string msgInfo)
        {
            Event.fireOut("onStrMsgInfo", msgInfo);
        }

        //接受tank的信息
        public void onTankInfoList(Dictionary<string, System.Object> infos)
        {
            // Clearing first means a tank absent from the new list also disappears locally, so the
            // table mirrors the latest list exactly.
            tanks.Clear();
            // Expects the payload under the key values as a list of dictionaries. A missing key
            // throws KeyNotFoundException, and a differently typed value throws
            // InvalidCastException.
            List<System.Object> values = (List<System.Object>)infos["values"];
            for(int i=0; i<values.Count; i++)
            {
                Dictionary<string, System.Object> tankInfo = (Dictionary<string, System.Object>)values[i];
                // The unboxing cast requires tankDBID to be boxed exactly as UInt64. Two entries
                // with the same tankDBID in one list make Add throw ArgumentException, which
                // leaves the table partly filled.
                tanks.Add((UInt64)tankInfo["tankDBID"], tankInfo);
            }
        }
 
        //服务端传来好友信息列表
        public void onFriendInfoList(Dictionary<string, System.Object> infos)
        {
			// The payload goes to listeners untouched. Any parsing of the friend list happens in
			// whoever handles eventFriendInfoList.
			Event.fireOut("eventFriendInfoList", infos);
        }
		public void onFriendOnlineScoreState(string infos)
		{
			Event.fireOut("onFriendOnlineScoreState", infos);
		}
        //好友上线线下线的通知
        public void onNotifyFriendOnOff(UInt64 DBID, UInt32 state)
        {
            Event.fireOut("eventFriendStateChange", DBID, state);
        }

        //向服务端发送聊天信息
        public void sendChat(UInt64 playerID, UInt32 curChatType, string sender, string content, string audioStr)
        {
            // This entity's own id is inserted as the third argument, between curChatType and
            // sender. The server therefore receives six values even though the UI passes five.
            baseCall("sendChat", playerID, curChatType, id, sender, content, audioStr);
        }
        //向服务器请求推送邀请不在线的好友
        public void pushInviteOfflineFriend(UInt64 playerDBID)
        {
            baseCall("pushInviteOfflineFriend", playerDBID);
        }
		public void recvJPushAlias(string alias)
		{
			baseCall("recvJPushAlias", alias);
		}
		public void refreshRoomList(Dictionary<string, System.Object> roomListInfo)
		{
			Event.fireOut("refreshRoomList", roomListInfo);
		}

  
        //服务端返回的在线信息
        public void onOnlineInfo(int createRole, UInt64 showID)
        {
            // Only createRole equal to 1 becomes true. For example, 0 or 2 both arrive at
            // listeners as false.
            Event.fireOut("onOnlineInfo", createRole==1 ? true : false, showID);
        }
        //服务端返回的接收到的聊天信息
        public void onReciveChat(UInt32 chatType, UInt32 sendID, UInt64 sendDBID, string sender, string content, string audioStr)
        {
            Event.fireOut("onReciveChat", chatType, sendID, sendDBID, sender, content, audioStr);
        }

        //服务端返回的领取礼包信息
        public void onGiftBagRes(string giftName, int diamond, int gold)
        {
            Event.fireOut("onGiftBagRes", giftName, diamond, gold);
        }

        //向服务器申请桌子列表
        public void refreshTableList()
        {
           // Nothing is returned here. The list arrives later when the server calls
           // onRefreshTableList.
           baseCall("refreshTableList");
        }
        //向服务器申请桌子详情
        public void refreshTableInfo()
        {
            baseCall("refreshTableInfo");
        }

        //接收服务器传过来的桌子列表
        public void onRefreshTableList(System.Collections.Generic.Dictionary<string, System.Object> tableListInfo)
        {
            Event.fireOut("onRefreshTableList", tableListInfo);
        }

        //接受服务器传过来的桌信息
        public void onRefreshTableInfo(Dictionary<string, System.Object> tableInfo)
        {
            Event.fireOut("onRefreshTableInfo", tableInfo);
        }

        //打开或者关闭座位
        public void operSeat(int roomID, int pos, bool bOpen)
        {
            // The table id, seat position and open flag are forwarded unchanged. The server
            // decides whether the request is permitted.
            baseCall("operSeat", roomID, pos, bOpen);
        }
        //让某个座位的玩家离开座位
        public void removeSeatPlayer(int roomID, int pos, int playerID)
        {
            baseCall("removeSeatPlayer", roomID, pos, playerID);
        }
        //改变座位的场景id
        public void changeSceneid(int sceneID)
        {
            baseCall("changeSceneid", sceneID);
        }
        //改变回合速度
        public void changeRoundSpeed(int speed)
        {
            baseCall("changeRoundSpeed", speed);
        }
        //改变道具开关
        public void changeItemOnOff(int useEnable)
        {
            baseCall("changeItemOnOff", useEnable);
        }
        //改变积分段
        public void changeEnterPoint(int scoreLow, int scoreHigh)
        {
            baseCall("changeEnterPoint", scoreLow, scoreHigh);
        }
        //取消密码
        public void cancelEnterPwd()
        {
            baseCall("cancelEnterPwd");
        }
        //邀请好友
        public void inviteFriendJoin(UInt64 playerID)
        {
            baseCall("inviteFriendJoin", playerID);
        }
        //接收到好友被邀请的消息
        public void onInvitePlayer(UInt64 playerID, UInt32 roomID)
        {
            // Renamed on the way out, from onInvitePlayer to eventInviteToGame. The UI answers
            // through replyInviteFriendJoin with the same playerID and roomID.
            Event.fireOut("eventInviteToGame", playerID, roomID);
        }
        //被邀请玩家回复邀请加入
        public void replyInviteFriendJoin(UInt64 playerID, UInt32 roomID, int reply)
        {
            baseCall("replyInviteFriendJoin", playerID, roomID, reply);
        }
        //退出房间
        public void onQuitTable()
        {
            Event.fireOut("onQuitTable");
        }
        //加入房间失败
        public void onJoinTableFailed()
        {
            Event.fireOut("onJoinTableFailed");
        }
        //创建
        public void createTable(string name, UInt32 scoreLow, UInt32 scoreHigh, string roomPwd)
        {
            // The score range and password go to the server as entered. This method does not check
            // that scoreLow is at most scoreHigh.
            baseCall("createTable", name, scoreLow, scoreHigh, roomPwd);
        }
        //退出
        public void quitTable()
        {
            baseCall("quitTable");
        }
        //加入
        public void joinTable(int tableID, string pwd)
        {
            baseCall("joinTable", tableID, pwd);
        }
        //快速加入
        public void quickJoinTable(string nameEoff)
        {
            baseCall("quickJoinTable", nameEoff);
        }
        //搜索
        public void searchTable(int tableID)
        {
            baseCall("searchTable", tableID);
        }
        //搜索牌桌返回的结果
        public void onSearchTableRst(UInt32 tableID, UInt32 rst)
        {
            // Renamed on the way out to eventSearchTableRst. The meaning of rst is left to the
            // listener.
            Event.fireOut("eventSearchTableRst", tableID, rst);
        }
        //改变玩家的信息
        public void changePlayerInfo(System.Int64 tankDBID, int tankID, int camp)
        {
            baseCall("changePlayerInfo", tankDBID, tankID, camp);
        }
        //玩家主动改变准备状态
        public void changeReady(bool isReady)
        {
            // The bool is sent as an integer, true as 1 and false as 0.
            baseCall("changeReady", isReady==true ? 1 : 0);
        }
        //玩家被通知改变准备状态
        public void onGameReady()
        {
            Event.fireOut("onGameReady");
        }
        //购买道具
        public void buyItem(UInt32 itemID, UInt32 useCash, UInt32 buyType)
        {
            baseCall("buyItem", itemID, useCash, buyType);
        }
        //卖出道具
        public void sellItem(UInt32 itemID)
        {
            // The item id is sent as its decimal string, for example 42 becomes "42", whereas
            // buyItem sends numeric ids.
            baseCall("sellItem", itemID.ToString());
        }

        //自动购买道具
        public void buyItemForAuto(string itemList)
        {
            baseCall("buyItemForAuto", itemList);
        }
        //买卖道具被服务器返回操作的结果
        public void onPackOperRst(UInt32 opType, UInt32 opResult)
        {
            // One result event serves both buyItem and sellItem, with opType telling the
            // operations apart.
            Event.fireOut("eventPackOperRst", opType, opResult);
        }

        //用户设置改变
        public void userconfig(string strKey, UInt32 val)
        {
            baseCall("setUserConfig", strKey, val);
        }
        //onDailyTasks
        public void onDailyTasks(string taskData)
        {
            Event.fireOut("onDailyTasks", taskData);
        }
        //领取
        public void dailytaskGetReward(UInt32 taskKey)
        {
            // The key travels as a decimal string, and onGetDailyQuestReward parses the server's
            // returned key back to a number.
            baseCall("dailytaskGetReward", taskKey.ToString());
        }
        //替换
        public void requestChangeDailyQuest(UInt32 taskKey)
        {
            // Sends the same string form of taskKey as dailytaskGetReward.
            baseCall("requestChangeDailyQuest", taskKey.ToString());
        }
        //领取任务奖励完成
        public void onGetDailyQuestReward(string taskKey)
        {
            // UInt32.Parse throws FormatException for non-numeric text and OverflowException for
            // negatives or values above 4294967295. In either case no event fires.
            Event.fireOut("onGetTaskReward", UInt32.Parse(taskKey));
        }
        //接收今日连胜次数
        public void upDailyContinuWins()
        {
            Event.fireOut("upDailyContinuWins");
        }
        //领取连胜次数奖励
        public void dailyContinueWinReward()
        {
            baseCall("dailyContinueWinReward");

        }
        //钻石数量通知
        public void onNotifyCash()
        {
            // Carries no value from the server call itself. It reads the current cash property,
            // which must be boxed as UInt64 or the cast throws InvalidCastException.
            Event.fireOut("onRefreshDiamond", (UInt64)getDefinedProperty("cash"));
        }

        //升级
        public void upgradeLevel()
        {
			baseCall("upgradeLevel");
        }

        //完成新手引导
        public void finishGuide()
        {
            baseCall("finishGuide");
        }
        //设置当前新手引导的级别
        public void setCurGuideSection(Int32 section)
        {
			baseCall("setCurGuideSection", section);
        }

        //刷新新手引导数据
        public void freshguide(int section, int guideID, int finish)
        {
            baseCall("freshguide", section, guideID, finish);
        }

        //领取礼包
        public void getGiftBag(string code)
        {
            baseCall("getGiftBag", code);
        }
        //购买道具
        public void payItem(string orderID, UInt32 itemID)
        {
            // The log line includes the order id and item id of every purchase request.
            Debug.Log("!!!!!!!!payItem:" + orderID + ", itemID:" + itemID);
            baseCall("payItem", orderID, itemID);
        }
        //领取连胜奖励成功
        public void onGetDailyContinuWinReward()
        {
            Event.fireOut("onGetDailyContinuWinReward");
        }

        //向服务器请求排行榜排行
        public void requestRank(Int32 rankType)
        {
            baseCall("requestRank", rankType);
        }
        //使用新手礼包增加积分、经验和金钱
        public void addGuideBalance(Int32 score, Int32 exp, Int32 money)
        {
            baseCall("addGuideBalance", score, exp, money);
        }
        //服务器返回排行榜
        public void onRequestRank(Int32 rankType, UInt32 myOrder, UInt32 lastOrder, string data)
        {
			// The ranking payload stays a string here, and parsing it is left to the onRequestRank
			// listener.
			Event.fireOut("onRequestRank", rankType, myOrder, lastOrder, data);
        }
        //好友积分改变
        public void onNotifyFriendScore(UInt64 DBID, Int32 score)
		{
			Event.fireOut("onNotifyFriendScore", DBID, score);
		}
      
        public void onMsgTips(UInt32 msgID)
        {
            Event.fireOut("eventMsgTips", msgID);
        }

        //经验
        public void set_exp(object old)
        {			
            // The server triggers set_* methods when a defined property changes. The old value is
            // ignored, and the new one is read back from the property, which must be boxed as
            // UInt32.
            Event.fireOut("onRefreshPlayerExp", (UInt32)getDefinedProperty("exp"));
            
        }

        //等级
        public void set_level(object old)
        {      
            // Same pattern as set_exp, and the level property must be boxed as UInt32.
            Event.fireOut("onRefreshPlayerLevel", (UInt32)getDefinedProperty("level"));
        }

        //金钱
        public void set_money(object old)
        {
            // money is read as UInt64, matching the type expected for cash in onNotifyCash.
            Event.fireOut("onRefreshGold", (UInt64)getDefinedProperty("money"));
        }

        //名字
        public void set_name(object old)
        {
            // A non-string name property makes this cast throw InvalidCastException.
            Event.fireOut("onRefreshName", (string)getDefinedProperty("name"));
        }

        //发送反馈意见
        public void sendFeedback(string email, string content)
        {
            baseCall("sendFeedback", email, content);
        }

        //发送反馈意见成功
        public void onFeedbackSuccess()
        {
            Event.fireOut("onFeedbackSuccess");
        }

        //保持登录状态的情况下 观战游戏服务器的桌子
        public void watchBattle()
        {
            baseCall("watchBattle");
        }

        //保持登录状态的情况下 重新登陆游戏服务器
        public void reloginHall()
        {
            baseCall("reloginHall");
        }

        
        //保持登录状态的情况下 牌桌的状态发生改变
        public void tableStateChange(int tblState)
        {
            baseCall("tableStateChange", tblState);
        }

        public void inviteAIPlayerBattle()
        {
            baseCall("inviteAIPlayerBattle");
        }

        //昵称设置成功返回
        public void onSetNameRst(int result)
        {
            // The integer result becomes a bool, where 1 means success and any other value, such
            // as 0 or 2, reports failure.
            Event.fireOut("onSetNameRst", result == 1);
        }
        //------------------------------------对服务端调用的接口处理中  结束------------------------------------
    }
}
