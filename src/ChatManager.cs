/*
 * Keeps the client's chat, friend and shortcut-bar auto-buy state, fed by KBEngine events
 * registered in Start. Incoming chat passes through onReciveChat or onVoiceReceived, which record
 * private messages as unviewed and re-fire eventReciveMsg; messages are then stored with
 * addCommonMsg or addP2PMsg and read back through the getters. Friend callbacks rebuild or patch
 * friendInfos, and a full refresh also drops private histories of people no longer listed.
 * Auto-buy data lives in PlayerPrefs under "autobuy" plus playerDBID and is compared with
 * gameUseItems, rebuilt from the player's package property. A word list loaded at start builds the
 * two filter regexes.
 */
using UnityEngine;
using System.Collections.Generic;
using KBEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;

public class ChatManager : MonoBehaviour
{
	
	/// <summary>
	/// Trimming in addCommonMsg keeps the shared list between commonMaxLength and commonMaxLength
	/// plus its batch size.
	/// </summary>
	private const uint commonMaxLength = 300;//普通聊天(世界聊天、房间聊天、公会聊天)保留的条数
	private const uint p2pMaxLength = 300;//私聊聊天保留的条数
	private const string keyWord_autobuy = "autobuy";
	/// <summary>
	/// Set in Start, not Awake, so it is still null for code that reads it before this component's
	/// Start has run.
	/// </summary>
	public static ChatManager instance;
	private bool bItemUseEnable = false;
	/// <summary>
	/// Private messages from others not yet shown; entries are removed per sender by
	/// removeUnviewChat.
	/// </summary>
	private List<chatDataInfo> unviewChats = new List<chatDataInfo>();
	private List<chatDataInfo> chats = new List<chatDataInfo>();
	/// <summary>
	/// Private histories keyed by the other party's id; checkFriendChat drops keys that match no
	/// friendID.
	/// </summary>
	private Dictionary<ulong, List<chatDataInfo>> chatP2Ps = new Dictionary<ulong, List<chatDataInfo>>();
	/// <summary>
	/// Per-conversation input mode; getInputTypeP2P returns 0 for a conversation never set.
	/// </summary>
	private Dictionary<ulong, int> InputTypeP2P = new Dictionary<ulong, int>();
	/// <summary>
	/// Maps a 0-based shortcut slot to its item id; 0 marks a slot emptied by delGameUseItems.
	/// setGameUseItems replaces the whole dictionary, so one returned earlier by getGameUseItems
	/// does not see later refreshes.
	/// </summary>
	private Dictionary<uint, uint> gameUseItems = new Dictionary<uint, uint>(); //游戏界面快捷栏（技能）
	private List<friendDataInfo>   friendInfos = new List<friendDataInfo>();
	/// <summary>
	/// Voice messages waiting for their file upload, matched by local file name in
	/// onVoiceUploadSuccess.
	/// </summary>
	private List<VoiceChatSendInfo> voiceChatSendInfos = new List<VoiceChatSendInfo>();
	
	public ulong curChatFriendID { private get; set; }
	public ulong showID { get; private set; } //用于显示的ID（非DBID）
	/// <summary>
	/// Stays 0 until onSelfDBID runs; it is part of the PlayerPrefs auto-buy key, so calls made
	/// before that read and write the entry for 0.
	/// </summary>
	public ulong playerDBID { get; private set; } //KBE服务器上的DBID
	
