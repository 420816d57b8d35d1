// Stands in for the game server's rooms (tables): the list, create, join, search, quick join, seats,
// the owner's settings, tank and camp, ready and leave, and the start and end of a battle.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    /// <summary>A room. The client reads it as onRefreshTableInfo (see RoomArea.Info).</summary>
    public class Table
    {
        public const int Seats = 8, Open = 0, Closed = -1, Waiting = -2;
        public const int StateWait = 1, StateGame = 3;     // the client's roomState

        public int id;
        public string name, password;
        /// <summary>Entity id of the owner.</summary>
        public int ownerID;
        public uint createTime;
        public int state = StateWait;
        public int minpoint, maxpoint;
        /// <summary>0 slow, 1 fast.</summary>
        public int roundSpeed = 1;
        /// <summary>A ScenesTable sceneID; 0 a random map.</summary>
        public int sceneid;
        /// <summary>1 items may be used in the battle, 0 not.</summary>
        public int itemOnOff = 1;
        /// <summary>One entry a seat: a player's entity id, Open, Closed, or Waiting (for an invited friend).</summary>
        public List<int> seats = Enumerable.Repeat(Open, Seats).ToList();
        /// <summary>The players, by entity id, in the order they came in.</summary>
        public Dictionary<int, Member> players = new Dictionary<int, Member>();
        /// <summary>Invited friends holding a Waiting seat: {id (int), pos (int), time (uint), dbid (long)}.</summary>
        public List<Dictionary<string, object>> invites = new List<Dictionary<string, object>>();
        /// <summary>A practice battle of the owner alone against the AI tank.</summary>
        public bool ai;
    }

    public class Member
    {
        public Account account;
        /// <summary>TankDataInfoTable tankID, 0 a random tank; tankDBID the owned tank's, 0 for random.</summary>
        public int tankID;
        public long tankDBID;
        /// <summary>1..8.</summary>
        public int camp;
        public bool ready;
        /// <summary>ENTITY_STATE: 2 in the room view, 5 choosing a tank.</summary>
        public int state = 2;
    }

    public class RoomArea : Area
    {
        public readonly Dictionary<int, Table> tables = new Dictionary<int, Table>();
        int nextTable = 1;

        // onSearchTableRst results: the client waits for the table, asks for the password, or says not found.
        const uint Joined = 0, NeedPwd = 1, NotFound = 2, CannotEnter = 3;

        public override void onNewAccount(Account a)
        {
            // The create panel reads minpoint and maxpoint from it; maxpoint 0 is the top tier.
            a.props["roomconfig"] = "{\"minpoint\":0,\"maxpoint\":0}";
        }

        public override void onLogout(Account a)
        {
            Table t = TableOf(a.id);
            if (t != null)
                Leave(t, a);
        }

        /// <summary>The table of the player with this entity id, or null.</summary>
        public Table TableOf(int playerID)
        {
            return tables.Values.FirstOrDefault(t => t.players.ContainsKey(playerID));
        }

        /// <summary>The table list, newest first: the client shows the first six.</summary>
        public void refreshTableList(Account a)
        {
            List<object> values = tables.Values.OrderByDescending(t => t.createTime).ThenByDescending(t => t.id).Select(t => (object)new Dictionary<string, object> {
                { "id", t.id }, { "name", t.name }, { "state", t.state }, { "playerNum", t.players.Count },
                { "maxPlayerNum", t.seats.Count(s => s != Table.Closed) }, { "needPwd", t.password.Length > 0 ? 1 : 0 },
                { "minpoint", t.minpoint }, { "maxpoint", t.maxpoint }, { "createTime", t.createTime } }).ToList();
            a.Call("onRefreshTableList", new Dictionary<string, object> { { "values", values } });
        }

        /// <summary>The player's table again, if he is at one.</summary>
        public void refreshTableInfo(Account a)
        {
            Table t = TableOf(a.id);
            if (t != null)
                a.Call("onRefreshTableInfo", Info(t));
        }

        public void createTable(Account a, string name, uint scoreLow, uint scoreHigh, string pwd)
        {
            if (TableOf(a.id) != null)
                return;
            Table t = new Table { id = nextTable++, name = name, password = pwd ?? "", ownerID = a.id,
                createTime = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), minpoint = (int)scoreLow, maxpoint = (int)scoreHigh };
            tables[t.id] = t;
            // The next create and quick join start from these.
            a.Set("roomconfig", JsonMapper.ToJson(new Dictionary<string, object> { { "roomname", name }, { "minpoint", t.minpoint }, { "maxpoint", t.maxpoint } }));
            Sit(t, a);
        }

        public void joinTable(Account a, int tableID, string pwd)
        {
            if (!tables.TryGetValue(tableID, out Table t) || !CanEnter(t, a) || t.password != (pwd ?? ""))
            {
                a.Call("onJoinTableFailed");
                return;
            }
            Sit(t, a);
        }

        public void searchTable(Account a, int tableID)
        {
            if (!tables.TryGetValue(tableID, out Table t))
                a.Call("onSearchTableRst", (uint)tableID, NotFound);
            else if (!CanEnter(t, a))
                a.Call("onSearchTableRst", (uint)tableID, CannotEnter);
            else if (t.password.Length > 0)
                a.Call("onSearchTableRst", (uint)tableID, NeedPwd);
            else
            {
                a.Call("onSearchTableRst", (uint)tableID, Joined);
                Sit(t, a);
            }
        }

        /// <summary>The oldest waiting table without a password that takes the player; if none, a new
        /// one of that name open to every score.</summary>
        public void quickJoinTable(Account a, string name)
        {
            if (TableOf(a.id) != null)
                return;
            Table t = tables.Values.OrderBy(x => x.id).FirstOrDefault(x => x.state == Table.StateWait && x.password.Length == 0 && CanEnter(x, a));
            if (t != null)
            {
                Sit(t, a);
                return;
            }
            List<JsonData> tiers = Rows("ScoreDataTable");
            createTable(a, name, (uint)(int)tiers.First()["score"], (uint)(int)tiers.Last()["scoreHigh"], "");
        }

        public void quitTable(Account a)
        {
            Table t = TableOf(a.id);
            if (t != null)
            {
                Leave(t, a);
                server.Area<FriendArea>().StateChanged(a);
            }
        }

        public void operSeat(Account a, int roomID, int pos, bool bOpen)
        {
            Table t = OwnTable(a, roomID);
            if (t == null || pos < 0 || pos >= t.seats.Count || t.seats[pos] != (bOpen ? Table.Closed : Table.Open))
                return;
            t.seats[pos] = bOpen ? Table.Open : Table.Closed;
            Refresh(t);
        }

        public void removeSeatPlayer(Account a, int roomID, int pos, int playerID)
        {
            Table t = OwnTable(a, roomID);
            if (t == null || playerID == a.id || pos < 0 || pos >= t.seats.Count || t.seats[pos] != playerID)
                return;
            Account leaver = t.players[playerID].account;
            Leave(t, leaver);
            server.Area<FriendArea>().StateChanged(leaver);
        }

        public void changeSceneid(Account a, int sceneID)
        {
            Table t = OwnTable(a);
            if (t == null || (sceneID != 0 && !Rows("ScenesTable").Any(r => (int)r["sceneID"] == sceneID)))
                return;
            t.sceneid = sceneID;
            Refresh(t);
        }

        public void changeRoundSpeed(Account a, int speed)
        {
            Table t = OwnTable(a);
            if (t == null || (speed != 0 && speed != 1))
                return;
            t.roundSpeed = speed;
            Refresh(t);
        }

        public void changeItemOnOff(Account a, int useEnable)
        {
            Table t = OwnTable(a);
            if (t == null || (useEnable != 0 && useEnable != 1))
                return;
            t.itemOnOff = useEnable;
            Refresh(t);
        }

        public void changeEnterPoint(Account a, int scoreLow, int scoreHigh)
        {
            Table t = OwnTable(a);
            if (t == null || scoreLow < 0 || scoreLow > scoreHigh)
                return;
            t.minpoint = scoreLow;
            t.maxpoint = scoreHigh;
            Refresh(t);
        }

        public void cancelEnterPwd(Account a)
        {
            Table t = OwnTable(a);
            if (t == null)
                return;
            t.password = "";
            Refresh(t);
        }

        /// <summary>tankID 0 (random) or a tank the player owns, with its tankDBID; camp 1..8.</summary>
        public void changePlayerInfo(Account a, long tankDBID, int tankID, int camp)
        {
            Table t = TableOf(a.id);
            if (t == null || t.state != Table.StateWait || camp < 1 || camp > Table.Seats)
                return;
            if (tankID != 0 && !OwnedTanks(a).Any(x => (ulong)x["tankDBID"] == (ulong)tankDBID && (uint)x["tankID"] == (uint)tankID))
                return;
            Member m = t.players[a.id];
            m.tankID = tankID;
            m.tankDBID = tankID == 0 ? 0 : tankDBID;
            m.camp = camp;
            Refresh(t);
        }

        public void tableStateChange(Account a, int tblState)
        {
            Table t = TableOf(a.id);
            if (t == null || t.players[a.id].state == tblState)
                return;
            t.players[a.id].state = tblState;
            Refresh(t);
        }

        /// <summary>A player readies or not. The owner's ready starts the battle, when every other
        /// player is ready and there are at least two camps (the client's rule for its Start button).</summary>
        public void changeReady(Account a, int isReady)
        {
            Table t = TableOf(a.id);
            if (t == null || t.state != Table.StateWait)
                return;
            if (t.ownerID != a.id)
            {
                t.players[a.id].ready = isReady == 1;
                Refresh(t);
                return;
            }
            if (isReady == 1 && t.players.Count > 1 && t.players.Values.Select(m => m.camp).Distinct().Count() > 1
                && t.players.Values.All(m => m.ready || m.account == a))
            {
                t.players[a.id].ready = true;
                BeginBattle(t);
            }
        }

        /// <summary>The owner alone practises against the AI tank.</summary>
        public void inviteAIPlayerBattle(Account a)
        {
            Table t = TableOf(a.id);
            if (t == null || t.ownerID != a.id || t.players.Count != 1 || t.state != Table.StateWait)
                return;
            t.ai = true;
            BeginBattle(t);
        }

        /// <summary>The table goes into its battle: every player gets onGameReady; the battle area then
        /// makes the tanks and sends Tank.onIntoRoom.</summary>
        public void BeginBattle(Table t)
        {
            t.state = Table.StateGame;
            foreach (Member m in t.players.Values)
                m.account.Call("onGameReady");
            Refresh(t);
            server.Area<BattleArea>().Begin(t);
        }

        /// <summary>The battle is over: the table waits again, nobody ready; the players, back in the
        /// hall, see it through refreshTableInfo.</summary>
        public void EndBattle(Table t)
        {
            t.state = Table.StateWait;
            t.ai = false;
            foreach (Member m in t.players.Values)
            {
                m.ready = false;
                m.state = 2;
            }
            Refresh(t);
        }

        bool CanEnter(Table t, Account a)
        {
            int score = (int)a.props["score"];
            return TableOf(a.id) == null && t.seats.Contains(Table.Open) && t.minpoint <= score && score <= t.maxpoint;
        }

        Table OwnTable(Account a, int roomID = 0)
        {
            Table t = TableOf(a.id);
            return t != null && t.ownerID == a.id && (roomID == 0 || t.id == roomID) ? t : null;
        }

        /// <summary>The first open seat; a new player is in a camp of his own (the seat's number) with a random tank.</summary>
        void Sit(Table t, Account a)
        {
            int pos = t.seats.IndexOf(Table.Open);
            t.seats[pos] = a.id;
            t.players[a.id] = new Member { account = a, camp = pos + 1 };
            Refresh(t);
            server.Area<FriendArea>().StateChanged(a);
        }

        void Leave(Table t, Account a)
        {
            t.seats[t.seats.IndexOf(a.id)] = Table.Open;
            t.players.Remove(a.id);
            a.Call("onQuitTable");
            if (t.players.Count == 0)
            {
                tables.Remove(t.id);
                return;
            }
            // The owner's place goes to the player who came in first after him; an owner is not ready (his ready starts the battle).
            if (t.ownerID == a.id)
            {
                t.ownerID = t.players.Keys.First();
                t.players[t.ownerID].ready = false;
            }
            Refresh(t);
        }

        public void Refresh(Table t)
        {
            Dictionary<string, object> info = Info(t);
            foreach (Member m in t.players.Values)
                m.account.Call("onRefreshTableInfo", info);
        }

        Dictionary<string, object> Info(Table t)
        {
            return new Dictionary<string, object> {
                { "id", t.id }, { "state", t.state }, { "ownerID", t.ownerID }, { "createTime", t.createTime },
                { "needPwd", t.password.Length > 0 ? 1 : 0 }, { "minpoint", t.minpoint }, { "maxpoint", t.maxpoint },
                { "roundSpeed", t.roundSpeed }, { "sceneid", t.sceneid }, { "itemOnOff", t.itemOnOff },
                { "name", t.name }, { "password", t.password }, { "seats", t.seats.Cast<object>().ToList() },
                { "players", t.players.Values.Select(m => (object)new Dictionary<string, object> {
                    { "id", m.account.id }, { "dbid", m.account.dbid }, { "name", (string)m.account.props["name"] },
                    { "tankID", m.tankID }, { "camp", m.camp }, { "isReady", (byte)(m.ready ? 1 : 0) }, { "state", m.state },
                    { "point", (int)m.account.props["score"] } }).ToList() },
                { "inviteplayers", t.invites.Cast<object>().ToList() } };
        }

        /// <summary>The owned tanks as the shop keeps them: {tankDBID (u64), tankID (u32)}.</summary>
        static IEnumerable<Dictionary<string, object>> OwnedTanks(Account a)
        {
            return a.data.TryGetValue("tanks", out object t) ? ((List<object>)t).Cast<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
        }
    }
}
