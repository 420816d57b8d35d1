// Stands in for the game server's skills, items and weather in a battle (the cell side of the Tank
// entities): the states a skill gives a tank, the items used from the pack, and the fire and wind pillars
// a shot releases.
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Tank = Server.BattleArea.Tank;
using Battle = Server.BattleArea.Battle;

namespace Server
{
    public class SkillArea : Area
    {
        // Rules the client leaves open, kept simple: an item's state lasts until the end of its tank's turn,
        // any other state (a bullet through a fire pillar, a hit by a skill with states) until the end of its
        // tank's next turn, as it is for the next shot; a battle has at most one pillar of each kind, which
        // stands for the turn it rose in and the two after; the wind pillar first throws bullets the way the
        // wind blows, then turns about each turn. Snow and fog are the tanks' enableSnow / enableFog
        // properties, drawn for each battle (BattleArea).
        const uint Fire = 1, Wind = 2, Done = 0, Refused = 1;
        const int PillarTurns = 3;

        class Pillar { public V3 pos; public int turnsLeft; public bool forward; }
        public class State { public uint id; public int turnsLeft; }

        public readonly Dictionary<Tank, List<State>> states = new Dictionary<Tank, List<State>>();
        /// <summary>The tank whose turn it is, by battle: its turn ends as the next begins.</summary>
        readonly Dictionary<Battle, Tank> inTurn = new Dictionary<Battle, Tank>();
        readonly Dictionary<Battle, Dictionary<uint, Pillar>> pillars = new Dictionary<Battle, Dictionary<uint, Pillar>>();
        /// <summary>The tanks each region has had inside, with the states it gave them while they stay (null: none now).</summary>
        readonly Dictionary<ulong, Dictionary<Tank, List<State>>> regions = new Dictionary<ulong, Dictionary<Tank, List<State>>>();
        /// <summary>The skillStateTrigger words counted: a tank, the skill, the battle's turn (Battle.turns).</summary>
        readonly HashSet<(Tank, uint, int)> told = new HashSet<(Tank, uint, int)>();

        /// <summary>A skill that only adds states (SkillDataBaseTable status), or a bullet in a fire pillar: every
        /// client that sees the bullet tells, so the first word of each tank's skill in a turn counts.</summary>
        public void skillStateTrigger(Tank t, uint skillID)
        {
            if (told.Add((t, skillID, t.battle.turns)))
                AddStates(t, skillID);
        }

        /// <summary>From BattleArea.calHurt: a hit by a skill with states (the laser's frost) gives them to
        /// the tank hit.</summary>
        internal void Hurt(Tank v, uint skillID)
        {
            if ((float)v.props["hp"] > 0)
                AddStates(v, skillID);
        }

        /// <summary>A tank in a region skill's zone (the poison cloud, by its skill serial id): every client that
        /// sees it tells, so the first word of each tank counts. It takes the skill's hurt, and its states until
        /// it leaves (the client tells of a tank still inside as the zone ends too). The seconds the zone has
        /// stood do not change the hurt.</summary>
        public void enterRegion(Tank t, ulong ssid, uint skillID, float elapseTime)
        {
            if (!regions.TryGetValue(ssid, out Dictionary<Tank, List<State>> inside))
                regions[ssid] = inside = new Dictionary<Tank, List<State>>();
            if (t.dead || inside.ContainsKey(t))
                return;
            inside[t] = null;
            // The zone's shooter, as the client makes a serial id (CastSkill.generateSkillSSID): his entity id above bit 48.
            if (server.Area<BattleArea>().Hurt(t, (uint)(ssid >> 48), skillID))
                inside[t] = AddStates(t, skillID);
        }

        public void leaveRegion(Tank t, ulong ssid)
        {
            if (!regions.TryGetValue(ssid, out Dictionary<Tank, List<State>> inside) || !inside.TryGetValue(t, out List<State> held) || held == null)
                return;
            inside[t] = null;
            foreach (State state in held.Where(x => states[t].Remove(x)))
                t.CallAll("onRemoveState", (uint)t.id, state.id);
        }

