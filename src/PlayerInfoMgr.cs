/*
 * Holds client-side player data that server events fill in: a synced server clock, the personal
 * and friend rank lists with the player's own rank entries, the watcher count and a received
 * message string. Awake publishes the singleton and binds KBEngine out-events to handler methods
 * by name, and Start then resets the data. The rank handler rebuilds one list and fires
 * eventRankFlush. The watcher handler fires eventWatcherInfo. Bullet data is parsed and handed to
 * BulletAction.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using KBEngine;
using Event = KBEngine.Event;

/// <summary>
/// 服务器玩家共通数据定义
/// </summary>
public class PlayerInfoMgr : MonoBehaviour 
{
	private static PlayerInfoMgr m_instance = null;
	public static PlayerInfoMgr Instance
	{
		get
		{
			return m_instance;
		}
	}

	public PlayerEnterGaming playerEnterType { get; set; }

	public uint ServerTime
	{
		get 
		{ 
			// Extrapolates from the last sync by adding the seconds elapsed since then, truncated
			// to whole seconds by the cast. Synced to 1000 and read 2.7 s later, it gives 1002.
			return _serverTime + (uint)((DateTime.Now - _lastUpdateTime).TotalSeconds);
		}
		// Setting the value also stamps the local clock, so each sync restarts the elapsed count
		// from zero.
		private set
		{ 
			_lastUpdateTime = DateTime.Now;
			_serverTime = value;
		}
	}

	//观战人数
	public uint WatcherNum { get; private set; }
	
	private System.DateTime _lastUpdateTime;
	private uint _serverTime;

	private List<RankInfo> rankPersonList = new List<RankInfo>();
	private List<RankInfo> rankFriendList = new List<RankInfo>();

	private RankInfo m_rankSelfPerson = new RankInfo();
	private RankInfo m_rankSelfFriend = new RankInfo();

	public string systemDeviceID;
	public string SystemDeviceID
	{
		get { return systemDeviceID; }
		set { systemDeviceID = value; }
	}
	
	public string msgInfo;
	public string giftName;
	public int giftDiamond;
	public int giftGold;
	
	private void Awake()
	{
		m_instance = this;
		installEvent();
	}

	private void Start() 
	{
		clearData();
	}

	private void installEvent()
	{
		// Handlers are bound by method-name strings, so renaming any of these methods also
		// requires changing the matching string here.
		Event.registerOut("onRequestRank", this, "updateRankList");
		Event.registerOut("eventSyncTime", this, "onEventSyncTime");
		Event.registerOut("onBulletInfos", this, "onBulletInfos");
		Event.registerOut("onWatchersChange", this, "onWatchersChange");
        Event.registerOut("onSelfDBID", this, "onSendDeviceInfo");
        Event.registerOut("onStrMsgInfo", this, "onStrMsgInfo");
    }

	private void OnDestroy() 
	{
		// Unbinds every handler registered in installEvent, so events no longer reach a destroyed
		// object.
		Event.deregisterOut(this);
	}

	public void onEventSyncTime(uint serverTime)
	{
		ServerTime = serverTime;
	}

	public void clearData()
	{
		// The self rank entries are kept; only the two lists, the watcher count and the entry mode
		// are reset.
		clearRankInfo();
        WatcherNum = 0;
        playerEnterType = PlayerEnterGaming.PlayerEnterGaming_play;
	}
	
	private void clearRankInfo()
	{
		rankPersonList.Clear();
		rankFriendList.Clear();
	}

	public List<RankInfo> getRankList(RankType rType)
	{
		if(rType == RankType.RankType_Person) return rankPersonList;
		return rankFriendList;
	}

	public RankInfo getRankSelf(RankType rType)
	{
		if(rType == RankType.RankType_Person) return m_rankSelfPerson;
		return m_rankSelfFriend;
	}

	public void updateRankList(int rankType, uint myOrder, uint lastOrder, string data)
	{
		// An empty payload leaves the previous list untouched and fires no refresh event.
		if (data.Length == 0)
				return;

		RankType rType = (RankType)rankType;

		if(rType == RankType.RankType_Person)
				rankPersonList.Clear();
		else
				rankFriendList.Clear();

		Dictionary<int, RankInfo> dicData = new Dictionary<int, RankInfo>();
		List<int> ranking = new List<int>();

		// Entries are separated by ';' and fields by ':'. Each entry needs at least six fields:
		// order, dbid, score, level and name come first, and the last field holds the value used
		// for the rank change.
		string[] datas = data.Split(';');
		for (int i = 0; i < datas.Length; i++)
		{
			if(datas[i].Length <= 0) continue;
			
			string[] strValues = datas[i].Split(':');

			if(strValues.Length < 6)
			{
					Debug.Log("invalide rank string: "+ datas[i]);
					continue;
			}

			RankInfo info = new RankInfo();
			int.TryParse(strValues[0], out info.order);
			ulong.TryParse(strValues[1], out info.dbid);
			int.TryParse(strValues[2], out info.score);
			int.TryParse(strValues[3], out info.level);
			info.name = strValues[4];
			// The rank change is the last field minus the order: a last field of 5 with order 3
			// stores 2. A field that fails to parse is left at zero.
			int.TryParse(strValues[strValues.Length - 1], out info.trunNum);
			info.trunNum = info.trunNum - (info.order);

			if(rType == RankType.RankType_Person)
					rankPersonList.Add(info);
			else
			{
				// Friend entries are keyed by their server order and renumbered after sorting
				// below.
				dicData[info.order] = info;
				ranking.Add(info.order);
			}
		}
		
		// Both self entries are refreshed from the player entity's properties on every update.
		// Level is stored as uint, so it must be unboxed as uint before the int conversion.
		KBEngine.Player player = (KBEngine.Player)KBEngineApp.app.player();
		m_rankSelfPerson.dbid = player.playerDBID;
		m_rankSelfPerson.name = (string)player.getDefinedProperty("name");
		m_rankSelfPerson.level = (int)(uint)player.getDefinedProperty("level");
		m_rankSelfPerson.score = (int)player.getDefinedProperty("score");

		m_rankSelfFriend.dbid = m_rankSelfPerson.dbid;
		m_rankSelfFriend.name = m_rankSelfPerson.name;
		m_rankSelfFriend.level = m_rankSelfPerson.level;
		m_rankSelfFriend.score = m_rankSelfPerson.score;

		if(rType == RankType.RankType_Person)
		{
			m_rankSelfPerson.order = (int)myOrder;
			// A zero lastOrder means there is no earlier rank, so the change becomes 0.
			if(lastOrder == 0)
					lastOrder = myOrder;

			// This is an unsigned difference cast to int. lastOrder 10 with myOrder 7 gives 3.
			// lastOrder 7 with myOrder 10 wraps around and casts back to -3.
			m_rankSelfPerson.trunNum = (int)(lastOrder - myOrder);
		}
		else if(rType == RankType.RankType_Friend)
		{
			ranking.Sort();
			foreach (int key in ranking)
			{
				if(dicData.ContainsKey(key))
				{
					RankInfo info = dicData[key];
					// Orders are rewritten as consecutive positions in ascending server order, so
					// server orders 4, 9 and 12 become 1, 2 and 3. When the player's own dbid
					// appears, that renumbered entry replaces the self friend entry.
					info.order = rankFriendList.Count + 1;
					rankFriendList.Add(info);
					if(info.dbid == player.playerDBID)
					{
						m_rankSelfFriend = info;
					}
				}
			}
		}

		Event.fireOut("eventRankFlush");
	}

	public void onWatchersChange(uint iNum)
	{
		WatcherNum = iNum;
		Event.fireOut("eventWatcherInfo");
	}

	public void onBulletInfos(string strInfos)
	{
        List<WatchBulletInfos> pBulletList = new List<WatchBulletInfos>();
		// Bullets are separated by '&'. Each needs exactly eight ':' fields: skill id, position x,
		// y and z, direction x, y and z, and release power.
		string[] allbulletstr = strInfos.Split('&');
		WatchBulletInfos pInfos = new WatchBulletInfos();
		for (int i = 0; i < allbulletstr.Length; i++)
		{
			if(allbulletstr[i].Length < 1) continue;
            
			string[] perbulletstr = allbulletstr[i].Split(':');
			if(perbulletstr.Length != 8) 
			{
					Debug.Log("BulletInfo: short " + perbulletstr);
					continue;
			}

			uint.TryParse(perbulletstr[0], out pInfos.skillID);
			float.TryParse(perbulletstr[1], out pInfos.bulletPos.x);
			float.TryParse(perbulletstr[2], out pInfos.bulletPos.y);
			float.TryParse(perbulletstr[3], out pInfos.bulletPos.z);
			float.TryParse(perbulletstr[4], out pInfos.bulletDir.x);
			float.TryParse(perbulletstr[5], out pInfos.bulletDir.y);
			float.TryParse(perbulletstr[6], out pInfos.bulletDir.z);
			float.TryParse(perbulletstr[7], out pInfos.releasePower);

			pBulletList.Add(pInfos);
		}

		BulletAction.bulletsDestroy(pBulletList);
        pBulletList.Clear();
	}

    //同一个设备再进玩家重置,重新使用同一个SystemDeviceID设备号,返回，离开,再进玩家时
    //onSelfDBID回调重新给于新的基于服务端保证的SystemDeviceID设备号,如果base上一次
    //的角色还没断开，客户端将本次的SystemDeviceID发往服务端，再获取服务端返回的结果替换就可以了
    public void onSendDeviceInfo()
    {
        // Sends the stored device ID together with the device model toward the server. This runs
        // when the onSelfDBID event fires.
        Event.fireIn("getDevicedInfo", SystemDeviceID, SystemInfo.deviceModel);
    }

    public void onStrMsgInfo(string msg)
    {
        msgInfo = msg;
    }

    public void setGiftInfo(string name, int diamond, int gold)
    {
        giftName = name;
        giftDiamond = diamond;
        giftGold = gold;
    }
}
