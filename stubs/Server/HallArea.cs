// Stands in for the game server's hall services: the rank by score, daily tasks, the win-streak chest,
// level upgrades, feedback and gift codes; answers from the player's state and the game's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LitJson;

namespace Server
{
    public class HallArea : Area
    {
        // Each server day (UTC, the clock of onSyncTime) a player is dealt the first DailyTasks rows of
        // DailyTaskTable, and his win streak starts again; a level's task reward deals one more task
        // while he holds fewer than MaxTasks.
        const int DailyTasks = 2, MaxTasks = 3;
        const uint MsgBadGiftCode = 5; // Msg.5
        const float ChestCounted = 0.1f;     // seconds
        // The gift codes this server knows: name, diamonds, gold. Each player may use each code once.
        static readonly Dictionary<string, object[]> giftCodes = new Dictionary<string, object[]> {
            { "WELCOME2026", new object[] { "Welcome pack", 50, 1000 } },
            { "TANKFAN", new object[] { "Fan pack", 20, 500 } } };

        public override void onNewAccount(Account a)
        {
            NewDay(a);
        }

        public override void onLogin(Account a, bool created)
        {
            NewDay(a);
            a.Call("onDailyTasks", TaskText(Tasks(a)));
        }

        /// <summary>Back in the hall: the tasks as the battle left them; its stars come in questconfig with the
        /// Player entity, as at login.</summary>
        public override void onBack(Account a)
        {
            a.Call("onDailyTasks", TaskText(Tasks(a)));
        }

        /// <summary>From BattleArea.End: the battle counts for each task by its DailyTaskTable taskType (1 a battle,
        /// 2 a win, 3 a battle in the task's useTank, 4 each use of its useItem), up to the task's triggerCount; a
        /// win adds a star to the streak, up to the next chest's starRewardTimes (the client claims at exactly
        /// that many), and a loss ends it.</summary>
        internal void BattleEnded(Account a, bool win, uint tankID, List<int> items)
        {
            List<int[]> tasks = Tasks(a);
            foreach (int[] task in tasks)
            {
                JsonData row = Row("DailyTaskTable", "taskID", task[1]);
                if (row == null)
                    continue;
                int type = (int)row["taskType"];
                int count = type == 1 || (type == 2 && win) || (type == 3 && (string)row["useTank"] == tankID.ToString()) ? 1
                    : type == 4 ? items.Count(i => i.ToString() == (string)row["useItem"]) : 0;
                task[2] = Math.Min(task[2] + count, (int)row["triggerCount"]);
            }
            SaveTasks(a, tasks);
            JsonData quest = Quest(a);
            List<JsonData> chests = Rows("StarRewardTable");
            int next = Math.Min((int)quest["continuewinrewards"], chests.Count - 1);
            quest["continuewintimes"] = win ? Math.Min((int)quest["continuewintimes"] + 1, (int)chests[next]["starRewardTimes"]) : 0;
            a.Set("questconfig", quest.ToJson());
        }

        /// <summary>rankType 0: every player; 1: the player and his friends (FriendArea keeps their dbids in
        /// his "friends" data). Ordered by score, then by who came first; records "order:dbid:score:level:name:last".</summary>
        public void requestRank(Account a, int rankType)
        {
            HashSet<ulong> friends = new HashSet<ulong>(a.data.TryGetValue("friends", out object f) ? ((List<object>)f).Select(Convert.ToUInt64) : new ulong[0]);
            List<Account> ranked = server.accounts.Values.Where(p => rankType == 0 || p == a || friends.Contains(p.dbid))
                .OrderByDescending(p => (int)p.props["score"]).ThenBy(p => p.dbid).ToList();
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < ranked.Count; i++)
            {
                Account p = ranked[i];
                data.Append(i + 1).Append(':').Append(p.dbid).Append(':').Append(p.props["score"]).Append(':').Append(p.props["level"])
                    .Append(':').Append(p.props["name"]).Append(':').Append(LastOrder(p, i + 1)).Append(';');
            }
            uint myOrder = (uint)(ranked.IndexOf(a) + 1), lastOrder = LastOrder(a, (int)myOrder);
            // A player's last order is his place in the previous ranking of every player.
            if (rankType == 0)
                for (int i = 0; i < ranked.Count; i++)
                    ranked[i].data["rankorder"] = i + 1;
            a.Call("onRequestRank", rankType, myOrder, lastOrder, data.ToString());
        }