        /// <summary>The states given, each also in the tank's list.</summary>
        List<State> AddStates(Tank t, uint skillID)
        {
            List<State> added = new List<State>();
            JsonData skill = Row("SkillDataBaseTable", "skillID", skillID);
            if (skill == null || !skill.Keys.Contains("status") || t.dead)
                return added;
            if (!states.ContainsKey(t))
                states[t] = new List<State>();
            bool item = Rows("ItemDataTable").Any(r => (int)r["skillID"] == skillID);
            int turns = (inTurn.TryGetValue(t.battle, out Tank now) && now == t ? 1 : 0) + (item ? 0 : 1);
            foreach (JsonData s in skill["status"])
            {
                State state = new State { id = (uint)(int)s, turnsLeft = System.Math.Max(1, turns) };
                states[t].Add(state);
                added.Add(state);
                t.CallAll("onAddState", (uint)t.id, state.id);
            }
            return added;
        }

        /// <summary>Whether a state the tank holds has the element (StateDataTable element, as EnumStateElement).</summary>
        internal bool Holds(Tank t, int element)
        {
            return states.TryGetValue(t, out List<State> held)
                && held.Any(x => Row("StateDataTable", "stateID", x.id)["element"].Keys.Contains(element.ToString()));
        }

        /// <summary>An item of the pack (slot "1".."4"), its skill already fired by the client; refused
        /// in a room with items switched off.</summary>
        public void useItem(Tank t, string itemPos)
        {
            Account a = t.account;
            Dictionary<string, Dictionary<string, int>> pack = ShopArea.Pack(a);
            if (t.battle.table.itemOnOff != 1 || !pack.ContainsKey(itemPos) || pack[itemPos]["item"] == 0)
            {
                t.Call("onUseItemRst", itemPos, (int)Refused);
                return;
            }
            t.items.Add(pack[itemPos]["item"]);
            // The slot stays, empty (item 0), as the client keeps it: the auto-buy after the battle compares slot by slot.
            pack[itemPos]["item"] = 0;
            a.Set("package", JsonMapper.ToJson(pack));
            t.Call("onUseItemRst", itemPos, (int)Done);
        }

        /// <summary>A shot whose trigger skill is a pillar (WeatherType): it rises where the shot landed.</summary>
        public void generatWeather(Tank t, uint weatherType, V3 pos)
        {
            if (weatherType != Fire && weatherType != Wind)
                return;
            if (!pillars.TryGetValue(t.battle, out Dictionary<uint, Pillar> raised))
                pillars[t.battle] = raised = new Dictionary<uint, Pillar>();
            if (raised.ContainsKey(weatherType))
                return;
            Pillar p = raised[weatherType] = new Pillar { pos = pos, turnsLeft = PillarTurns, forward = (float)t.props["wind"] >= 0 };
            foreach (Tank x in Viewed(t.battle))
                if (weatherType == Fire)
                    x.Call("onGeneratorFire", (byte)1, p.pos);
                else
                    x.Call("onGeneratorWindPillar", (byte)1, p.pos, (byte)(p.forward ? 1 : 0));
        }

        /// <summary>From BattleArea as a new turn begins: the last tank's states age, and the pillars.</summary>
        internal void NewTurn(Battle b)
        {
            if (inTurn.TryGetValue(b, out Tank ended) && states.ContainsKey(ended))
                foreach (State state in states[ended].Where(x => --x.turnsLeft == 0).ToList())
                {
                    states[ended].Remove(state);
                    ended.CallAll("onRemoveState", (uint)ended.id, state.id);
                }
            inTurn[b] = b.tanks[b.turn];
            foreach (Tank w in Viewed(b).Where(x => !b.tanks.Contains(x)))
                w.Set("wind", inTurn[b].props["wind"]);                   // a watcher's own entity shows the wind too
            if (!pillars.TryGetValue(b, out Dictionary<uint, Pillar> raised))
                return;
            foreach (KeyValuePair<uint, Pillar> kv in raised.ToList())
            {
                Pillar p = kv.Value;
                p.forward = !p.forward;
                if (--p.turnsLeft == 0)
                    raised.Remove(kv.Key);
                foreach (Tank x in Viewed(b))
                    if (p.turnsLeft == 0 && kv.Key == Fire)
                        x.Call("onGeneratorFire", (byte)0, p.pos);
                    else if (p.turnsLeft == 0)
                        x.Call("onGeneratorWindPillar", (byte)0, p.pos, (byte)0);
                    else if (kv.Key == Wind)
                        x.Call("onRefreshWindPillarFlyDir", (byte)(p.forward ? 1 : 0));
            }
        }

        /// <summary>Each client's own tank in the battle (watchers' included), to reach every client once.</summary>
        IEnumerable<Tank> Viewed(Battle b)
        {
            return server.entities.Values.OfType<Tank>().Where(x => x.battle == b && x.account != null && !x.left);
        }
    }
}
