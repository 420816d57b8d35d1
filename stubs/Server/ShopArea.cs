// Stands in for the game server's shop: tanks, the 4-slot item pack, gold packs bought with diamonds,
// and the auto-buy after a battle; prices from the game's tables.
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    public class ShopArea : Area
    {
        // onPackOperRst(opType, opResult): opType as EnumDataOperType; a result is 0 (done), 1 (a wrong
        // request) or the id of the onMsgTips message that tells why (Msg.2 gold, Msg.3 diamonds, Msg.4 bag full).
        const uint OperBuy = 1, OperChange = 2, Done = 0, Invalid = 1, NoGold = 2, NoCash = 3, PackFull = 4;
        const int Slots = 4;

        public override void onLogin(Account a, bool created)
        {
            SendTanks(a);
        }

        /// <summary>The client keeps the owned tanks in its Player entity, which is new after a battle.</summary>
        public override void onBack(Account a)
        {
            SendTanks(a);
        }

        void SendTanks(Account a)
        {
            a.Call("onTankInfoList", new Dictionary<string, object> { { "values", Tanks(a) } });
        }

        /// <summary>The owned tanks, each {tankDBID (u64), tankID (u32)}.</summary>
        internal List<object> Tanks(Account a)
        {
            if (!a.data.TryGetValue("tanks", out object t))
                a.data["tanks"] = t = new List<object>();
            return (List<object>)t;
        }

        /// <summary>buyType as ShopTabType: 0 a tank (diamonds), 1 an item (gold; useCash 1 pays the
        /// shortfall in diamonds), 2 a pack of ResDataBuyTable sold for diamonds.</summary>
        public void buyItem(Account a, uint itemID, uint useCash, uint buyType)
        {
            Answer(a, OperBuy, buyType == 0 ? BuyTank(a, itemID) : buyType == 1 ? BuyPackItem(a, itemID, useCash == 1) : buyType == 2 ? BuyRes(a, itemID) : Invalid);
        }

        /// <summary>slot: "1".."4".</summary>
        public void sellItem(Account a, string slot)
        {
            Dictionary<string, Dictionary<string, int>> pack = Pack(a);
            JsonData row = pack.ContainsKey(slot) && pack[slot]["item"] != 0 ? Row("ItemDataTable", "itemID", pack[slot]["item"]) : null;
            if (row == null)
            {
                Answer(a, OperChange, Invalid);
                return;
            }
            pack[slot]["item"] = 0;
            a.Set("package", JsonMapper.ToJson(pack));
            // Selling gives back the item's gold price: the simplest rule, the client shows none.
            SetMoney(a, "money", (ulong)a.props["money"] + (ulong)(int)row["itemPrice"]);
            Answer(a, OperChange, Done);
        }

        /// <summary>"id0:id1:id2:id3": the item to buy for each slot, 0 for none; all or nothing, in gold.</summary>
        public void buyItemForAuto(Account a, string items)
        {
            string[] ids = items.Split(':');
            List<JsonData> rows = ids.Take(Slots).Select(id => id == "0" ? null : Row("ItemDataTable", "itemID", int.Parse(id))).ToList();
            if (rows.Where((r, i) => r == null && ids[i] != "0").Any())
            {
                Answer(a, OperBuy, Invalid);
                return;
            }
            if (!Pay(a, "money", (ulong)rows.Where(r => r != null).Sum(r => (int)r["itemPrice"])))
            {
                Answer(a, OperBuy, NoGold);
                return;
            }
            Dictionary<string, Dictionary<string, int>> pack = Pack(a);
            for (int i = 0; i < rows.Count; i++)
                if (rows[i] != null)
                    pack[(i + 1).ToString()] = new Dictionary<string, int> { { "item", (int)rows[i]["itemID"] } };
            a.Set("package", JsonMapper.ToJson(pack));
            Answer(a, OperBuy, Done);
        }

        uint BuyTank(Account a, uint tankID)
        {
            JsonData row = Row("TankDataBuyTable", "tankID", (int)tankID);
            if (row == null || Tanks(a).Any(t => (uint)((Dictionary<string, object>)t)["tankID"] == tankID))
                return Invalid;
            if (!Pay(a, "cash", (ulong)(int)row["price"]))
                return NoCash;
            Tanks(a).Add(new Dictionary<string, object> { { "tankDBID", (ulong)Tanks(a).Count + 1 }, { "tankID", tankID } });
            SendTanks(a);
            return Done;
        }

        uint BuyPackItem(Account a, uint itemID, bool useCash)
        {
            JsonData row = Row("ItemDataTable", "itemID", (int)itemID);
            Dictionary<string, Dictionary<string, int>> pack = Pack(a);
            string slot = Enumerable.Range(1, Slots).Select(s => s.ToString()).FirstOrDefault(s => !pack.ContainsKey(s) || pack[s]["item"] == 0);
            if (row == null)
                return Invalid;
            if (slot == null)
                return PackFull;
            ulong price = (ulong)(int)row["itemPrice"], gold = (ulong)a.props["money"];
            if (gold < price)
            {
                // The shortfall in gold costs 120 diamonds per 1000, rounded up, as the shop shows it.
                if (!useCash)
                    return NoGold;
                if (!Pay(a, "cash", ((price - gold) * 120 + 999) / 1000))
                    return NoCash;
                price = gold;
            }
            Pay(a, "money", price);
            pack[slot] = new Dictionary<string, int> { { "item", (int)itemID } };
            a.Set("package", JsonMapper.ToJson(pack));
            return Done;
        }

        uint BuyRes(Account a, uint resID)
        {
            JsonData row = Row("ResDataBuyTable", "resID", (int)resID);
            // Only packs sold for diamonds (buyType 2); real-money ones are paid through the channel's SDK.
            if (row == null || (int)row["buyType"] != 2)
                return Invalid;
            if (!Pay(a, "cash", (ulong)(int)row["price"]))
                return NoCash;
            string prop = (int)row["getType"] == 3 ? "money" : "cash"; // getType 3 gold, 2 diamonds
            SetMoney(a, prop, (ulong)a.props[prop] + (ulong)(int)row["getNum"]);
            return Done;
        }

        bool Pay(Account a, string prop, ulong price)
        {
            ulong have = (ulong)a.props[prop];
            if (have < price)
                return false;
            if (price > 0)
                SetMoney(a, prop, have - price);
            return true;
        }

        /// <summary>Gold ("money") or diamonds ("cash"); the client hears of diamonds through onNotifyCash.</summary>
        static void SetMoney(Account a, string prop, ulong value)
        {
            a.Set(prop, value);
            if (prop == "cash")
                a.Call("onNotifyCash");
        }

        static void Answer(Account a, uint op, uint result)
        {
            if (result > Invalid)
                a.Call("onMsgTips", result);
            a.Call("onPackOperRst", op, result);
        }

        /// <summary>The `package` property: 1-based slot -> {"item": itemID}; an empty slot holds item 0, as the
        /// client counts four slots (its auto-buy record keeps one id a slot).</summary>
        internal static Dictionary<string, Dictionary<string, int>> Pack(Account a)
        {
            return JsonMapper.ToObject<Dictionary<string, Dictionary<string, int>>>((string)a.props["package"]);
        }
    }
}
