/*
 * Keeps the client's copy of the current room: its settings, seat list, seated players and pending
 * seat invites. Every refresh arrives as a dictionary through onRefreshTableInfo. That method
 * clears the old state, unboxes each value with an exact type, updates chat item use and the hall
 * panel, then fires eventRefreshTableInfo. simulateGuidePlayerData builds such a dictionary
 * locally for a practice room and fires the same event, so both paths share one parser. The query
 * methods answer membership, camp, name color and ownership questions from the stored lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using Event = KBEngine.Event;

/// <summary>
/// Holds the room settings unpacked from a table refresh; itemEnable is derived from a 0/1 flag.
/// </summary>
public struct roomInfoData
{
    public int roomID;
    public int state;
    public int ownerID;
    public uint createTime;
    public int needPwd;
    public int scoreLow;
    public int scoreHigh;
    public int roundSpeed;
    public int sceneID;
    public bool itemEnable;

    public string name;
    public string password;

    public bool isInRange(int score)
    {
        // Both bounds are inclusive: with bounds 100 and 1000, scores 100 and 1000 are in range
        // and 1001 is not.
        return scoreLow <= score && score <= scoreHigh;
    }
}

public class RoomInfoMgr : MonoBehaviour
{
    private static RoomInfoMgr m_instance = null;
    public static RoomInfoMgr Instance
    {
        get
        {
            return m_instance;
        }
    }

    [HideInInspector]
    public List<roomPlayerData> roomPlayerList = new List<roomPlayerData>();
    [HideInInspector]
    public roomInfoData curRoomInfo = new roomInfoData();
    [HideInInspector]
    public List<int> roomSeats = new List<int>();
    [HideInInspector]
    public List<roomInviteInfo> inviteSeatInfo = new List<roomInviteInfo>();
    
    void Awake()
    {
        m_instance = this;
        installEvent();
    }

    private void installEvent()
    {
        Event.registerOut("onRefreshTableInfo", this, "onRefreshTableInfo");
    }

    void OnDestroy()
    {
        Event.deregisterOut(this);
    }

    /// <summary>
    /// Only roomID is reset in curRoomInfo. The other settings keep their old values until the next
    /// refresh overwrites them.
    /// </summary>
    private void clearRoomInfo()
    {
        curRoomInfo.roomID = 0;
        roomPlayerList.Clear();
        roomSeats.Clear();
        inviteSeatInfo.Clear();
    }

    public void simulateGuidePlayerData(int tankID, int camp)
    {
        // Each value is boxed with the exact type that onRefreshTableInfo unboxes: int, uint for
        // createTime, byte for isReady and ulong for dbid. Any other boxed type throws
        // InvalidCastException there.
        Dictionary<string, object> tableInfo = new Dictionary<string, object>();
        tableInfo.Add("id", 1000);
        tableInfo.Add("state", 1);
        tableInfo.Add("ownerID", 0);
        tableInfo.Add("createTime", (uint)Time.time);
        tableInfo.Add("needPwd", 0);
        tableInfo.Add("minpoint", 100);
        tableInfo.Add("maxpoint", 1000);
        tableInfo.Add("roundSpeed", 1);
        tableInfo.Add("sceneid", 2);
        tableInfo.Add("itemOnOff", 0);
        string roomName = "Practice Room";
        // Language 0 selects the Chinese room name; any other value, or a missing config, keeps
        // the English one.
        if(GlobalConfig.instance != null && GlobalConfig.instance.Language == 0)
        {
            roomName = "练习房间";
        }
        tableInfo.Add("name", roomName);
        tableInfo.Add("password", string.Empty);
        // The seat list is 1, then the player's own entity id, then six zeros, for eight entries
        // in all.
        List<object> seatPlayer = new List<object>();
        seatPlayer.Add(1);
        seatPlayer.Add(KBEngineApp.app.entity_id);
        for(int i = 0; i < 6; ++i)
        {
            seatPlayer.Add(0);
        }
        tableInfo.Add("seats", seatPlayer);
        List<object> playerList = new List<object>();
        // The opponent uses entity id 1, tank 12, camp 1 and 100 points.
        Dictionary<string, object> playerEnemy = new Dictionary<string, object>();
        playerEnemy.Add("id", 1);
        playerEnemy.Add("dbid", (ulong)0);
        string playerName = "Enemy";
        if (GlobalConfig.instance != null && GlobalConfig.instance.Language == 0)
        {
            playerName = "敌人";
        }
        playerEnemy.Add("name", playerName);
        playerEnemy.Add("tankID", 12);
        playerEnemy.Add("camp", 1);
        playerEnemy.Add("isReady", (byte)0);
        playerEnemy.Add("state", 1);
        playerEnemy.Add("point", 100);
        playerList.Add(playerEnemy);
        Dictionary<string, object> playerSelf = new Dictionary<string, object>();
        playerSelf.Add("id", KBEngineApp.app.entity_id);
        playerSelf.Add("dbid", (ulong)0);
        string playerSelfName = (string)KBEngineApp.app.player().getDefinedProperty("name");
        playerSelf.Add("name", playerSelfName);
        playerSelf.Add("tankID", tankID);
        playerSelf.Add("camp", camp);
        playerSelf.Add("isReady", (byte)0);
        playerSelf.Add("state", 1);
        int point = (int)KBEngineApp.app.player().getDefinedProperty("score");
        playerSelf.Add("point", point);
        playerList.Add(playerSelf);
        tableInfo.Add("players", playerList);
        // The invite list is empty, but the key must still be present because the parser reads it
        // unconditionally.
        List<object> inviteplayers = new List<object>();
        tableInfo.Add("inviteplayers", inviteplayers);
        // Fired as an out-event, so registered handlers, including onRefreshTableInfo here,
        // receive it just like a server refresh.
        Event.fireOut("onRefreshTableInfo", tableInfo);
    }

    public void onQuitRoom()
    {
        clearRoomInfo();
    }

    //roomid
    //状态0开始前1开始中 ownerEntityID
    //创建时间time_t 有没有密码
    //是否启用积分限制 积分上限 积分下限
    //回合限制 场景 道具开关
    //房间名称（25) 房间密码(25)
    //位置（依次0~5，0=空 t）
    //未开始游戏前：id entid 名称(25) 坦克type 阵营 准备 状态 积分(INT)
    public void onRefreshTableInfo(Dictionary<string, object> tableInfo)
    {
        // The old state is cleared first, so a refresh fully replaces the lists instead of merging
        // into them.
        clearRoomInfo();
        curRoomInfo.roomID = (int)tableInfo["id"];
        curRoomInfo.state = (int)tableInfo["state"];
        curRoomInfo.ownerID = (int)tableInfo["ownerID"];
        curRoomInfo.createTime = (uint)tableInfo["createTime"];
        curRoomInfo.needPwd = (int)tableInfo["needPwd"];
        curRoomInfo.scoreLow = (int)tableInfo["minpoint"];
        curRoomInfo.scoreHigh = (int)tableInfo["maxpoint"];
        curRoomInfo.roundSpeed = (int)tableInfo["roundSpeed"];
        curRoomInfo.sceneID = (int)tableInfo["sceneid"];
        // Only the value 1 enables items; any other integer disables them.
        curRoomInfo.itemEnable = (int)tableInfo["itemOnOff"] == 1 ? true : false;
        curRoomInfo.name = (string)tableInfo["name"];
        curRoomInfo.password = (string)tableInfo["password"];

        List<object> entries = (List<object>)tableInfo["seats"];
        // Each boxed seat value is unboxed as int; an element of any other type throws.
        foreach(int pos in entries)
        {
            roomSeats.Add(pos);
        }
        
        entries = (List<object>)tableInfo["players"];
        foreach (object info in entries)
        {
            Dictionary<string, object> playerInfo = (Dictionary<string, object>)info;
            roomPlayerData playerData = new roomPlayerData();
            playerData.id = (int)playerInfo["id"];
            playerData.DBID = (ulong)playerInfo["dbid"];
            playerData.name = (string)playerInfo["name"];
            playerData.tankID = (int)playerInfo["tankID"];
            playerData.camp = (int)playerInfo["camp"];
            // isReady must be boxed as a byte, and only 1 counts as ready.
            playerData.isReady = (byte)playerInfo["isReady"] == 1 ? true : false;
            playerData.state = (int)playerInfo["state"];
            playerData.score = (int)playerInfo["point"];
            roomPlayerList.Add(playerData);
        }

        entries = (List<object>)tableInfo["inviteplayers"];
        foreach (object info in entries)
        {
            Dictionary<string, object> invitePlayerInfo = (Dictionary<string, object>)info;
            roomInviteInfo roomInvite = new roomInviteInfo();
            roomInvite.id = (int)invitePlayerInfo["id"];
            roomInvite.seatPos = (int)invitePlayerInfo["pos"];
            roomInvite.inviteTime = (uint)invitePlayerInfo["time"];
            // The invite dbid arrives boxed as long, so it is unboxed as long before converting to
            // ulong.
            roomInvite.playerDBID = (ulong)(long)invitePlayerInfo["dbid"];
            inviteSeatInfo.Add(roomInvite);
        }
        // After parsing, chat item use follows the room flag, an active hall panel is refreshed
        // directly, and other listeners get eventRefreshTableInfo.
        ChatManager.instance.setItemUseEnable(curRoomInfo.itemEnable);
        HallPanelCtrl hall = UIManager.instance.getPanelInBase<HallPanelCtrl>();
        if(hall != null && hall.gameObject.activeInHierarchy)
        {
            hall.onUpdateTableInfo();
        }
        Event.fireOut("eventRefreshTableInfo");
    }

    public bool playerInRoom(ulong playerID)
    {
        // A player counts as in the room when seated or invited, matched by database id.
        bool isSeated = roomPlayerList.Exists(player => { 
            return player.DBID == playerID;
        });
        bool isInvited = inviteSeatInfo.Exists(invite =>
        {
            return invite.playerDBID == playerID;
        });
        return  isSeated || isInvited;
    }

    public void getTankID(out int tankid, out int camp)
    {
        int entID = KBEngineApp.app.entity_id;
        foreach(roomPlayerData data in roomPlayerList)
        {
            if(data.id == entID)
            {
                tankid = data.tankID;
                camp = data.camp;
                return;
            }
        }
        // When the player's entity is not among the seated players, tank 1 and camp 0 are
        // returned.
        tankid = 1;
        camp = 0;
    }

    public roomPlayerData getRoomPlayerData(int id)
    {
        return roomPlayerList.Find(a => a.id == id);
    }

    public int getPlayerIDByDBID(ulong dbid)
    {
        roomPlayerData data = roomPlayerList.Find(a => a.DBID == dbid);
        return data.id;
    }

    public string getNameColor(ulong dbid, uint sendID)
    {
        // The player's own messages get a fixed color before any watcher or camp checks.
        if (ChatManager.instance.isSelf(dbid))
            return "<color=#8CD8FF>{0}</color>";
        bool isSenderWatcher = false;
        if (sendID > 0)
        {
            // Scans all entities for one flagged isWatchC == 1 whose id equals sendID. A sendID of
            // 0 skips the scan.
            foreach (Entity entity in KBEngineApp.app.entities.Values)
            {
                bool isWatcher = ((uint)entity.getDefinedProperty("isWatchC") == 1)  ? true : false;
                if (isWatcher && entity.id == sendID)
                {
                    isSenderWatcher = true;
                    break;
                }
            }
        }
        // Watcher rules come first. If either the viewer or the sender is a watcher, matching
        // watcher status gives the first color and a mismatch gives the second.
        if (RoomManager.instance.IsWatcher || isSenderWatcher)
        {
            if(RoomManager.instance.IsWatcher == isSenderWatcher)
            {
                return "<color=#AEFF46>{0}</color>";
            }
            else
            {
                return "<color=#F85151>{0}</color>";
            }
        }
        // Between two players, comparing the sender's camp with the viewer's camp picks the color.
        if (checkIsMyCamp(dbid))
            return "<color=#AEFF46>{0}</color>";
        return "<color=#F85151>{0}</color>";
    }

    public int getState(ulong dbid)
    {
        if (roomPlayerList == null) return -1;
        var person = roomPlayerList.FirstOrDefault(a => a.DBID == dbid);
        return person.state;
    }

    private int getCamp(ulong dbid)
    {
        if (roomPlayerList == null) return -1;
        var person = roomPlayerList.FirstOrDefault(a => a.DBID == dbid);
        return person.camp;
    }

    public bool checkIsMyCamp(ulong dbid)
    {
        if (roomPlayerList == null) return false;
        // Both camps are looked up by dbid in the seated players list, the viewer's through
        // ChatManager's playerDBID.
        return (getCamp(dbid) == getCamp(ChatManager.instance.playerDBID));
    }

    //邀请的好友不能是已经在队伍里的人和已经被邀请的人
    public bool enableInvite(ulong friendDBID)
    {
        if (roomPlayerList != null && roomPlayerList.Any(a => (a.DBID == friendDBID)))
            return false;
        // Invites whose inviteTime is 0 do not block a new invite.
        if (inviteSeatInfo != null && inviteSeatInfo.Any(a => (a.playerDBID == friendDBID) && (a.inviteTime != 0)))
            return false;
        return true;
    }

    public void reconnectSucceed()
    {
        Event.fireIn("reloginHall");
    }
    
    public bool hasTeammate()
    {
        if(roomPlayerList == null || roomPlayerList.Count == 0) return false;
        int myCamp = getCamp(ChatManager.instance.playerDBID);
        int sameCampCount = roomPlayerList.Count(a => a.camp == myCamp);
        // The count includes the player, so more than one means at least one teammate.
        return (sameCampCount > 1);
    }

    public bool isMyRoom()
    {
        if (KBEngineApp.app == null)
            return false;
        // Ownership compares the room's owner entity id with the local entity id.
        return (curRoomInfo.ownerID == KBEngineApp.app.entity_id);
    }
}
