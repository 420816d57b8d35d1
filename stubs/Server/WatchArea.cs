// Stands in for the game server's watchers of a battle: a player at a table in battle watches it from a
// tank entity of his own (isWatchC 1) that is in no camp and plays no turn; the craters so far, replayed
// for him, and the number of watchers.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tank = Server.BattleArea.Tank;
using Battle = Server.BattleArea.Battle;

namespace Server
{
    public class WatchArea : Area
    {
        /// <summary>Each battle's craters, as onBulletInfos lists them: "skill:x:y:z:dx:dy:dz:power".</summary>
        public readonly Dictionary<Battle, List<string>> craters = new Dictionary<Battle, List<string>>();
        readonly Dictionary<Battle, string> maps = new Dictionary<Battle, string>();

        /// <summary>From BattleArea.Begin: the battle's map (ScenesTable resourceAddr).</summary>
        internal void Begun(Battle b, string map)
        {
            maps[b] = map;
        }

        public void watchBattle(Account a)
        {
            Table table = server.Area<RoomArea>().TableOf(a.id);
            Tank any = server.entities.Values.OfType<Tank>().FirstOrDefault(t => table != null && t.battle.table == table && !t.battle.over);
            if (any == null)
                return;
            Battle b = any.battle;
            Tank w = new Tank { battle = b, account = a };
            w.props["nameC"] = a.props["name"];
            w.props["playerScore"] = (uint)(int)a.props["score"];
            w.props["tankIDC"] = any.props["tankIDC"];      // the client preloads the skills of every entity's tank
            w.props["camp"] = (byte)0;
            w.props["isCellAI"] = 0u;
            w.props["isWatchC"] = 1u;
            w.props["isInTurn"] = (byte)0;
            w.props["wind"] = any.props["wind"];
            w.props["userconfig"] = a.props["userconfig"];
            server.Add(w);
            server.GiveClientTo(a.client, w);
            foreach (Tank t in b.tanks)
                server.Show(a.client, t);
            // The client counts down every entity it sees, its own watcher entity too, before it starts.
            w.Call("onIntoRoom", maps[b], b.tanks.Count + 1, table.roundSpeed == 1 ? 20 : 30);
            if (b.practice)
                w.Call("onIsAiRoom");
            Count(b);
        }

        /// <summary>The watcher's client has made the tanks: the craters so far.</summary>
        public void requestWatchInfo(Tank w)
        {
            w.Call("onBulletInfos", craters.TryGetValue(w.battle, out List<string> list) ? string.Join("&", list) : "");
        }

        /// <summary>From BattleArea.bulletDestroy.</summary>
        internal void Crater(Battle b, uint skillID, V3 pos, V3 dir, float power)
        {
            if (!craters.ContainsKey(b))
                craters[b] = new List<string>();
            craters[b].Add(string.Join(":", new object[] { skillID, pos.x, pos.y, pos.z, dir.x, dir.y, dir.z, power }
                .Select(v => System.Convert.ToString(v, CultureInfo.InvariantCulture))));
        }

        /// <summary>From BattleArea.exitGame: a watcher leaves for the hall, and sees the battle's tanks no more;
        /// false for a player.</summary>
        internal bool Leave(Tank w)
        {
            if ((uint)w.props["isWatchC"] != 1)
                return false;
            w.Call("onExitGame", (uint)w.id);
            w.left = true;
            foreach (Tank t in w.battle.tanks)
                server.Hide(w.account.client, t);
            server.GiveBack(w.account);
            server.Remove(w);
            Count(w.battle);
            return true;
        }

        /// <summary>Every client of the battle, players and watchers, is told how many watch.</summary>
        void Count(Battle b)
        {
            List<Tank> seen = server.entities.Values.OfType<Tank>().Where(x => x.battle == b && x.account != null && !x.left).ToList();
            uint watchers = (uint)seen.Count(x => (uint)x.props["isWatchC"] == 1);
            foreach (Tank x in seen)
                x.Call("onWatchersChange", watchers);
        }
    }
}
