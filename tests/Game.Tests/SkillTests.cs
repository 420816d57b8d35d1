using System.Collections.Generic;
using System.Linq;
using Server;
using Xunit;

/// <summary>Skills, items, weather and pillars, watching a battle.</summary>
public class SkillTests
{
    /// <summary>A player in the hall with the pack given (slot -> item id), before he logs in.</summary>
    static GameHost Hall(GameRun run, string device, string pack = "{}")
    {
        Account a = run.Returning(device);
        a.props["name"] = device;
        a.props["package"] = pack;
        return run.InHall(device);
    }

    /// <summary>The player's room "Alpha" on Grassland, he in the tank given.</summary>
    static GameHost Room(GameRun run, string device, int tankID, string pack = "{}")
    {
        GameHost h = Hall(run, device, pack);
        h.Go("click bt_createroom");
        h.Wait(0.5f);
        h.Go("type room_name Alpha");
        h.Go("click bt_create");
        h.WaitFor("bt_ready");
        TableOf(run, device).sceneid = 1;
        TableOf(run, device).players.Values.Single().tankID = tankID;
        return h;
    }

    /// <summary>A practice battle: the player on the left at x -6.5, the AI tank (his model) on the right.</summary>
    static GameHost Practice(GameRun run, int tankID, string pack = "{}", int itemOnOff = 1, string device = "ann")
    {
        GameHost h = Room(run, device, tankID, pack);
        TableOf(run, device).itemOnOff = itemOnOff;
        h.Go("click bt_ready");
        h.WaitFor("bt_ensure");
        h.Go("click bt_ensure");
        return h;
    }

    /// <summary>Ann (left, in the tank given) and Bob (right, in Thunder), until Ann's first turn.</summary>
    static (GameHost, GameHost) Duel(GameRun run, int annTank = 1, string annPack = "{}")
    {
        GameHost ann = Room(run, "ann", annTank, annPack), bob = Hall(run, "bob");
        bob.Go("click bt_quickenter");
        bob.WaitFor("bt_ready");
        TableOf(run, "bob").players[run.server.accounts["bob"].id].tankID = 1;
        bob.Go("click bt_ready");
        bob.WaitFor("Cancel");
        ann.Wait(1);
        ann.Go("click bt_ready");
        Turn(ann, bob);
        return (ann, bob);
    }

    /// <summary>Runs both hosts of a duel until the first one's turn countdown runs; what they printed meanwhile.</summary>
    static string Turn(GameHost h, GameHost other)
    {
        string seen = "";
        foreach (int i in GameHost.Seconds(60))
        {
            if (h.Screen().Contains("txt_countdown \"1"))
                break;
            seen += Second(other, h);
        }
        return seen;
    }

    /// <summary>The last crater of the player's battle, as the server keeps it for watchers: "skill:x:y:z:dx:dy:dz:power".</summary>
    static string Last(GameRun run, string device)
    {
        return run.server.Area<WatchArea>().craters.TryGetValue(Tank(run, device).battle, out var list) ? list.Last() : "0:0";
    }