	private void Start()
	{
		instance = this;
		
		// KBEngine resolves the third argument as a method name on this object, so renaming a
		// handler breaks its event.
		KBEngine.Event.registerOut("onReciveChat",this,"onReciveChat");
		KBEngine.Event.registerOut("onVoiceReceived",this,"onVoiceReceived");
		
		KBEngine.Event.registerOut("eventFriendInfoList", this, "onFriendInfoFlush");
		KBEngine.Event.registerOut("onFriendOnlineScoreState",this,"onFriendOnlineScoreState");
		KBEngine.Event.registerOut("eventFriendStateChange",this,"onFriendStateChange");
		
		KBEngine.Event.registerOut("eventPackOperRst",this,"onPackOperRst");
		KBEngine.Event.registerOut("onSelfDBID",this,"onSelfDBID");
		KBEngine.Event.registerOut("onNotifyFriendScore", this, "onNotifyFriendScore");
		KBEngine.Event.registerOut("onVoiceUploadSuccess", this, "onVoiceUploadSuccess");

		// The word list loads asynchronously; until the callback runs both regexes are null and
		// the filter methods pass input through unchanged.
		ResourceManager.instance.loadResource("Art/datas/dirty.txt", typeof(TextAsset), (System.Action<System.Object>)((object o) => {
			if (o == null) return;
			if (!(o is TextAsset)) return;

			// Lines are deduplicated and sorted longest first so that in the alternation a longer
			// word is tried before a shorter word it starts with, and is replaced whole.
			var dirties = (o as TextAsset).text.Split(new[]{'\n','\r'}, System.StringSplitOptions.RemoveEmptyEntries)
				.Distinct()
				.OrderByDescending(a=>a.Length);

			string dirtyContent = string.Empty;
			foreach(var dirty in dirties) {
				dirtyContent += dirty + "|";
			}
			dirtyContent = dirtyContent.Remove(dirtyContent.Length - 1);
			if(!string.IsNullOrEmpty(dirtyContent)) {
				// The check pattern matches only text in which no listed word starts (lookahead)
				// or ends (lookbehind) at any character; checkHasDirty treats a failed match as
				// dirty.
				string regex = "^((?!"+dirtyContent+").(?<!" +dirtyContent + "))*$";
				checkDirtyRegex = new Regex(regex, RegexOptions.IgnoreCase);

				replaceDirtyRegex = new Regex(dirtyContent, RegexOptions.IgnoreCase);
			}
		}), new Vector3(),new Quaternion());

	}
	
	private void OnDestroy()
	{
		clearData();
		// Removes every handler registered in Start so KBEngine stops calling this destroyed
		// component.
		KBEngine.Event.deregisterOut(this);
	}
	
	public void clearData()
	{
		unviewChats.Clear();
		chats.Clear();
		foreach (KeyValuePair<ulong, List<chatDataInfo>> pair in chatP2Ps)
		{
			pair.Value.Clear();
		}
		chatP2Ps.Clear();
		InputTypeP2P.Clear();
		gameUseItems.Clear();
	}
	
	//是否是自己
	public bool isSelf(ulong dbid)
	{
		return dbid == playerDBID;
	}

	//KBE服务器回调聊天信息
	public void onReciveChat(uint chatType,uint sendID,ulong sendDBID,string sender,string content,string voiceFile)
	{
		// Drops echoes of this client's own messages by comparing the sender's entity id with the
		// local player entity.
		if (KBEngineApp.app.player().id == sendID)
		{
			return;
		}
		if (chatType == (uint)EnumChatType.EnumChatType_p2p)
		{
			// Only private messages are recorded as unviewed; every type is still forwarded
			// through eventReciveMsg.
			addUnviewChat(sendID, sendDBID, sender, voiceFile, content);
		}
		KBEngine.Event.fireOut("eventReciveMsg",(EnumChatType)chatType, sendID, sendDBID, sender, content, voiceFile);
	}
	public void onVoiceReceived(uint chatType, uint sendID, ulong sendDBID, string sender, string voiceFile, string text)
	{
		// Unlike onReciveChat, no check for the local player as sender is made here.
		if (chatType == (uint)EnumChatType.EnumChatType_p2p)
		{
			addUnviewChat(sendID, sendDBID, sender, voiceFile, text);
		}
		KBEngine.Event.fireOut("eventReciveMsg", (EnumChatType)chatType, sendID, sendDBID, sender, text, voiceFile);
	}

	public bool hasChatRecord(ulong id)
	{
		if (chatP2Ps == null) return false;
		return chatP2Ps.Any(a => {return  a.Key == id;});
	}

	//添加未读聊天信息
	private void addUnviewChat(uint sendID,ulong sendDBID, string sender, string voiceFile, string text)
	{
		//P2P消息要刷新未读聊天人，好显示明星框
		chatDataInfo chatData = new chatDataInfo();
		chatData.sendID = sendID;
		chatData.sendDBID = sendDBID;
		chatData.chatType = EnumChatType.EnumChatType_p2p;
		chatData.sender = sender;
		chatData.content = text;
		chatData.audioData = voiceFile;
		unviewChats.Add(chatData);
	}

