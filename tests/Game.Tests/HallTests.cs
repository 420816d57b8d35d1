/*
 * Checks the hall screens of one returning player: counters and their tips, page swipes and the
 * room state they set, the rank list and how long it keeps an answer, daily tasks with their
 * rewards and daily swap, win-streak chests, level upgrades, naming, feedback and gift codes. Each
 * test seeds account props or data on the in-process server before login, drives the game with
 * typed commands, and asserts both on the printed screen tree and on the server account. Shows,
 * Line and Find read that tree by indentation, so a slash path picks an object nested under its
 * named ancestors.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The hall: main panel, rank, daily tasks, win streak, level, feedback, gift codes.</summary>
public class HallTests
{
    /// <summary>A returning player in the hall, the daily task reminder closed.</summary>
    static GameHost Hall(GameRun run, string device)
    {
        return run.InHall(device);
    }

    /// <summary>Asserts that the object at the path (its names in the screen's tree, in order) shows the text.</summary>
    static void Shows(string screen, string path, string text)
    {
        string line = Line(screen, path);
        // The line must equal the last path name, one space, then the text exactly: for
        // bar_gold/Text and "1200" it must read Text "1200". A missing object gives null and fails
        // with the whole screen in the message.
        Assert.True(line == path.Split('/').Last() + " " + text, path + " is not " + text + " but " + line + " on:\n" + screen);
    }

    /// <summary>The line of the object at the path: each name somewhere below the one before it.</summary>
    static string Line(string screen, string path)
    {
        string[] lines = screen.Split('\n');
        return Find(lines, 0, lines.Length, path.Split('/'), 0);
    }

    /// <summary>
    /// Depth-first search over lines[from, to): a line matches when its first word is names[k]. The
    /// last name returns that trimmed line; any other name narrows the range to the lines indented
    /// deeper than it and searches them for names[k + 1]. A failed subtree lets the scan go on to
    /// later siblings, so with two objects of the same name only the one holding the rest of the
    /// path wins. Returns null when nothing matches.
    /// </summary>
    static string Find(string[] lines, int from, int to, string[] names, int k)
    {
        for (int i = from; i < to; i++)
        {
            if (lines[i].Trim().Split(' ')[0] != names[k])
                continue;
            if (k == names.Length - 1)
                return lines[i].Trim();
            // The subtree ends at the first line whose indentation is no deeper than this one, or
            // at the end of the range.
            int depth = lines[i].Length - lines[i].TrimStart().Length, end = i + 1;
            while (end < to && lines[end].Length - lines[end].TrimStart().Length > depth)
                end++;
            string found = Find(lines, i + 1, end, names, k + 1);
            if (found != null)
                return found;
        }
        return null;
    }

    [Fact]
    public void main_panel_shows_the_player_moves_between_pages_and_explains_counters()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        a.props["name"] = "Ann";
        a.props["money"] = 1200UL;
        a.props["cash"] = 30UL;
        a.props["score"] = 50;
        GameHost h = Hall(run, "dev1");
        string s = h.Screen();
        Shows(s, "bg_player_exp/txt_name", "\"Ann\"");
        Shows(s, "bg_player_exp/txt_level", "\"1\"");
        Shows(s, "bar_gold/Text", "\"1200\"");
        Shows(s, "bar_diamond/Text", "\"30\"");
        Shows(s, "bar_score/Text", "\"50\"");
        h.Do("click bar_score");
        Shows(h.Wait(0.2f) + h.Screen(), "MainBtnTipPanel/img_bg/Text", "\"Win battles to raise your score.\"");
        h.Do("click MainBtnTipPanel");
        Assert.DoesNotContain("MainBtnTipPanel", h.Wait(0.2f) + h.Screen());

        // The gold "+" opens the shop on its gold tab.
        h.Do("click bar_gold/btn_add");
        s = h.Wait(1) + h.Screen();
        Assert.Contains("bt_shop <btn_select>", s);
        Assert.Contains("bg_storeGold", s);
        // The rank page hides the counters; a swipe to the left comes back to the hall.
        h.Do("click bt_leaderboard");
        Assert.DoesNotContain("bar_gold", h.Wait(1) + h.Screen());
        h.Do("swipe -600");
        Assert.Contains("bt_hall <btn_select>", h.Wait(1) + h.Screen());
        // A swipe past half a page ends on the next page, not the one after it.
        h.Do("swipe -800");
        Assert.Contains("bt_shop <btn_select>", h.Wait(1) + h.Screen());
        h.Do("swipe 800");
        Assert.Contains("bt_hall <btn_select>", h.Wait(1) + h.Screen());

        // In a room, the player is ready on the hall page and free on the others.
        h.Do("click bt_quickenter");
        h.WaitFor("bt_ready");
        Server.Member me = run.server.Area<Server.RoomArea>().TableOf(a.id).players[a.id];
        Assert.Equal(2, me.state);
        h.Do("swipe 600");
        h.Wait(1);
        Assert.Equal(5, me.state);
        h.Do("click bt_hall");
        h.Wait(1);
        Assert.Equal(2, me.state);
    }

    [Fact]
    public void rank_lists_players_by_score_and_asks_at_most_once_a_minute()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        a.props["name"] = "Ann";
        a.props["score"] = 1500;
        var bob = run.server.Create("bob", "pw");
        bob.props["name"] = "Bob";
        bob.props["score"] = 2500;
        var cat = run.server.Create("cat", "pw");
        cat.props["name"] = "Cat";
        cat.props["score"] = 500;
        // Cat is Ann's friend and Bob is not; page 2 lists only Ann and Cat, still ordered by
        // score.
        a.data["friends"] = new List<object> { cat.dbid };
        GameHost h = Hall(run, "dev1");
        h.Do("click bt_leaderboard");
        h.Wait(1);
        Assert.Equal(new[] { "Bob", "Ann", "Cat" }, Names(h.Screen()));
        h.Do("click bt_page2");
        h.Wait(1);
        Assert.Equal(new[] { "Ann", "Cat" }, Names(h.Screen()));

        // The server score changes at once, but the rank page keeps its last answer: page 1 still
        // shows the old order until a minute has passed and the page is asked for again.
        bob.props["score"] = 100;
        h.Do("click bt_page1");
        h.Wait(1);
        Assert.Equal(new[] { "Bob", "Ann", "Cat" }, Names(h.Screen()));
        h.Wait(60);
        // Switching away and back makes page 1 ask anew, now past the minute, so Bob at 100 drops
        // to last.
        h.Do("click bt_page2");
        h.Do("click bt_page1");
        h.Wait(1);
        Assert.Equal(new[] { "Ann", "Cat", "Bob" }, Names(h.Screen()));
    }

    static string[] Names(string screen)
    {
        // Keeps the txt_name rows and strips the 10-character txt_name " prefix and the closing
        // quote: txt_name "Bob" is 14 characters and gives Substring(10, 3), Bob.
        return screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("txt_name \"")).Select(l => l.Substring(10, l.Length - 11)).ToArray();
    }

    [Fact]
    public void daily_tasks_remind_pay_a_finished_task_and_swap_once_a_day()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        // The seeded task string is edited so its first task counts as finished; the reminder and
        // the task panel then show it Done with no swap button.
        a.data["tasks"] = ((string)a.data["tasks"]).Replace("1:1:0", "1:1:3");
        GameHost h = run.Host("dev1");
        h.Tourist();
        string s = h.WaitFor("DailytaskTipsPanel");
        Shows(s, "DailytaskTipsPanel/DailyTaskItem0/txt_tank", "\"Warm-up\"");
        Shows(s, "DailytaskTipsPanel/DailyTaskItem1/txt_progress", "\"0/2\"");
        h.Do("click DailytaskTipsPanel");

        h.Do("click bt_daily");
        s = h.Wait(1) + h.Screen();
        Shows(s, "DailyTaskPanel/DailyTaskItem0/txt_progress", "\"Done\"");
        Shows(s, "DailyTaskPanel/DailyTaskItem1/txt_tank", "\"Victor\"");
        Assert.Null(Line(s, "DailyTaskPanel/DailyTaskItem0/bt_change"));
        // Claiming the finished task pays 10 diamonds and removes its row; the screen is read four
        // seconds later, once the counter shows the sum.
        h.Do("click DailyTaskItem0");
        h.Wait(4);
        s = h.Screen();
        Shows(s, "bar_diamond/Text", "\"10\"");
        Assert.Null(Line(s, "DailyTaskPanel/DailyTaskItem0"));

        // A swap replaces the second task and uses up the day's one swap, so its button is gone
        // afterwards.
        h.Do("click DailyTaskItem1/bt_change");
        s = h.Wait(1) + h.Screen();
        Shows(s, "DailyTaskPanel/DailyTaskItem1/txt_tank", "\"Thunder\"");
        Assert.Null(Line(s, "DailyTaskItem1/bt_change"));

        h.Do("click bt_hall");                                        // a practice battle in Thunder, won: its shot takes
        BattleTests.Practice(run, h, "dev1").WaitFor("txt_countdown \"1", 60);    // the AI tank's last 300 hp
        run.server.entities.Values.OfType<Server.BattleArea.Tank>().Single(t => t.ai).props["hp"] = 300f;
        h.Go("press bt_power");
        h.Wait(1.6f);
        h.Go("release bt_power");
        h.WaitFor("BalanceInfo");
        h.Go("click bt_close");
        h.WaitFor("bt_ready");
        h.Do("click bt_daily");
        s = h.Wait(1) + h.Screen();
        Shows(s, "DailyTaskPanel/DailyTaskItem0/txt_progress", "\"1/2\"");   // Thunder's
        Shows(s, "bar_taskreward/img_star0", "<star>");              // a win in a row
    }

    [Fact]
    public void two_task_rewards_claimed_at_once_fly_their_own_diamonds()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        // Both seeded tasks are finished, so there is nothing to remind of and both rewards can be
        // claimed back to back.
        a.data["tasks"] = ((string)a.data["tasks"]).Replace("1:1:0", "1:1:3").Replace("2:2:0", "2:2:2");
        GameHost h = run.Host("dev1");
        h.Tourist();
        h.WaitFor("bt_daily");                                        // no task left to do: no reminder
        h.Do("click bt_daily");
        h.Wait(1);
        h.Do("click DailyTaskItem0");
        h.Do("click DailyTaskItem1");
        int most = 0;
        // Samples the screen fifteen times, 0.1 s apart, counting lines that start with four
        // spaces and ImgDiamond; the number of pieces from Split minus one is the number of icons,
        // and the maximum is the most seen in flight together.
        for (int i = 0; i < 15; i++)                                  // the icons under tip
            most = System.Math.Max(most, (h.Wait(0.1f) + h.Screen()).Split("\n    ImgDiamond").Length - 1);
        Assert.Equal(12, most);                                       // 10 and 20 in six icons each
        // Once the icons land, the counter holds 10 + 20 = 30.
        Shows(h.Wait(2) + h.Screen(), "bar_diamond/Text", "\"30\"");
    }

    [Fact]
    public void three_wins_open_the_last_chest_once()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        // The quest config gives three wins in a row with two chest rewards already taken, so the
        // bar opens only the last chest.
        a.props["questconfig"] = "{\"changedailyquesttime\":\"\",\"continuewintimes\":3,\"continuewinrewards\":2}";
        a.props["cash"] = 10UL;
        GameHost h = Hall(run, "dev1");
        h.Do("click bar_taskreward");
        Assert.Contains("DailyTaskChestTips", h.Wait(0.5f) + h.Screen());
        // Seconds(4) lasts at least four seconds of real time too, as the server counts the chest
        // on its own clock.
        foreach (int i in GameHost.Seconds(4))                        // the server counts the chest a moment after
            h.Wait(1);
        string s = h.Screen();
        Shows(s, "bar_diamond/Text", "\"40\"");                      // the third chest's 30, counted up to
        Assert.DoesNotContain("DailyTaskChestTips", s);
        Assert.DoesNotContain("<star>", s);                           // no lit star: all chests claimed
        // The starting 10 plus the chest's 30, stored on the server and not only drawn.
        Assert.Equal(40UL, a.props["cash"]);

        h.Do("click bar_taskreward");
        Shows(h.Wait(0.2f) + h.Screen(), "MainBtnTipPanel/img_bg/Text", "\"All chests claimed today.\"");
    }

    [Fact]
    public void level_upgrade_shows_the_rewards_and_pays_them()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        a.props["exp"] = 150u;
        GameHost h = Hall(run, "dev1");
        h.Do("click bg_player_exp");
        string s = h.Screen();
        // Level 1 needs 100 exp, so 150 allows one upgrade; its rewards are 10 diamonds and 200
        // gold.
        Shows(s, "LevelUpgradePanel/bg/expText", "\"150/100\"");
        Shows(s, "LevelUpgradePanel/bg/reward0/num0", "\"10\"");
        Shows(s, "LevelUpgradePanel/bg/reward1/num1", "\"200\"");
        h.Do("click bg/upgrade");
        s = h.Wait(1) + h.Screen();
        Shows(s, "bg_player_exp/txt_level", "\"2\"");
        Shows(s, "bar_gold/Text", "\"200\"");
        Shows(s, "bar_diamond/Text", "\"10\"");
        // The surplus carries over: 150 - 100 = 50 toward level 2's 200.
        Shows(s, "LevelUpgradePanel/bg/expText", "\"50/200\"");

        // Unlike writing props directly, Set reaches the running game: the open panel shows the
        // new values a second later.
        a.Set("exp", 1000u);
        a.Set("level", 10u);                                          // the top level: no reward, no upgrade
        s = h.Wait(1) + h.Screen();
        Shows(s, "LevelUpgradePanel/bg/expText", "\"1000/1000\"");
        Assert.Null(Line(s, "LevelUpgradePanel/bg/upgrade"));
        a.Set("level", 11u);                                          // a level with no row still shows
        Shows(h.Wait(1) + h.Screen(), "LevelUpgradePanel/bg/level", "\"11\"");
    }

    [Fact]
    public void Level_with_a_task_reward_asks_first_when_three_tasks_are_held()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        a.props["level"] = 2u;
        a.props["exp"] = 200u;
        // Three tasks are held, and the upgrade from level 2 (200 exp, its full need) brings a
        // task reward, so the server waits for the player's answer.
        a.data["tasks"] = "1:1:0;2:2:0;3:3:0;";
        GameHost h = Hall(run, "dev1");
        h.Do("click bg_player_exp");
        h.Do("click bg/upgrade");
        string s = h.Wait(0.5f) + h.Screen();
        // Nothing changes until the Tasks full box is confirmed; confirming raises the level but
        // leaves the three tasks as they were.
        Assert.Equal(2u, a.props["level"]);
        Assert.Contains("Tasks full", s);
        h.Do("click bt_ensure");
        h.Wait(1);
        Assert.Equal(3u, a.props["level"]);
        Assert.Equal("1:1:0;2:2:0;3:3:0;", a.data["tasks"]);
    }

    [Fact]
    public void naming_refuses_an_empty_name_a_colon_and_a_dirty_word()
    {
        // A name another player has: GuideTests.TakenNameKeepsTheNewPlayerOnTheNamingStep.
        using var run = new GameRun();
        GameHost h = run.Host("dev1");
        h.Tourist();
        h.WaitFor("GuideModifyName");
        // Each pair is an input and a message expected in the refusal box; bt_ok closes the box
        // before the next try.
        foreach (string[] bad in new[] { new[] { "", "The name cannot be empty." }, new[] { "a:b", "not allowed" },
            new[] { "you idiot", "not allowed" } })
        {
            h.Do("type GuideModifyName/bg/InputField " + bad[0]);
            h.Do("click GuideModifyName/bg/ok");
            Assert.Contains(bad[1], h.Wait(0.5f) + h.Screen());
            h.Do("click bt_ok");
        }
        h.Do("type GuideModifyName/bg/InputField a:b");              // key 1 sends the name as ok does
        h.Do("key Alpha1");
        Assert.Contains("not allowed", h.Wait(0.5f) + h.Screen());
        h.Do("click bt_ok");
        h.Do("type GuideModifyName/bg/InputField Rookie");
        h.Do("click GuideModifyName/bg/ok");
        string s = h.Wait(1) + h.Screen();
        Assert.DoesNotContain("GuideModifyName", s);
        Shows(s, "bg_player_exp/txt_name", "\"Rookie\"");
        Assert.Equal("Rookie", run.server.accounts["dev1"].props["name"]);
    }

    [Fact]
    public void feedback_needs_content_and_reaches_the_server()
    {
        using var run = new GameRun();
        run.Returning("dev1");
        GameHost h = Hall(run, "dev1");
        h.Do("click bt_set");
        h.Wait(0.5f);
        // Do returns what the game printed, so the page the button opens appears in its log.
        Assert.Contains("https://www.facebook.com/sample-game-page/", h.Do("click FacebookBtn"));
        // Sending with no content only shows a prompt; nothing reaches the server.
        h.Do("click SendBtn");
        Assert.Contains("Please write your feedback first.", h.Wait(0.5f) + h.Screen());
        h.Do("click bt_ok");
        h.Do("type EmailInputField ann@example.com");
        h.Do("type ContentInputField More maps please");
        h.Do("click SendBtn");
        Assert.Contains("Thank you for your feedback!", h.Wait(0.5f) + h.Screen());
        // Single fails unless the server holds exactly one feedback entry, the one sent with
        // content.
        var fb = (Dictionary<string, object>)((List<object>)run.server.saved["feedback"]).Single();
        Assert.Equal("More maps please", fb["content"]);
        Assert.Equal("ann@example.com", fb["email"]);
        h.Do("click bt_ok");
        Assert.DoesNotContain("FeedbackPanel", h.Wait(0.5f) + h.Screen());
    }

    [Fact]
    public void a_gift_code_pays_once()
    {
        using var run = new GameRun();
        var a = run.Returning("dev1");
        GameHost h = Hall(run, "dev1");
        h.Do("click GiftBagButton");
        h.Wait(0.2f);
        h.Do("type input_code WELCOME2026");
        h.Do("click GiftBagPanel/img_bg/bt_ok");
        string s = h.Wait(1) + h.Screen();
        Shows(s, "GiftBagSuccessPanel/img_bg/txt_name", "\"Welcome pack\"");
        Shows(s, "bar_diamond/Text", "\"50\"");
        Shows(s, "bar_gold/Text", "\"1000\"");
        h.Do("click GiftBagSuccessPanel");

        h.Do("click GiftBagButton");
        h.Wait(0.2f);
        h.Do("type input_code WELCOME2026");
        h.Do("click GiftBagPanel/img_bg/bt_ok");
        Assert.Contains("Invalid gift code.", h.Wait(1) + h.Screen());
        Assert.Equal(50UL, a.props["cash"]);
    }
}
