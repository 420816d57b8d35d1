// Stands in for the game server's battles (the cell side of the Tank entities): the tanks and their
// properties, loading, the introduction, turns, the relays between the clients, damage, death, the AI tank
// of a practice room, the result with its score, exp and gold, and the way back to the hall.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    public class BattleArea : Area
    {
        public class Battle
        {
            public readonly List<Tank> tanks = new List<Tank>();
            public bool practice, over;
            public int turn = -1, turns, introduced;
            /// <summary>The nextTurn calls so far: the latest one's delay counts.</summary>
            public int turnEnds;
            public readonly Random random = new Random();
            public Table table;
        }

        public class Tank : Entity
        {
            public Battle battle;
            public bool loaded, dead, left;
            /// <summary>The items it used from its pack (SkillArea.useItem), for the daily tasks.</summary>
            public readonly List<int> items = new List<int>();
            public bool ai { get { return account == null; } }
            public Tank() { className = "Tank"; world = true; }
        }

        // Rules the client leaves open, kept simple: turns go round the tanks in the order they joined; the AI
        // tank of a practice room drives the player's own tank model and on its turn moves towards its target for
        // a second (as far as its move budget lets the client move it), then fires; a hit takes the skill's
        // whole hurtParam[0]; the wind is new each turn, within ±2.5 (the client's gauge); a turn lasts 20 s in
        // a fast room, 30 s in a slow one; a random tank (tankID 0) is any of TankDataInfoTable's; a win gives
        // 10 score, 20 exp and 100 gold, a loss takes 10 score and gives 10 exp and 50 gold; a battle has snow
        // one time in two, and fog one time in two, drawn as its first turn starts (its snow amount is 1 or 0).
        const float AiMoveSeconds = 1f, MaxWind = 2.5f;
        const int ForbidMove = 1, LockGunAngle = 4;          // EnumStateElement
        const int WinScore = 10, WinExp = 20, WinGold = 100, LoseScore = -10, LoseExp = 10, LoseGold = 50;

        /// <summary>The table's battle (RoomArea.BeginBattle): a tank for each player in his camp; a practice
        /// battle adds the AI tank in camp 2.</summary>
        public void Begin(Table table)
        {
            Battle b = new Battle { practice = table.ai, table = table };
            List<JsonData> tankRows = Rows("TankDataInfoTable").ToList();
            foreach (Member m in table.players.Values)
                b.tanks.Add(NewTank(b, m.account, (byte)m.camp, m.tankID != 0 ? (uint)m.tankID : (uint)(int)tankRows[b.random.Next(tankRows.Count)]["tankID"]));
            if (b.practice)
                b.tanks.Add(NewTank(b, null, 2, (uint)b.tanks[0].props["tankIDC"]));
            foreach (Tank t in b.tanks)
                server.Add(t);
            foreach (Tank t in Humans(b))
            {
                server.GiveClientTo(t.account.client, t);
                foreach (Tank other in b.tanks)
                    server.Show(t.account.client, other);
                server.Area<FriendArea>().StateChanged(t.account);
            }
            foreach (Tank t in b.tanks)
                t.CallAll("onTankAttributeList", (uint)t.id, Attributes((uint)t.props["tankIDC"]));
            List<JsonData> scenes = Rows("ScenesTable").ToList();
            JsonData scene = table.sceneid == 0 ? scenes[b.random.Next(scenes.Count)] : scenes.First(r => (int)r["sceneID"] == table.sceneid);
            server.Area<WatchArea>().Begun(b, (string)scene["resourceAddr"]);
            foreach (Tank t in Humans(b))
            {
                t.Call("onIntoRoom", (string)scene["resourceAddr"], b.tanks.Count, table.roundSpeed == 1 ? 20 : 30);
                if (b.practice)
                    t.Call("onIsAiRoom");
            }
        }

        Tank NewTank(Battle b, Account a, byte camp, uint tankID)
        {
            JsonData row = Rows("TankDataInfoTable").First(r => (int)r["tankID"] == tankID);
            int order = b.tanks.Count(t => (byte)t.props["camp"] == camp);
            Tank tank = new Tank { battle = b, account = a };
            tank.props["nameC"] = a == null ? (string)row["name"] : (string)a.props["name"];
            tank.props["playerScore"] = a == null ? 0u : (uint)(int)a.props["score"];
            tank.props["tankIDC"] = tankID;
            tank.props["camp"] = camp;
            tank.props["isCellAI"] = a == null ? 1u : 0u;
            tank.props["isWatchC"] = 0u;
            tank.props["isInTurn"] = (byte)0;
            tank.props["hp"] = tank.props["maxHP"] = (float)(int)row["hp"];
            tank.props["spawnSide"] = camp - 1;
            tank.props["spawnOrder"] = order;
            tank.props["spawnSeed"] = 0;
            tank.props["wind"] = 0f;
            // The client reads its user config through KBEngineApp.player(), the tank by then (the hall's panels
            // as they close).
            if (a != null)
                tank.props["userconfig"] = a.props["userconfig"];
            return tank;
        }

        /// <summary>Indexed as KBEngine.EnumTankAttribute (0 unused); moving costs one a unit.</summary>
        List<object> Attributes(uint tankID)
        {
            JsonData row = Rows("TankDataInfoTable").First(r => (int)r["tankID"] == tankID);
            return new List<object> { 0f, Number(row["moveDist"]), 1f, Number(row["minGunAngle"]), Number(row["maxGunAngle"]), Number(row["maxObscaleAngle"]) };
        }

        static IEnumerable<Tank> Humans(Battle b) { return b.tanks.Where(t => !t.ai && !t.left); }

        public void sceneHaveLoaded(Tank t)
        {
            if (!t.battle.tanks.Contains(t))     // a watcher (WatchArea)
                return;
            t.loaded = true;
            if (Humans(t.battle).Any(x => !x.loaded))
                return;
            List<object> ids = t.battle.tanks.Select(x => (object)x.id).ToList();
            foreach (Tank h in Humans(t.battle))
            {
                h.Call("onGameStart");
                h.Call("onIntroduce", ids);
            }
        }

        /// <summary>Each client ends the introduction of every tank; the first turn starts after the last, in the
        /// battle's weather.</summary>
        public void introduceEnd(Tank t)
        {
            Battle b = t.battle;
            if (++b.introduced != Humans(b).Count() * b.tanks.Count)
                return;
            bool snow = b.random.Next(2) == 1, fog = b.random.Next(2) == 1;
            Console.WriteLine("server: the battle of table " + b.table.id + ": " + (snow ? "snow" : "no snow") + ", " + (fog ? "fog" : "no fog"));
            foreach (Tank x in b.tanks)
            {
                x.Set("snow", snow ? 1f : 0f);
                x.Set("enableSnow", (byte)(snow ? 1 : 0));
                x.Set("enableFog", (byte)(fog ? 1 : 0));
            }
            NextTurn(b);
        }

        void NextTurn(Battle b)
        {
            if (b.over)
                return;
            if (b.turn >= 0)
                b.tanks[b.turn].Set("isInTurn", (byte)0);
            do b.turn = (b.turn + 1) % b.tanks.Count; while (b.tanks[b.turn].dead);
            int turns = ++b.turns;
            Tank t = b.tanks[b.turn];
            float wind = (float)Math.Round((b.random.NextDouble() * 2 - 1) * MaxWind, 1);
            foreach (Tank x in b.tanks)
                x.Set("wind", wind);
            server.Area<SkillArea>().NewTurn(b);
            t.Set("isInTurn", (byte)1);
            if (!t.ai)
                return;
            // The client that drives the AI tank moves it (forward is to the left) and reports where it is. The AI
            // keeps to its states as a player's client does: held in place by one that forbids moving; and as that
            // client aims as it fires, a state that locks the gun keeps it from firing: it passes the turn.
            SkillArea skills = server.Area<SkillArea>();
            bool move = !skills.Holds(t, ForbidMove), fire = !skills.Holds(t, LockGunAngle);
            Tank target = b.tanks.First(x => !x.ai && !x.dead);
            if (move)
                t.CallAll("onAiMoveStart", (byte)(target.position.x < t.position.x ? 1 : 0), t.position);
            server.AddTimer(AiMoveSeconds, () =>
            {
                if (b.over || b.turns != turns)
                    return;
                if (move)
                    t.CallAll("onAiMoveStop");
                if (!fire)
                {
                    NextTurn(b);
                    return;
                }
                // That client aims too: it turns to the target and solves the power (onFire's own values are unused).
                uint mainGun = (uint)(int)Rows("TankDataInfoTable").First(r => (int)r["tankID"] == (uint)t.props["tankIDC"])["mainGun"];
                t.CallAll("onFire", t.id, mainGun, t.position, t.direction, 0f, 0u);
            });
        }

        /// <summary>The AI tank's position, from the client that drives it.</summary>
        public void refreshPos(Tank t, V3 pos, V3 dir)
        {
            t.position = pos;
            t.direction = dir;
        }

        public void aiFireNotice(Tank t, int playerID, uint skillID, V3 pos, V2 dir, float power, uint ssid)
        {
            t.CallAll("onAiFireNotice", playerID, skillID, pos, dir, power, ssid);
        }

        /// <summary>The tank's client ends its turn: the next turn starts after the delay (for its shot's last
        /// effects), unless the turn has changed meanwhile; a later call of the turn sets the delay anew (the
        /// end of a double shot's first shot gives the time its second needs).</summary>
        public void nextTurn(Tank t, int playerID, float delay)
        {
            Battle b = t.battle;
            if (b.turn < 0 || b.tanks[b.turn] != t)
                return;
            int turns = b.turns, call = ++b.turnEnds;
            server.AddTimer(delay, () =>
            {
                if (b.turns == turns && b.turnEnds == call)
                    NextTurn(b);
            });
        }

        /// <summary>The turn's control is the client's; nothing to do here.</summary>
        public void turnControlStart(Tank t) { }

        /// <summary>Turns go round in order, so the delay of the distance moved is not used.</summary>
        public void addDelayValue(Tank t, float value) { }

        public void moveStart(Tank t) { Others(t, "onMoveStart"); }
        public void moveForbid(Tank t) { Others(t, "onMoveForbid"); }
        public void moveStop(Tank t) { Others(t, "onMoveStop"); }
        public void dropBegin(Tank t, V3 pos, float dist) { Others(t, "onDropBegin", t.id, pos, dist); }
        public void dropEnd(Tank t, V3 pos, float dist) { Others(t, "onDropEnd", t.id, pos, dist); }
        public void playAnim(Tank t, string animName) { Others(t, "onPlayAnim", animName); }
        public void tankFireStart(Tank t) { Others(t, "onTankFireStart"); }

        public void tankFire(Tank t, int playerID, uint skillID, V3 pos, V3 dir, float power, ulong ssid)
        {
            Others(t, "onTankFire", playerID, skillID, pos, dir, power, ssid);
        }

        /// <summary>From the shooter's client (or the AI's): every client cuts the crater and plays the explosion.</summary>
        public void bulletDestroy(Tank t, uint skillID, ulong ssid, V3 pos, V3 dir, float power)
        {
            t.CallAll("onBulletDestroy", t.id, skillID, ssid, pos, dir, power);
            server.Area<WatchArea>().Crater(t.battle, skillID, pos, dir, power);
        }

        /// <summary>From the shooter's client: the tanks in the explosion's range, with their distances.</summary>
        public void calHurt(Tank t, int attackPlayerID, uint skillID, List<object> hurtLengthList, List<object> sufferList)
        {
            foreach (object id in sufferList)
            {
                Tank v = t.battle.tanks.FirstOrDefault(x => x.id == Convert.ToInt32(id));
                if (v != null && !v.dead && Hurt(v, (uint)attackPlayerID, skillID))
                    server.Area<SkillArea>().Hurt(v, skillID);
            }
        }

        /// <summary>The skill's hurt to a live tank; false if it dies of it.</summary>
        internal bool Hurt(Tank v, uint attackerID, uint skillID)
        {
            int hurt = (int)Row("SkillDataBaseTable", "skillID", skillID)["hurtParam"][0];
            float hp = Math.Max(0f, (float)v.props["hp"] - hurt);
            v.Set("hp", hp);
            v.CallAll("onSubHp", v.id, (byte)1, hp);
            v.CallAll("onRefresHurtFlutter", (byte)1, hurt, (byte)0, attackerID, (uint)v.id);
            if (hp <= 0)
                Die(v);
            return hp > 0;
        }

        /// <summary>A fall to death, from the tank's own client.</summary>
        public void die(Tank t) { Die(t); }

        public void giveUp(Tank t) { Die(t); }

        void Die(Tank t)
        {
            Battle b = t.battle;
            if (t.dead || b.over)
                return;
            t.dead = true;
            t.CallAll("onDie", t.id);
            List<byte> camps = b.tanks.Where(x => !x.dead).Select(x => (byte)x.props["camp"]).Distinct().ToList();
            if (camps.Count <= 1)
                End(b, camps.Count == 1 ? camps[0] : (byte)0);
            else if (b.turn >= 0 && b.tanks[b.turn] == t)
                NextTurn(b);
        }

        void End(Battle b, byte winner)
        {
            b.over = true;
            List<object> result = new List<object>();
            foreach (Tank t in b.tanks)
            {
                bool win = (byte)t.props["camp"] == winner;
                int deltaScore = win ? WinScore : LoseScore, deltaExp = win ? WinExp : LoseExp, deltaCoins = win ? WinGold : LoseGold;
                int score = (int)(uint)t.props["playerScore"];
                if (t.account != null)
                {
                    Account a = t.account;
                    score = Math.Max(0, (int)a.props["score"] + deltaScore);
                    deltaScore = score - (int)a.props["score"];
                    a.props["score"] = score;
                    server.Area<FriendArea>().ScoreChanged(a);
                    a.props["exp"] = (uint)a.props["exp"] + (uint)deltaExp;
                    a.props["money"] = (ulong)a.props["money"] + (ulong)deltaCoins;
                    server.Area<HallArea>().BattleEnded(a, win, (uint)t.props["tankIDC"], t.items);
                }
                result.Add(new Dictionary<string, object> {
                    { "isWin", win ? 1 : -1 }, { "tankID", (int)(uint)t.props["tankIDC"] }, { "name", t.props["nameC"] },
                    { "score", score }, { "deltaScore", deltaScore }, { "deltaExp", deltaExp }, { "deltaCoins", deltaCoins },
                    { "dbID", t.account == null ? 0UL : t.account.dbid } });
            }
            foreach (Tank t in Humans(b))
                t.Call("onBalanceResult", (byte)((byte)t.props["camp"] == winner ? 1 : 0), result);
        }

        /// <summary>The player leaves the battle for the hall: after the result (before it, leaving loses). The
        /// last one out hands the table back to its room.</summary>
        public void exitGame(Tank t)
        {
            Battle b = t.battle;
            if (t.left || server.Area<WatchArea>().Leave(t))
                return;
            Die(t);
            t.Call("onExitGame", (uint)t.id);
            t.left = true;
            server.GiveBack(t.account);
            if (Humans(b).Any())
                return;
            foreach (Tank x in b.tanks)
                server.Remove(x);
            server.Area<RoomArea>().EndBattle(b.table);
        }

        /// <summary>Calls a method of the tank on every client but its owner's, which did it already.</summary>
        static void Others(Tank t, string method, params object[] args)
        {
            foreach (Session s in t.viewers)
                if (t.account == null || s != t.account.client)
                    s.Send("call", "id", t.id, "m", method, "a", args);
        }

        static float Number(JsonData v) { return v.IsDouble ? (float)(double)v : (int)v; }
    }
}