	//删除未读聊天信息
	public void removeUnviewChat(EnumChatType chatType, ulong DBID = 0)
	{
		if (chatType == EnumChatType.EnumChatType_p2p)
		{
			// Drops every unviewed private message from that sender; other chat types are ignored
			// since only private ones are ever stored here.
			unviewChats.RemoveAll(a => { return a.chatType == chatType && a.sendDBID == DBID;});
		}
		else
		{
			return;
		}
	}
	
	//添加普通聊天
	public void addCommonMsg(EnumChatType chatType, uint sendID, ulong sendDBID, string sender, string content, string audioStr)
	{
		// Private messages are kept by addP2PMsg and are dropped here.
		if (chatType == EnumChatType.EnumChatType_p2p)
		{
			return;
		}
		
		//分批删除旧消息
		int subCount = 100;
		// With 300 and a batch of 100: at 401 entries the oldest 100 go, leaving 301, and the new
		// message makes 302, so the list never exceeds 401. Removing a batch shifts the list once
		// per hundred messages rather than on each one.
		if (chats.Count > commonMaxLength + subCount)
		{
			chats.RemoveRange(0, subCount);
		}

		chatDataInfo chatData = new chatDataInfo();
		chatData.sendID = sendID;
		chatData.sendDBID = sendDBID;
		chatData.chatType = chatType;
		chatData.sender = sender;
		chatData.content = content;
		chatData.audioData = audioStr;

		// Room messages are tagged with the current room so getCommonMsgList can hide those from
		// earlier rooms; with room id 0 the tag stays empty and the message never shows in the
		// room list.
		if (chatType == EnumChatType.EnumChatType_Room && RoomInfoMgr.Instance.curRoomInfo.roomID > 0)
		{
			chatData.roomID = RoomInfoMgr.Instance.curRoomInfo.roomID;
		}
		
		chats.Add(chatData);
	}

	//添加P2P聊天
	public void addP2PMsg(ulong keyID, EnumChatType chatType, uint sendID, ulong sendDBID, string sender, string content, string audioStr, bool isFriendOfflineTip = false)
	{
		if (chatType != EnumChatType.EnumChatType_p2p)
		{
			return;
		}
		
		chatDataInfo chatData = new chatDataInfo();
		chatData.sendID = sendID;
		chatData.sendDBID = sendDBID;
		chatData.chatType = chatType;
		chatData.sender = sender;
		chatData.content = content;
		chatData.audioData = audioStr;
		chatData.isFriendOfflineTip = isFriendOfflineTip;//好友离线数据特殊处理

		// A conversation's list is created on its first message, so keyID need not be registered
		// beforehand.
		if (!chatP2Ps.ContainsKey(keyID))
		{
			chatP2Ps[keyID] = new List<chatDataInfo>();
		}
		
		//分批删除旧消息
		int subCount = 50;
		// Same batching with 300 and 50: at 351 entries the oldest 50 go, so a conversation never
		// exceeds 351.
		if (chatP2Ps[keyID].Count > p2pMaxLength + subCount)
		{
			chatP2Ps[keyID].RemoveRange(0, subCount);
		}

		chatP2Ps[keyID].Add(chatData);
	}
	
	//获取未读消息列表
	public List<chatDataInfo> getUnviewMsg(EnumChatType chatType)
	{
		// Returns a new list, so callers can change it without touching the unviewed store.
		return unviewChats.Where(a => { return a.chatType == chatType;}).ToList();
	}

	public bool hasUnviewMsg(EnumChatType chatType, ulong DBID)
	{
		foreach (chatDataInfo chaData in unviewChats)
		{
			if (chaData.sendDBID == DBID && chatType == chaData.chatType) return true;
		}

		return false;
	}

	//获得最近的一条未阅读消息DBID
	//com:只拉取好友未阅读的消息
	public ulong getLastUnviewMsg()
	{
		// Takes the most recent unviewed message and returns its sender only if that sender is in
		// the friend list, pending applications included since isApply is not checked; otherwise,
		// and when nothing is unviewed, 0.
		ulong sendDBID = 0;
		
		if (unviewChats.Count > 0)
		{
			sendDBID = unviewChats[unviewChats.Count - 1].sendDBID;
		}
		if (friendInfos.Any(a => {return a.friendID == sendDBID;})) return sendDBID;
		return 0;
	}