        /// <summary>Pays a finished task's diamonds and takes it away.</summary>
        public void dailytaskGetReward(Account a, string taskKey)
        {
            List<int[]> tasks = Tasks(a);
            int[] task = tasks.Find(t => t[0].ToString() == taskKey);
            JsonData row = task == null ? null : Row("DailyTaskTable", "taskID", task[1]);
            if (row == null || task[2] < (int)row["triggerCount"])
                return;
            tasks.Remove(task);
            SaveTasks(a, tasks);
            // No onNotifyCash: the client shows the new diamonds when its diamond animation ends.
            a.Set("cash", (ulong)a.props["cash"] + (ulong)(int)row["diamond"]);
            a.Call("onGetDailyQuestReward", taskKey);
            a.Call("onDailyTasks", TaskText(tasks));
        }

        /// <summary>Swaps an unfinished task for the next task of the table that the player does not hold,
        /// under the same key; the day of the swap goes into questconfig, which the client's once-a-day
        /// rule reads.</summary>
        public void requestChangeDailyQuest(Account a, string taskKey)
        {
            List<int[]> tasks = Tasks(a);
            int[] task = tasks.Find(t => t[0].ToString() == taskKey);
            List<int> ids = Rows("DailyTaskTable").Select(r => (int)r["taskID"]).ToList();
            JsonData row = task == null ? null : Row("DailyTaskTable", "taskID", task[1]);
            if (row == null || task[2] >= (int)row["triggerCount"])
                return;
            int start = ids.IndexOf(task[1]);
            int next = Enumerable.Range(1, ids.Count).Select(i => ids[(start + i) % ids.Count]).FirstOrDefault(id => !tasks.Any(t => t[1] == id));
            if (next == 0)
                return;
            task[1] = next;
            task[2] = 0;
            SaveTasks(a, tasks);
            JsonData quest = Quest(a);
            quest["changedailyquesttime"] = Today();
            a.Set("questconfig", quest.ToJson());
            a.Call("onDailyTasks", TaskText(tasks));
        }

        /// <summary>The chest of the next StarRewardTable row, once the streak has its wins; the stars
        /// then count towards the next chest. The client reads the chest's row from questconfig as the reward
        /// call comes (the chests claimed so far, + 1), so the client's questconfig counts the chest only a
        /// moment later, in a frame after the one that handled the call; upDailyContinuWins then redraws its stars.</summary>
        public void dailyContinueWinReward(Account a)
        {
            JsonData quest = Quest(a);
            List<JsonData> rows = Rows("StarRewardTable");
            int claims = (int)quest["continuewinrewards"];
            if (claims >= rows.Count || (int)quest["continuewintimes"] < (int)rows[claims]["starRewardTimes"])
                return;
            quest["continuewintimes"] = 0;
            quest["continuewinrewards"] = claims + 1;
            a.props["questconfig"] = quest.ToJson();
            // No onNotifyCash: the client shows the new diamonds when its diamond animation ends.
            a.Set("cash", (ulong)a.props["cash"] + (ulong)(int)rows[claims]["rewardNum"]);
            a.Call("onGetDailyContinuWinReward");
            server.AddTimer(ChestCounted, () =>
            {
                a.Set("questconfig", a.props["questconfig"]);
                a.Call("upDailyContinuWins");
            });
        }