    static float LastCraterX(GameRun run, string device)
    {
        return float.Parse(Last(run, device).Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    static Table TableOf(GameRun run, string device) => run.server.Area<RoomArea>().TableOf(run.server.accounts[device].id);
    static IEnumerable<BattleArea.Tank> Tanks(GameRun run) => run.server.entities.Values.OfType<BattleArea.Tank>();
    static BattleArea.Tank Tank(GameRun run, string device) => Tanks(run).First(t => t.account == run.server.accounts[device]);
    static BattleArea.Tank Ai(GameRun run) => Tanks(run).Last(t => t.ai);

    /// <summary>Until the player's turn countdown runs (his controls given).</summary>
    static string MyTurn(GameHost h) => h.WaitFor("txt_countdown \"1", 60);

    /// <summary>One second of both hosts of a duel.</summary>
    static string Second(GameHost a, GameHost b) => a.Wait(1) + b.Wait(1);

    /// <summary>The wind of the player's battle, for this turn, and no snow.</summary>
    static void Calm(GameRun run, string device, float wind = 0)
    {
        foreach (BattleArea.Tank t in Tank(run, device).battle.tanks)
        {
            t.Set("wind", wind);
            t.Set("enableSnow", (byte)0);
        }
    }

    static string Fire(GameHost h, float seconds)
    {
        h.Go("press bt_power");
        string log = h.Wait(seconds);
        return log + h.Go("release bt_power");
    }

    [Fact]
    public void an_item_fires_its_skill_and_its_slot_empties_unless_items_are_off()
    {
        using var run = new GameRun();
        GameHost h = Practice(run, 2, "{\"1\":{\"item\":3},\"2\":{\"item\":4}}");  // Hornet; Stealth, Air Strike
        Assert.Contains("icon_item <item_stealth>", MyTurn(h));
        h.Go("press bt_down");                                                        // the gun flat: a full-power shot lands mid-map
        h.Wait(1.5f);
        h.Go("release bt_down");
        string fired = "castSkillItem: skillTrigger false " + Tank(run, "ann").id + " 503";   // the item's skill: a state
        Assert.Contains(fired, h.Go("click bt_useitem0") + h.Wait(1));
        Assert.Contains("target pos", h.Go("click bt_useitem1") + h.Wait(3));         // the marker, then a row of bombs falls
        Assert.StartsWith("504:", Last(run, "ann"));
        Assert.DoesNotContain("icon_item <", h.Screen());
        Assert.Equal("{\"1\":{\"item\":0},\"2\":{\"item\":0}}", run.server.accounts["ann"].props["package"]);

        GameHost off = Practice(run, 1, "{\"1\":{\"item\":3}}", 0, "bob");       // a room with items switched off
        MyTurn(off);
        Assert.DoesNotContain("castSkillItem", off.Go("click bt_useitem0") + off.Wait(1));
        Assert.Equal("{\"1\":{\"item\":3}}", run.server.accounts["bob"].props["package"]);
    }

    [Fact]
    public void a_trigger_skill_fires_its_follow_up_states_double_the_shot_and_freeze_a_teleport_moves_the_tank()
    {
        using var run = new GameRun();
        GameHost dan = Practice(run, 4, "{\"1\":{\"item\":1}}", 1, "dan");       // Falcon, with a Double Shot (no wind in practice)
        MyTurn(dan);
        dan.Go("click bt_useitem0");
        string log = Fire(dan, 1.6f);
        for (int i = 0; i < 8 && (float)Ai(run).props["hp"] > 100; i++)
            log += dan.Wait(1);
        Assert.Equal(100f, Ai(run).props["hp"]);                                      // 900 less the marker's 100 and its laser's 300, twice
        Assert.Contains("tank:" + Tank(run, "dan").id + "释放技能结束", log);         // the first shot done, a second one follows
        Assert.DoesNotContain("onAiFireNotice: " + Ai(run).id, Turn(dan, dan));       // the AI tank, frozen, passes its turn

        var (ann, bob) = Duel(run, 4);                                                // Ann in Falcon too
        Calm(run, "ann");
        Fire(ann, 1.6f);
        Turn(bob, ann);                                                               // once the laser has come down after the marker
        Assert.Equal(600f, Tank(run, "bob").props["hp"]);                             // Bob, hit by the laser, is frozen: no gun, no move
        var angle = new System.Text.RegularExpressions.Regex("txt_angle \"-?[0-9]+°\"");   // the gun's 40 on the crater's slope
        string before = angle.Match(bob.Screen()).Value;
        bob.Go("press bt_up");
        bob.Wait(1);
        bob.Go("release bt_up");
        Assert.Equal(before, angle.Match(bob.Screen()).Value);
        float x = Tank(run, "bob").position.x;
        bob.Go("press bt_left");
        bob.Wait(1);
        bob.Go("release bt_left");
        Assert.Equal(x, Tank(run, "bob").position.x);
        bob.Go("click bt_next_turn");
        Turn(ann, bob);
        Calm(run, "ann");
        ann.Go("click bt_maingun");                                                   // the cloud shell: a poison cloud rises where it hits
        Fire(ann, 1.6f);
        Turn(bob, ann);
        Assert.Equal(450f, Tank(run, "bob").props["hp"]);                             // the shell's 100 and, once, the cloud's 50

        GameHost cat = Practice(run, 2, "{\"1\":{\"item\":2}}", 1, "cat");          // Hornet; Teleport
        MyTurn(cat);
        cat.Go("press bt_down");
        cat.Wait(1.5f);
        cat.Go("release bt_down");
        cat.Go("click bt_useitem0");                                                  // fired flat at full power, it lands mid-map
        cat.Wait(3);
        Assert.InRange(Tank(run, "cat").position.x, 0f, 3f);
    }

    [Fact]
    public void wind_snow_and_the_fire_and_wind_pillars_act_on_bullets()
    {
        using var run = new GameRun();
        var (ann, bob) = Duel(run, 3);                                                // Ann in Mammoth: its heavy shell raises a fire pillar
        Calm(run, "ann", -2.5f);                                                      // a head wind, full to the left
        GameHost fay = Hall(run, "fay");                                              // and Fay watches
        fay.Go("click bt_search");
        fay.Go("type input_field " + TableOf(run, "ann").id);
        fay.Go("click RoomInputPanel(Clone)/img_bg/bt_ok");
        fay.WaitFor("Watch");
        fay.Go("click bt_ready");
        fay.WaitFor("bg_watch_title");
        ann.Wait(0.5f);
        Assert.Contains("sl_wind_l [0.00]", ann.Screen());
        Fire(ann, 1.6f);                                                              // the shot that hits without wind
        ann.Wait(2);                                                                  // where it falls a fire pillar rises, which the
        Second(bob, fay);                                                             // shell, still falling on Bob's and Fay's screens,
        Second(bob, fay);                                                             // crosses: both tell, Ann is blessed once
        Assert.Single(run.server.Area<SkillArea>().states[Tank(run, "ann")], s => s.id == 3);
        Turn(bob, ann);                                                               // the shot is gone
        Assert.InRange(LastCraterX(run, "ann"), 0f, 4f);                             // falls short of Bob at 6.5
        Assert.Equal(1000f, Tank(run, "bob").props["hp"]);

        GameHost cat = Practice(run, 3, device: "cat");                               // Mammoth: its heavy shell raises a fire pillar
        MyTurn(cat);
        Ai(run).props["hp"] = 9999f;                                                 // the AI tank's shells burst on the pillar beside it
        Fire(cat, 1.6f);
        MyTurn(cat);
        Fire(cat, 1.6f);                                                              // the same shot, through the pillar: blessed
        MyTurn(cat);
        Fire(cat, 0.2f);                                                              // the bar starts at half; the shot is a cannon
        for (int i = 0; i < 5 && !Last(run, "cat").StartsWith("101:"); i++)
            cat.Wait(1);
        Assert.StartsWith("101:", Last(run, "cat"));
        Assert.InRange(float.Parse(Last(run, "cat").Split(':')[7], System.Globalization.CultureInfo.InvariantCulture), 9f, 11f);

        GameHost dan = Practice(run, 2, device: "dan");                               // Hornet: its missile raises a wind pillar
        MyTurn(dan);
        Tank(run, "dan").Set("wind", -1f);                                            // it throws to the left, then turns about each turn
        dan.Go("click bt_maingun");
        Fire(dan, 1.6f);
        for (int i = 0; i < 8 && !Last(run, "dan").StartsWith("202:"); i++)
            dan.Wait(1);
        float pillar = LastCraterX(run, "dan");                                       // where the missile burst
        MyTurn(dan);
        dan.Go("click bt_maingun");
        float last = LastCraterX(run, "dan");                                         // the crater before it
        Fire(dan, 1.6f);                                                              // the wave shot, aimed as the missile
        for (int i = 0; i < 8 && LastCraterX(run, "dan") == last; i++)
            dan.Wait(1);
        Assert.StartsWith("201:", Last(run, "dan"));
        Assert.True(LastCraterX(run, "dan") < pillar - 3);                           // caught, spun up and thrown back to the left

        GameHost eve = Practice(run, 4, device: "eve");                               // Falcon: its cloud shell lets out a poison cloud
        MyTurn(eve);
        bool snow = (byte)Tank(run, "eve").props["enableSnow"] == 1;                  // as the battle drew it, then the other way
        string stopped = "castSkillItem: Comburent or PoisonCloud " + Tank(run, "eve").id + " 404";
        eve.Go("click bt_maingun");
        Assert.Equal(snow, (Fire(eve, 1.6f) + eve.Wait(3)).Contains(stopped));        // snow stops the cloud
        Tank(run, "eve").Set("enableSnow", (byte)(snow ? 0 : 1));
        MyTurn(eve);                                                                  // the cloud shell still chosen
        Assert.Equal(!snow, (Fire(eve, 1.6f) + eve.Wait(3)).Contains(stopped));
    }

    [Fact]
    public void a_started_room_is_watched_the_watcher_sees_the_craters_and_is_counted_then_leaves()
    {
        using var run = new GameRun();
        GameHost ann = Practice(run, 1);
        MyTurn(ann);
        Fire(ann, 1.6f);
        ann.Wait(3);
        GameHost cat = Hall(run, "cat");
        cat.Go("click bt_search");
        cat.Go("type input_field " + TableOf(run, "ann").id);
        cat.Go("click RoomInputPanel(Clone)/img_bg/bt_ok");
        Assert.Contains("bt_ready\n              Text \"Watch\"", cat.WaitFor("Watch"));
        Assert.StartsWith("101:", Last(run, "ann"));                                 // a crater, replayed to the watcher as he comes
        cat.Go("click bt_ready");
        Assert.Contains("txt_num \"1\"", cat.WaitFor("bg_watch_title"));            // no controls, one watcher
        Assert.DoesNotContain("bg_power", cat.Screen());
        Assert.Contains("bg_watch\n        txt_num \"1\"", ann.Wait(1) + ann.Screen());
        cat.Wait(4);                                                                  // the watcher may leave once his scene is set up
        cat.Go("press bt_quit");
        cat.WaitFor("Watch");                                                         // back in the room, the battle still on, unseen
        Assert.DoesNotContain(run.server.accounts["cat"].client, Tank(run, "ann").viewers);
        Assert.DoesNotContain("bg_watch", ann.Wait(1) + ann.Screen());
        Assert.Equal(Table.StateGame, TableOf(run, "ann").state);
    }
}