	//获取普通聊天消息列表
	public List<chatDataInfo> getCommonMsgList(EnumChatType chatType)
	{
		IEnumerable<chatDataInfo> list = chats.Where(a => { return a.chatType == chatType;});
		if (chatType == EnumChatType.EnumChatType_Room)
		{
			// Keeps only messages tagged with the current room id; untagged room messages are left
			// out.
			return list.Where(a=>{ return a.roomID.HasValue && a.roomID.Value == RoomInfoMgr.Instance.curRoomInfo.roomID;}).ToList();
		}
		else
		{
			return list.ToList();
		}
	}
	
	//删除普通聊天消息（可以选择删除某一种类型的数据）
	public void removeCommonMsg(EnumChatType chatType)
	{
		// Walks backwards so RemoveAt never shifts an element not yet visited.
		for(int i = chats.Count -1;i>=0;i--)
		{
			if(chats[i].chatType == chatType)
				chats.RemoveAt(i);
		}
	}

	//获取P2P聊天消息
	public Dictionary<ulong, List<chatDataInfo>> getP2PMsgAll()
	{
		// Returns the live dictionary, not a copy; callers that change it change this store.
		return chatP2Ps;
	}
	public List<chatDataInfo> getP2PMsg(ulong playerID)
	{
		// Returns the live list, or null when no conversation with that id exists.
		if(chatP2Ps.ContainsKey(playerID))
			return chatP2Ps[playerID];
		return null;
	}

	//获取P2P聊天中具体某条消息
	public chatDataInfo? getP2PMsgData(ulong playerID, int idx)
	{
		// An index outside the list gives null instead of an exception.
		if (idx < 0) return null;
		List<chatDataInfo> chatDatas = getP2PMsg(playerID);
		if (chatDatas == null || chatDatas.Count <= idx) return null;
		return chatDatas[idx];
	}
	
	
	//检测P2P信息是否在好友中，未在就删除，所以删除好友时要移除好友私聊嗷
	private void checkFriendChat()
	{
		// Ids are gathered first because removing from a Dictionary while enumerating it throws
		// InvalidOperationException.
		List<ulong> staleIDs = new List<ulong>();
		foreach (var info in chatP2Ps)
		{
			// Matches on friendID regardless of isApply, so pending applicants keep their history.
			bool isExist = friendInfos.Exists(friend => info.Key == friend.friendID);
			if (!isExist)
			{
				staleIDs.Add(info.Key);
			}
		}
		foreach (var id in staleIDs)
		{
			chatP2Ps.Remove(id);
		}
	}
	
	public void setInputTypeP2P(ulong playerID, int iType)
	{
		InputTypeP2P[playerID] = iType;
	}
	
	public int getInputTypeP2P(ulong playerID)
	{
		if(InputTypeP2P.ContainsKey(playerID))
			return InputTypeP2P[playerID];
		return 0;
	}
	
	//获取玩家聊天名字段色值
	public string getNameColor(ulong playerDBID)
	{
		// Self is checked before friend, so the local player always gets its own colour; the
		// caller has to close the tag with </color>.
		if(isSelf(playerDBID))return "<color=#8BD6FE>";
		if(isFriend(playerDBID))return "<color=#8CFF4A>";
		return "<color=#FFFFFF>";
	}

	//回调获取好友信息
	public void onFriendInfoFlush(Dictionary<string, object> infos)
	{
		// The list is rebuilt from scratch: every friend starts offline with a default score until
		// the state callbacks arrive.
		friendInfos.Clear();
		List<object> values = (List<object>)infos["values"];

		//将数据保存入列表
		for (int i = 0; i < values.Count; i++)
		{
			Dictionary<string, object> entry = (Dictionary<string, object>) values[i];
			friendDataInfo friend = new friendDataInfo();
			friend.state = playerState.playerState_off;
			// The casts unbox, so each field has to arrive as a boxed uint or the cast throws
			// InvalidCastException; an empty name is replaced by localized text.
			friend.isApply = (uint) entry["isApply"] != 0;
			friend.applyTime = (uint) entry["applyTime"];
			friend.name = (string) entry["friendName"];
			friend.friendID = (uint) entry["friendID"];
			if (string.IsNullOrEmpty(friend.name)) friend.name = LocalUtil.getText("Friend.NewPlayer");
			friendInfos.Add(friend);
		}

		// Pruning runs after the new list is in place, so histories of removed friends are gone
		// before the UI refresh event.
		checkFriendChat();
		
		//通知更新
		KBEngine.Event.fireOut("friendInfoFlush");
	}
	
