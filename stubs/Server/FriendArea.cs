// Stands in for the game server's friends: requests and friendships (kept in the accounts' data),
// the friend list with state and score, the notices to online friends, and invitations to a room.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    public class FriendArea : Area
    {
        /// <summary>The onMsgTips message (Msg.N) for a code that is no player's.</summary>
        public const uint MsgNoSuchPlayer = 6;
        // The client's playerState: offline, in the hall, at a table, in a battle (the simplest states: a
        // watcher is at his table).
        const uint Offline = 0, Online = 1, InRoom = 2, InBattle = 3;

        public override void onLogin(Account a, bool created)
        {
            SendList(a);
            StateChanged(a);
        }

        /// <summary>Out of a battle (or a watch): his friends learn where he is now.</summary>
        public override void onBack(Account a)
        {
            StateChanged(a);
        }

        public override void onLogout(Account a)
        {
            Notify(a, "onNotifyFriendOnOff", a.dbid, Offline);
        }

        /// <summary>A request to the player with this id: the shown id the player typed (trans 1) or the database
        /// id of a battle's result row (trans 0), one number here.</summary>
        public void addFriend(Entity e, ulong friendID, uint trans)
        {
            Account a = e.account;
            Account to = server.accounts.Values.FirstOrDefault(x => x.dbid == friendID);
            if (to == null)
            {
                Send(a, "onMsgTips", MsgNoSuchPlayer);
                return;
            }
            if (to == a || Friends(to).Contains(a.dbid))
                return;
            Requests(to)[a.dbid.ToString()] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            SendList(to);
        }

        /// <summary>isAgree 1 makes the two friends; either way the request is gone.</summary>
        public void replyAddFriend(Entity e, ulong friendID, uint isAgree)
        {
            Account a = e.account;
            if (!Requests(a).Remove(friendID.ToString()))
                return;
            Account from = server.accounts.Values.FirstOrDefault(x => x.dbid == friendID);
            if (isAgree == 1 && from != null && !Friends(a).Contains(from.dbid))
            {
                Friends(a).Add(from.dbid);
                Friends(from).Add(a.dbid);
                SendList(from);
            }
            SendList(a);
        }

        public void delFriend(Entity e, ulong friendID)
        {
            Account a = e.account;
            Friends(a).Remove(friendID);
            SendList(a);
            Account other = server.accounts.Values.FirstOrDefault(x => x.dbid == friendID);
            if (other != null && Friends(other).Remove(a.dbid))
                SendList(other);
        }

        /// <summary>Invites an online friend who is at no table to the inviter's table: he holds an open seat,
        /// shown as waiting, until he answers.</summary>
        public void inviteFriendJoin(Entity e, ulong playerID)
        {
            Account a = e.account;
            RoomArea rooms = server.Area<RoomArea>();
            Table t = rooms.TableOf(a.id);
            Account to = server.accounts.Values.FirstOrDefault(x => x.dbid == playerID && x.client != null);
            if (t == null || to == null || !Friends(a).Contains(playerID) || rooms.TableOf(to.id) != null || !t.seats.Contains(Table.Open))
                return;
            int pos = t.seats.IndexOf(Table.Open);
            t.seats[pos] = Table.Waiting;
            t.invites.Add(new Dictionary<string, object> { { "id", to.id }, { "pos", pos },
                { "time", (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, { "dbid", (long)to.dbid } });
            rooms.Refresh(t);
            Send(to, "onInvitePlayer", a.dbid, (uint)t.id);
        }

        /// <summary>The invited friend's answer: the waiting seat opens again, and on reply 1 he sits down in it.</summary>
        public void replyInviteFriendJoin(Entity e, ulong playerID, uint roomID, int reply)
        {
            Account a = e.account;
            RoomArea rooms = server.Area<RoomArea>();
            if (!rooms.tables.TryGetValue((int)roomID, out Table t))
                return;
            Dictionary<string, object> invite = t.invites.FirstOrDefault(i => (long)i["dbid"] == (long)a.dbid);
            if (invite == null)
                return;
            t.invites.Remove(invite);
            t.seats[(int)invite["pos"]] = Table.Open;
            if (reply == 1)
                rooms.joinTable(a, t.id, t.password);
            else
                rooms.Refresh(t);
        }

        /// <summary>From RoomArea and BattleArea: the player sat at a table or left it, or went into a battle (and
        /// out of it, onBack).</summary>
        internal void StateChanged(Account a)
        {
            Notify(a, "onNotifyFriendOnOff", a.dbid, State(a));
        }

        uint State(Account a)
        {
            if (a.client == null)
                return Offline;
            if (a.client.controlled is BattleArea.Tank t && t.battle.tanks.Contains(t))
                return InBattle;
            return server.Area<RoomArea>().TableOf(a.id) != null ? InRoom : Online;
        }

        /// <summary>The friend list (requests first) and the friends' online state and score.</summary>
        void SendList(Account a)
        {
            var values = new List<object>();
            foreach (KeyValuePair<string, object> r in Requests(a))
                values.Add(Row(ulong.Parse(r.Key), 1u, (uint)r.Value));
            foreach (ulong id in Friends(a))
                values.Add(Row(id, 0u, 0u));
            Send(a, "onFriendInfoList", new Dictionary<string, object> { { "values", values } });
            if (Friends(a).Count == 0)
                return;
            JsonData states = new JsonData();
            foreach (Account f in Friends(a).Cast<ulong>().Select(ById))
            {
                JsonData s = new JsonData();
                s["state"] = (int)State(f);
                s["score"] = (int)f.props["score"];
                states[f.dbid.ToString()] = s;
            }
            Send(a, "onFriendOnlineScoreState", states.ToJson());
        }

        Dictionary<string, object> Row(ulong id, uint isApply, uint applyTime)
        {
            // The client reads the id as uint.
            return new Dictionary<string, object> { { "friendID", (uint)id }, { "isApply", isApply },
                { "applyTime", applyTime }, { "friendName", (string)ById(id).props["name"] } };
        }

        /// <summary>Tells the account's online friends his new score.</summary>
        internal void ScoreChanged(Account a)
        {
            Notify(a, "onNotifyFriendScore", a.dbid, (int)a.props["score"]);
        }

        /// <summary>Calls a client method on the account's online friends.</summary>
        void Notify(Account a, string method, params object[] args)
        {
            foreach (ulong id in Friends(a))
                Send(ById(id), method, args);
        }

        Account ById(ulong dbid) { return server.accounts.Values.First(x => x.dbid == dbid); }

        /// <summary>Calls a client method of the entity the account's client plays as (its Player, or its Tank in battle).</summary>
        static void Send(Account a, string method, params object[] args)
        {
            if (a.client != null && a.client.controlled != null)
                a.client.controlled.Call(method, args);
        }

        /// <summary>The friends' database ids.</summary>
        static List<object> Friends(Account a)
        {
            if (!a.data.ContainsKey("friends"))
                a.data["friends"] = new List<object>();
            return (List<object>)a.data["friends"];
        }

        /// <summary>Requests to this player: the asker's database id to the time asked (uint seconds).</summary>
        static Dictionary<string, object> Requests(Account a)
        {
            if (!a.data.ContainsKey("requests"))
                a.data["requests"] = new Dictionary<string, object>();
            return (Dictionary<string, object>)a.data["requests"];
        }
    }
}