        /// <summary>Spends the level's exp on the next level and pays the level's reward, as the client offers it:
        /// the level has a row in LevelRewardTable, and a reward (the client shows no upgrade button for a row
        /// without one: the top level's).</summary>
        public void upgradeLevel(Account a)
        {
            uint level = (uint)a.props["level"], exp = (uint)a.props["exp"];
            JsonData row = Row("LevelRewardTable", "level", (int)level);
            if (row == null || exp < (uint)(int)row["exp"] || ((int)row["diamond"] == 0 && (int)row["gold"] == 0 && !(bool)row["task"]))
                return;
            a.Set("exp", exp - (uint)(int)row["exp"]);
            a.Set("level", level + 1);
            a.Set("money", (ulong)a.props["money"] + (ulong)(int)row["gold"]);
            a.Set("cash", (ulong)a.props["cash"] + (ulong)(int)row["diamond"]);
            a.Call("onNotifyCash");
            List<int[]> tasks = Tasks(a);
            if ((bool)row["task"] && tasks.Count < MaxTasks && Deal(a, tasks))
                a.Call("onDailyTasks", TaskText(tasks));
        }

        /// <summary>Kept in the data file ("feedback") for the game's staff.</summary>
        public void sendFeedback(Account a, string email, string content)
        {
            if (!server.saved.TryGetValue("feedback", out object list))
                server.saved["feedback"] = list = new List<object>();
            ((List<object>)list).Add(new Dictionary<string, object> { { "dbid", a.dbid }, { "email", email }, { "content", content } });
            a.Call("onFeedbackSuccess");
        }

        public void getGiftBag(Account a, string code)
        {
            if (!a.data.TryGetValue("giftcodes", out object used))
                a.data["giftcodes"] = used = new List<object>();
            if (!giftCodes.TryGetValue(code, out object[] gift) || ((List<object>)used).Contains(code))
            {
                a.Call("onMsgTips", MsgBadGiftCode);
                return;
            }
            ((List<object>)used).Add(code);
            int diamond = (int)gift[1], gold = (int)gift[2];
            a.Set("money", (ulong)a.props["money"] + (ulong)gold);
            a.Set("cash", (ulong)a.props["cash"] + (ulong)diamond);
            a.Call("onNotifyCash");
            a.Call("onGiftBagRes", gift[0], diamond, gold);
        }

        void NewDay(Account a)
        {
            string today = Today();
            if (a.data.TryGetValue("taskday", out object day) && (string)day == today)
                return;
            a.data["taskday"] = today;
            JsonData quest = Quest(a);
            if (!quest.Keys.Contains("changedailyquesttime"))
                quest["changedailyquesttime"] = "";
            quest["continuewintimes"] = 0;
            quest["continuewinrewards"] = 0;
            a.Set("questconfig", quest.ToJson());
            a.Call("upDailyContinuWins");
            List<int[]> tasks = new List<int[]>();
            while (tasks.Count < DailyTasks && Deal(a, tasks)) { }
            SaveTasks(a, tasks);
        }

        /// <summary>Adds the first task of the table that the player does not hold, under a new key.</summary>
        bool Deal(Account a, List<int[]> tasks)
        {
            JsonData row = Rows("DailyTaskTable").FirstOrDefault(r => !tasks.Any(t => t[1] == (int)r["taskID"]));
            if (row == null)
                return false;
            int key = a.data.TryGetValue("taskkey", out object k) ? Convert.ToInt32(k) + 1 : 1;
            a.data["taskkey"] = key;
            tasks.Add(new[] { key, (int)row["taskID"], 0 });
            SaveTasks(a, tasks);
            return true;
        }

        /// <summary>The held tasks {key, taskID, count}, kept in the data as onDailyTasks sends them.</summary>
        static List<int[]> Tasks(Account a)
        {
            string text = a.data.TryGetValue("tasks", out object t) ? (string)t : "";
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(':').Select(int.Parse).ToArray()).ToList();
        }

        static void SaveTasks(Account a, List<int[]> tasks) { a.data["tasks"] = TaskText(tasks); }

        /// <summary>"key:taskID:count;" a task.</summary>
        static string TaskText(List<int[]> tasks) { return string.Concat(tasks.Select(t => string.Join(":", t) + ";")); }

        static JsonData Quest(Account a)
        {
            string text = (string)a.props["questconfig"];
            return JsonMapper.ToObject(text.Length == 0 ? "{}" : text);
        }

        static string Today() { return DateTime.UtcNow.ToString("yyyyMMdd"); }

        uint LastOrder(Account p, int order) { return (uint)(p.data.TryGetValue("rankorder", out object o) ? Convert.ToInt32(o) : order); }
    }
}