	//回调删除好友
	public void deleteFriend(ulong id)
	{
		// Only the friend list changes; that friend's private history stays until the next
		// checkFriendChat.
		friendInfos.RemoveAll(a =>{return a.friendID == id;});
	}
	
	//回调更新好友在线分数信息
	public void onFriendOnlineScoreState(string infos)
	{
		// Expects a JSON object keyed by friend DBID whose values hold integer state and score;
		// keys matching no friend are ignored.
		JsonData json = JsonMapper.ToObject(infos);
		if (json == null) return;
		Dictionary<string, JsonData> friendStates = TableDataManager.instance.getDictData(json);
		if (friendStates == null) return;
		
		//将数据保存入列表
		foreach (var keyvalue in friendStates)
		{
			for (int i = 0; i < friendInfos.Count; i++)
			{
				// friendDataInfo is a struct, so it is copied out, changed and written back;
				// a non-numeric key makes ulong.Parse throw.
				if (friendInfos[i].friendID == ulong.Parse(keyvalue.Key)) //查表匹配好友列表数据
				{
					friendDataInfo tempInfo = friendInfos[i];
					tempInfo.state = (playerState)(int)keyvalue.Value["state"];
					tempInfo.score = (int)keyvalue.Value["score"];
					friendInfos[i] = tempInfo;
					break;
				}
			}
		}

		//通知更新
		KBEngine.Event.fireOut("friendStateChange");
	}
	
	//完成好友状态变更通知
	public void onFriendStateChange(ulong DBID,uint state)
	{
		// Only the first entry with that DBID is updated; an unknown DBID changes nothing, but the
		// event still fires.
		for (int i = 0; i < friendInfos.Count; i++)
		{
			if (friendInfos[i].friendID == DBID)//查表匹配好友列表数据
			{
				friendDataInfo tempInfo = friendInfos[i];
				tempInfo.state = (playerState)(int)state;
				friendInfos[i] = tempInfo;
				break;
			}
		}

		//通知更新
		KBEngine.Event.fireOut("friendStateChange");
	}
	
	//获取好友列表信息
	public List<friendDataInfo> getFriendInfo()
	{
		return friendInfos;
	}
	
	//判断是否是好友关系
	public bool isFriend(ulong DBID)
	{
		// Entries that are still applications (isApply true) do not count as friends.
		return friendInfos.Any(a => { return a.friendID == DBID && !a.isApply;});
	}
	
	public void updateAutoBuy()
	{
		// In guide mode the saved auto-buy entry is deleted and nothing is bought.
		if(RoomManager.instance.isGuideMode())
		{
			PlayerPrefs.DeleteKey(keyWord_autobuy+playerDBID);
			return;
		}

		// Slots are refreshed first because checkNeedAutoBuy compares the saved item ids with
		// them.
		updateGameUseItems();
		bool needAutoBuy = checkNeedAutoBuy();

		//一定要验证开关是否打开
		if(checkAutobuy(needAutoBuy))
		{
			onAutoBuyItems();
		}
	}

	/// <summary>
	/// Reads the enable flag from field 0 of the saved entry (bool.Parse throws on text other than
	/// true or false). When enabled and a purchase is pending, the price of the items to buy is
	/// also compared with the player's money.
	/// </summary>
	public bool checkAutobuy(bool cancelAutoBuy = false)
	{
		bool isenable = false;
		string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+playerDBID);
		if(autobuyInfo.Length>0)
		{
			string[] strArray = autobuyInfo.Split(':');
			isenable = bool.Parse(strArray[0]);
		}

		if(isenable && cancelAutoBuy)
		{
			uint money = getAutobuyMoney();
			// Without a player entity the money check is skipped and the saved flag is returned as
			// it is.
			if(KBEngineApp.app.player()==null)
				return isenable;

			// If the player cannot afford the saved items that are to be bought again, auto-buy is
			// switched off and a message box is shown.
			ulong playerMoney = (ulong)KBEngineApp.app.player().getDefinedProperty("money");
			if(playerMoney < money)
			{
				//提示钱不够
				string desc = LocalUtil.getText("Shop.GoldLackBuyItem");
				MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Shop.NeedMoreGold"), desc);
				setAutobuyEnable(false);
				isenable = false;
			}
		}

