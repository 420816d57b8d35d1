// Stands in for the game server's skills, items and weather in a battle (the cell side of the Tank
// entities): the states a skill gives a tank, the items used from the pack, and the fire and wind pillars
// a shot releases.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using Tank = Server.BattleArea.Tank;
using Battle = Server.BattleArea.Battle;

namespace Server
{
    public class SkillArea : Area
    {
        // Rules the client leaves open, kept simple: a state lasts until the turn ends; a battle has at
        // most one pillar of each kind, which stands for the turn it was raised in and the next one; the
        // wind pillar first throws bullets the way the wind blows, the other way in its second turn.
        // Snow and fog are the tanks' enableSnow / enableFog properties; the stand-in never sets them.
        const uint Fire = 1, Wind = 2, Done = 0, Refused = 1;
        const int PillarTurns = 2;

        class Pillar { public V3 pos; public int turnsLeft; public bool forward; }

        readonly Dictionary<Tank, List<uint>> states = new Dictionary<Tank, List<uint>>();
        readonly Dictionary<Battle, Dictionary<uint, Pillar>> pillars = new Dictionary<Battle, Dictionary<uint, Pillar>>();

        /// <summary>A skill that only adds states (SkillDataBaseTable status), or a bullet in a fire pillar.</summary>
        public void skillStateTrigger(Tank t, uint skillID)
        {
            JsonData skill = Row("SkillDataBaseTable", "skillID", skillID);
            if (skill == null || !skill.Keys.Contains("status") || t.dead)
                return;
            if (!states.ContainsKey(t))
                states[t] = new List<uint>();
            foreach (JsonData s in skill["status"])
            {
                uint stateID = (uint)(int)s;
                states[t].Add(stateID);
                t.CallAll("onAddState", (uint)t.id, stateID);
            }
        }

        /// <summary>An item of the pack (slot "1".."4"), its skill already fired by the client; refused
        /// in a room with items switched off.</summary>
        public void useItem(Tank t, string itemPos)
        {
            Account a = t.account;
            Dictionary<string, Dictionary<string, int>> pack = JsonMapper.ToObject<Dictionary<string, Dictionary<string, int>>>((string)a.props["package"]);
            if (t.battle.table.itemOnOff != 1 || !pack.Remove(itemPos))
            {
                t.Call("onUseItemRst", itemPos, (int)Refused);
                return;
            }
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

        /// <summary>From BattleArea as a new turn begins: the states go, the pillars age.</summary>
        internal void NewTurn(Battle b)
        {
            foreach (Tank t in b.tanks.Where(x => states.ContainsKey(x)))
            {
                foreach (uint stateID in states[t])
                    t.CallAll("onRemoveState", (uint)t.id, stateID);
                states.Remove(t);
            }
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

        JsonData Row(string table, string key, uint id)
        {
            foreach (JsonData row in JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.assets, "datas.ab", "Art", "datas", table + ".txt"))))
                if ((int)row[key] == id)
                    return row;
            return null;
        }
    }
}