		return isenable;

	}

	private object getItemInfo(uint itemType,uint itemID)
	{
		// Returns the ItemDataTable row for the id, or null when the table has none.
		var dict = TableDataManager.instance.getTableData("ItemDataTable");
		if(dict.ContainsKey((int)itemID))
		{
			return dict[(int)itemID];
		}
		return null;
	}

	/// <summary>
	/// Example: saved "True:0:101:102" with slots {0:101, 1:205} adds only the price of item 102,
	/// since slot 0 still holds 101.
	/// </summary>
	private uint getAutobuyMoney()
	{
		string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+playerDBID);
		uint needMoney = 0;
		if(autobuyInfo.Length>0)
		{
			string[] strArray = autobuyInfo.Split(':');
			uint index = 0;
			// Item ids start at field 2; this adds the price of at most gameUseItems.Count known
			// items, skips ids missing from the table and the slots that still hold their item,
			// which onAutoBuyItems does not buy.
			for(int i=2;i<strArray.Length;i++)
			{
				if(index >= gameUseItems.Count)
					break;

				uint id=uint.Parse(strArray[i]);
				var itemobj = getItemInfo(0,id);

				if(itemobj == null)
					continue;
				if(gameUseItems.ContainsKey((uint)(i-2)) && gameUseItems[(uint)(i-2)] == id)
					continue;

				ItemDataInfo config = (ItemDataInfo)itemobj;
				needMoney += config.itemPrice;
				index++;

			}
		}
        
        return needMoney;
	}

	/// <summary>
	/// Writes "flag:field1:item0:item1:..." to PlayerPrefs only, carrying field 1 over from the
	/// previous entry (0 if none). Enabling records slots 0 to gameUseItems.Count-1, writing 0 for
	/// a missing slot; disabling writes four empty item fields, so the entry still splits into six
	/// parts. Example: enabling with slots {0:101, 2:103, 3:104, 5:106} gives
	/// "True:0:101:0:103:104".
	/// </summary>
	public void setAutobuyEnable(bool enable)//跟服务器不有交互
	{
		string strPlayerID = playerDBID.ToString();
		string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+strPlayerID);

		//之前已经打开过这个开关，需要保存当初的item数据
		int lastSkip = 0;
		if(autobuyInfo.Length>0)
		{
			string[] strArray = autobuyInfo.Split(':');
			if(strArray.Length>1)
				lastSkip = int.Parse(strArray[1]);
		}
		
		string newAutobuyInfo = enable.ToString();
		newAutobuyInfo = newAutobuyInfo+":"+lastSkip;

		if(enable)
		{
			for(uint i=0;i<gameUseItems.Count;i++)
			{
				if(gameUseItems.ContainsKey(i))
				{
					newAutobuyInfo = newAutobuyInfo+":"+gameUseItems[i];
				}
				else
				{
					newAutobuyInfo += ":0";
				}
			}
		}
		else
		{
			newAutobuyInfo+= "::::";
		}
		PlayerPrefs.SetString(keyWord_autobuy+strPlayerID, newAutobuyInfo);
	}

	private void onAutoBuyItems()
	{
		string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+playerDBID);
		if(autobuyInfo.Length>0)
		{
			string[] lastInfoArray = autobuyInfo.Split(':');
			// Needs flag, field 1 and four item ids; those four ids are what gets sent.
			if(lastInfoArray.Length>=6)
			{
				var currentItemInfo = gameUseItems;
				bool needBuy = false;
				for(uint i=0;i<currentItemInfo.Count;i++)
				{
					uint itemId;
					if(uint.TryParse(lastInfoArray[i+2],out itemId)==true)
					{
						//是0时表示没有数据打开过快捷设置界面，采用当前数据不做处理
						if(itemId==0)
						{
							continue;
						}

						//需要购买的item和当前装备位置相同，但是是不同的物品件，这里替换一下，交回给服务器（客户端的记录信息不需要更改，玩家可以一直记录这些item，也不会扣钱）
						if(currentItemInfo.ContainsKey(i) && currentItemInfo[i] == itemId)
						{
							// Zeroing a slot whose item is already in place asks the server to buy
							// only the slots that differ; the change stays in this local array and
							// is not saved.
							lastInfoArray[i+2] = 0.ToString();
						}
						//不一致，需要购买
						else
						{
							needBuy = true;
						}
					}
				}

				if(needBuy == true)
				{
					// Sends fields 2 to 5 as "a:b:c:d" to the server through buyItemForAuto.
					string newItemInfo = String.Format("{0}:{1}:{2}:{3}",lastInfoArray[2],lastInfoArray[3],lastInfoArray[4],lastInfoArray[5]);
					KBEngine.Event.fireIn("buyItemForAuto",newItemInfo);
				}
			}
		}
	}

	/// <summary>
	/// Same comparison as onAutoBuyItems, but nothing is sent: true when any saved nonzero id
	/// differs from the item now in its slot. Example: saved ids 101:0:103:104 against slots
	/// {0:101, 1:0, 2:200, 3:104} gives true, because slot 2 holds 200 rather than 103.
	/// </summary>
	private bool checkNeedAutoBuy()
	{

		string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+playerDBID);
		if(string.IsNullOrEmpty(autobuyInfo))
		{
			return false;
		}
		string[] lastInfoArray = autobuyInfo.Split(':');
		if(lastInfoArray.Length < 6)
		{
			return false;
		}

		var currentItemInfo = gameUseItems;
		bool needBuy = false;
		for(uint i=0;i<currentItemInfo.Count;i++)
		{
			uint itemId;
			// An unparsable field, such as the empty ones written on disable, is skipped just like
			// 0.
			if(uint.TryParse(lastInfoArray[i+2],out itemId)==true)
			{
				//是0时表示没有数据打开过快捷设置界面，采用当前数据不做处理
				if(itemId==0)
				{
					continue;
				}


				//需要购买的item和当前装备位置相同，但是是不同的物品件，这里替换一下，交回给服务器（客户端的记录信息不需要更改，玩家可以一直记录这些item，也不会扣钱）
				if(currentItemInfo.ContainsKey(i) && currentItemInfo[i] == itemId)
				{
					lastInfoArray[i+2] = 0.ToString();
				}
				//不一致，需要购买
				else
				{
					needBuy = true;
				}
			}
		}
		return needBuy;
	}

	public void updateGameUseItems()
	{
		if(KBEngineApp.app.player() == null)
			return;

		// The package property is a JSON object keyed by 1-based slot number with an "item" id per
		// slot; key "1" becomes slot 0.
		string itemInfo = (string)KBEngineApp.app.player().getDefinedProperty("package");
		if (itemInfo == null)
		   return;

		JsonData json = JsonMapper.ToObject(itemInfo);
		Dictionary<string, JsonData> slots = TableDataManager.instance.getDictData(json);
		Dictionary<uint, uint> itemList = new Dictionary<uint, uint>();

		//将数据保存入列表
		if (slots != null)
		{
			foreach (var keyvalue in slots)
			{
				uint pos = ((uint.Parse(keyvalue.Key)) - 1);
				uint itemId = (uint)(int)keyvalue.Value["item"];
				itemList[pos] = itemId;
			}
		}
		// A new dictionary replaces the old one even when parsing yields nothing, which leaves
		// every slot empty.
		setGameUseItems(itemList);
	}

	private void setGameUseItems(Dictionary<uint, uint> items)
	{
		gameUseItems = items;
	}
	
	//获取游戏面板使用的道具
	public Dictionary<uint, uint> getGameUseItems()
	{
		// An empty dictionary triggers a refresh from the player's package, so a first read works
		// without calling updateGameUseItems.
		if(gameUseItems.Count == 0)
		{
			updateGameUseItems();
		}
		
		return gameUseItems;
	}
	
	//服务器推送购买道具消息后，从本地删除相应道具
	public void delGameUseItems(uint pos)
	{
		if(gameUseItems.ContainsKey(pos))
			gameUseItems[pos] = 0;
	}

	//回调购买或者修改玩家道具的信息
	public void onPackOperRst(uint opType, uint opResult)
	{
		if( opType==(uint)EnumDataOperType.EnumDataOperType_BuyItem ||
			opType== (uint)EnumDataOperType.EnumDataOperType_ChangeItem )
		{
			if(opResult== (uint)EnumDataOperErrCode.EnumDataOperErrCode_Success)
			{
				// After a successful buy or change the slots are reread and the saved entry is
				// rewritten from them with its flag kept; a disabled entry is rewritten with empty
				// item fields.
				updateGameUseItems();

				string autobuyInfo = PlayerPrefs.GetString(keyWord_autobuy+playerDBID);

				if(autobuyInfo.Length>0)
				{
					string[] strArray = autobuyInfo.Split(':');
					bool enable = bool.Parse(strArray[0]);

					//快捷购买需要重写读取（因为购买后会有非快捷购买数据）
					setAutobuyEnable(enable);
				}
			}
		}
		// Fired for every result, including failures and other operation types.
		KBEngine.Event.fireOut("eventPackChange",opType, opResult);
	}
	//可否使用物品标志位
	public void setItemUseEnable(bool enable)
	{
		bItemUseEnable = enable;
	}

	public bool getItemUseEnable()
	{
		return bItemUseEnable;
	}

	public void onSelfDBID()
	{
		if(KBEngineApp.app == null)
			return;
		Entity player = KBEngineApp.app.player();
		if(player == null)
			return;
		// The cast throws InvalidCastException if the player entity is not a KBEngine.Player.
		playerDBID = ((KBEngine.Player)player).playerDBID;
		showID = (ulong)player.getDefinedProperty("showid");
	}

	public void onNotifyFriendScore(ulong dbid, int score)
	{
		// dbid is unsigned, so this rejects only 0; a negative score is also ignored.
		if (dbid <= 0 || score < 0)
			return;

		if (friendInfos == null) return;
		Func<friendDataInfo , bool> isThisFriend = a => { return a.friendID == dbid; };
		if (!friendInfos.Any(isThisFriend ))return;
		
		// friendDataInfo is copied out, so the changed copy has to be written back at the same
		// index.
		int index = friendInfos.FindIndex(a => isThisFriend(a));
		friendDataInfo friend = friendInfos[index];
		friend.score = score;
		friendInfos[index] = friend;
	}
	public void addVoiceChatSendInfo(string sendFun, uint recvID, uint sendChannel, string sendName, string content, string voiceFile)
	{
		Debug.Log("addVoiceChatSendInfo voiceFile:" + voiceFile);
		// A message without a voice file is not queued.
		if (string.IsNullOrEmpty(voiceFile)) return;
		voiceChatSendInfos.Add(new VoiceChatSendInfo()
		{
			content = content,
			recvID = recvID,
			sendChannel = sendChannel,
			sendFun = sendFun,
			sendName = sendName,
			voiceFile = voiceFile
		}
		);
	}

	public void onVoiceUploadSuccess(string file, string url)
	{
		// Find gives the first pending send with that local file, or null. On a match the stored
		// server method is called with the upload URL in place of the file, and the entry is
		// removed so a repeated callback for the same file does nothing.
		VoiceChatSendInfo info = voiceChatSendInfos.Find(a => a.voiceFile.Equals(file));

		if (info != null)
		{
			Debug.Log("ChatFriendManager  onVoiceUploadSuccess  fireIn ");
			KBEngine.Event.fireIn(info.sendFun, info.recvID, info.sendChannel, info.sendName, info.content, url);
			voiceChatSendInfos.Remove(info);
		}
		else
		{
			Debug.Log("ChatFriendManager  onVoiceUploadSuccess info == null  file:" + file+"   url:"+url);
		}
	}

	public void clearChat(EnumChatType chatType)
	{
		if(chats == null)
			return;
		// Same effect as removeCommonMsg.
		chats.RemoveAll(a=>a.chatType == chatType);
	}

	private Regex checkDirtyRegex;
	private Regex replaceDirtyRegex;
	/// <summary>
	/// True when the text contains any listed word, in any case; false for empty input and while
	/// the list is still loading.
	/// </summary>
	public bool checkHasDirty(string input)
	{
		if(string.IsNullOrEmpty(input))
			return false;
		if(checkDirtyRegex == null)
			return false;

		return !checkDirtyRegex.IsMatch(input);
	}

	/// <summary>
	/// Each match, whatever its length, becomes one copy of replace, so with the default a listed
	/// word becomes a single "*". Empty input, an empty replacement or an unloaded list returns the
	/// input unchanged.
	/// </summary>
	public string replaceDirty(string input, string replace = "*")
	{
		if(string.IsNullOrEmpty(input))
			return input;
		if(string.IsNullOrEmpty(replace))
			return input;

		if(replaceDirtyRegex == null)
			return input;

		// Logs only the first match; the returned text comes from the Replace call below.
		var mat = replaceDirtyRegex.Match(input);
		if(mat != null)
		{
			Debug.Log(mat.Groups.Count);
			foreach(var v in mat.Groups)
			{
				Debug.Log(v.ToString());
			}
		}
		return replaceDirtyRegex.Replace(input, replace);
	}
}
