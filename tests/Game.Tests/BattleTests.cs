using System.Linq;
using Server;
using Xunit;

/// <summary>A practice battle against the AI tank, and a battle of two hosts.</summary>
public class BattleTests
{
    /// <summary>A returning player with tank 1 (Thunder) alone in his room, who starts a practice battle; on
    /// the Grassland map he is on the left at x -6.5 and the AI tank on the right at x 6.5.</summary>
    static GameHost Practice(GameRun run, string device = "ann", int tankID = 1)
    {
        return Practice(run, Hall(run, device), device, tankID);
    }

    /// <summary>The same, for a player already in the hall.</summary>
    internal static GameHost Practice(GameRun run, GameHost h, string device, int tankID = 1)
    {
        h.Go("click bt_createroom");
        h.Wait(0.5f);
        h.Go("type room_name Alpha");
        h.Go("click bt_create");
        h.WaitFor("bt_ready");
        Member m = TableOf(run, device).players.Values.Single();
        m.tankID = tankID;
        TableOf(run, device).sceneid = 1;
        h.Go("click bt_ready");
        h.WaitFor("bt_ensure");
        h.Go("click bt_ensure");
        return h;
    }

    /// <summary>Ann (camp 1, on the left) and Bob (camp 2, on the right) in a battle on Grassland; Ann plays first.</summary>
    static (GameHost, GameHost) Duel(GameRun run, uint annTank = 1, uint bobTank = 1)
    {
        GameHost ann = Hall(run, "ann"), bob = Hall(run, "bob");
        ann.Go("click bt_createroom");
        ann.Wait(0.5f);
        ann.Go("type room_name Alpha");
        ann.Go("click bt_create");
        ann.WaitFor("bt_ready");
        bob.Go("click bt_quickenter");
        bob.WaitFor("bt_ready");
        Table t = TableOf(run, "ann");
        t.sceneid = 1;
        t.players[run.server.accounts["ann"].id].tankID = (int)annTank;
        t.players[run.server.accounts["bob"].id].tankID = (int)bobTank;
        bob.Go("click bt_ready");
        bob.WaitFor("Cancel");
        ann.Wait(1);
        ann.Go("click bt_ready");
        return (ann, bob);
    }

    static GameHost Hall(GameRun run, string device)
    {
        Account a = run.Returning(device);
        a.props["name"] = device;
        return run.InHall(device);
    }

    static Table TableOf(GameRun run, string device)
    {
        return run.server.Area<RoomArea>().TableOf(run.server.accounts[device].id);
    }

    static BattleArea.Tank TankOf(GameRun run, string device)
    {
        return run.server.entities.Values.OfType<BattleArea.Tank>().First(t => t.account == run.server.accounts[device]);
    }

    static BattleArea.Tank Ai(GameRun run)
    {
        return run.server.entities.Values.OfType<BattleArea.Tank>().Last(t => t.ai);
    }

    /// <summary>Waits for this host's turn, once its controls are given (the countdown runs); the other host
    /// of a duel plays on meanwhile.</summary>
    static string MyTurn(GameHost h, GameHost other = null, int seconds = 30)
    {
        string seen = "";
        foreach (int i in GameHost.Seconds(seconds))
        {
            if (other != null)
                other.Wait(1);
            seen += h.Wait(1);
            string screen = h.Screen();
            if (screen.Contains("txt_countdown \"1"))
                return seen + screen;
        }
        throw new Xunit.Sdk.XunitException("not this host's turn after " + seconds + " s\n" + h.Screen());
    }

    /// <summary>The move budget left, as the gauge shows it.</summary>
    static float MoveLeft(GameHost h)
    {
        return float.Parse(System.Text.RegularExpressions.Regex.Match(h.Screen(), @"sl_mp \[([0-9.]+)\]").Groups[1].Value,
            System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Charges the power for the seconds given, then lets go.</summary>
    static void Fire(GameHost h, float seconds)
    {
        h.Go("press bt_power");
        h.Wait(seconds);
        h.Go("release bt_power");
    }

    [Fact]
    public void the_battle_loads_the_tanks_spawn_and_the_camera_introduces_them()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        string screen = h.WaitFor("myself \"Your turn\"");
        Assert.DoesNotContain("LoadingPanel", screen);
        Assert.Contains("ControlPanel", screen);
        BattleArea.Tank me = TankOf(run, "ann"), ai = Ai(run);
        Assert.Equal(-6.5f, me.position.x, 1);
        Assert.Equal(6.5f, ai.position.x, 1);
        Assert.Equal((byte)1, me.props["isInTurn"]);
    }

    [Fact]
    public void the_countdown_runs_the_turn_is_skipped_and_passes_to_the_other_side_a_shot_after_its_delay()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        MyTurn(h);                                                                    // a fast room: 20 s less 5, counting down
        Assert.Equal((byte)1, TankOf(run, "ann").props["isInTurn"]);
        h.Go("click bt_next_turn");
        h.WaitFor("enemy \"Enemy's turn\"");
        Assert.Equal((byte)1, Ai(run).props["isInTurn"]);
        MyTurn(h);                                                                    // the AI has fired
        h.Wait(16);                                                                   // the countdown runs out
        Assert.Equal((byte)1, Ai(run).props["isInTurn"]);
        MyTurn(h);
        Fire(h, 1.6f);
        for (int i = 0; i < 60 && (float)Ai(run).props["hp"] == 1000f; i++)
            h.Wait(0.1f);
        Assert.Equal((byte)1, TankOf(run, "ann").props["isInTurn"]);                 // the AI tank is hit, the turn still Ann's
    }

    [Fact]
    public void a_hit_cuts_a_crater_hurts_the_tank_and_shows_its_number()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        MyTurn(h);
        Fire(h, 1.6f);
        Assert.Contains("txt_hurt \"<color=#FF4A4AFF>-300</color>\"", h.WaitFor("txt_hurt"));
        Assert.Equal(700f, Ai(run).props["hp"]);
        h.WaitFor("enemy \"Enemy's turn\"");                                          // the bullet is gone
        Assert.True(Ai(run).position.y < -1.5f);                                       // it sank into the crater

        GameHost cat = Practice(run, "cat", 2);                                      // Hornet's homing missile bursts on the AI tank
        MyTurn(cat);
        cat.Go("click bt_maingun");
        Fire(cat, 1.6f);
        Assert.Contains("txt_hurt \"<color=#FF4A4AFF>-200</color>\"", cat.WaitFor("txt_hurt"));
    }

    [Fact]
    public void the_tank_follows_the_ground_spends_its_budget_and_falls_to_death_off_the_edge()
    {
        using var run = new GameRun();
        var (ann, bob) = Duel(run);
        MyTurn(ann, bob);
        ann.Go("press bt_right");
        ann.Wait(1);
        ann.Go("release bt_right");
        Assert.InRange(MoveLeft(ann), 0.6f, 0.8f);                                  // about 0.6 of the 2 units moved
        Assert.InRange(TankOf(run, "ann").position.x, -6.1f, -5.8f);
        ann.Go("press bt_right");
        ann.Wait(5);
        ann.Go("release bt_right");
        Assert.Equal(0f, MoveLeft(ann));
        float x = TankOf(run, "ann").position.x;
        Assert.InRange(x, -4.7f, -4.4f);                                              // no further than the 2 units of budget
        Assert.InRange(TankOf(run, "ann").position.z, -1.1f, -0.9f);                  // on the ground (y travels as z)
        ann.Go("click bt_next_turn");
        MyTurn(bob, ann);
        bob.Go("click bt_next_turn");
        MyTurn(ann, bob);
        ann.Go("press bt_left");
        ann.Wait(5);
        ann.Go("release bt_left");
        ann.Go("click bt_next_turn");
        MyTurn(bob, ann);
        bob.Go("click bt_next_turn");
        MyTurn(ann, bob);
        ann.Go("press bt_left");                                                      // 1.5 units to the edge
        ann.Wait(5);
        bob.Wait(1);
        Assert.Contains("turn_end_failed \"Defeat\"", ann.WaitFor("Defeat"));
        Assert.Contains("turn_end_succeed \"Victory\"", bob.Wait(1) + bob.Screen());
        Assert.True((bool)TankOf(run, "ann").dead);
    }

    [Fact]
    public void the_ai_tank_moves_towards_its_target_aims_and_fires_on_its_turn()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        MyTurn(h);
        h.Go("click bt_next_turn");
        string log = "";
        for (int i = 0; i < 60 && !log.Contains("onAiFireNotice: "); i++)
            log += h.Wait(1);
        Assert.Contains("onAiFireNotice: " + Ai(run).id + " 101", log);              // the main gun, aimed by the client
        Assert.True(Ai(run).position.x < 6f);                                         // it came nearer
        MyTurn(h);
    }

    [Fact]
    public void giving_up_loses_the_battle_shows_the_result_and_leads_back_to_the_hall()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        Account a = run.server.accounts["ann"];
        a.props["score"] = 100;
        MyTurn(h);
        h.Go("press bt_quit");
        Assert.Contains("turn_end_failed \"Defeat\"", h.WaitFor("Defeat"));
        string result = h.WaitFor("BalanceInfo");
        Assert.Contains("txt_name \"ann\"", result);
        Assert.Contains("txt_delta_score \"10\"", result);
        Assert.Contains("img_status <status_lost>", result);
        Assert.Contains("img_delta_score <arrow_down>", result);
        Assert.Contains("txt_delta_exp \"+10\"", result);
        Assert.Contains("txt_delta_coins \"+50\"", result);
        Assert.Contains("txt_delta_coins \"+100\"", result);                          // the AI tank won
        h.Go("click bt_close");
        h.WaitFor("bt_ready");                                                        // back in the hall, in the room
        Assert.Equal((90, 10u, 50UL), ((int)a.props["score"], (uint)a.props["exp"], (ulong)a.props["money"]));
        h.Go("click bt_ready");                                                       // again, with the tank's prefab loaded
        h.WaitFor("bt_ensure");
        h.Go("click bt_ensure");
        MyTurn(h);
    }

    [Fact]
    public void the_gun_keeps_its_limits_the_power_charges_and_the_other_host_sees_the_shot()
    {
        using var run = new GameRun();
        var (ann, bob) = Duel(run);
        Assert.Contains("txt_angle \"40°\"", MyTurn(ann, bob));                      // midway between 10 and 70
        ann.Go("press bt_up");
        ann.Wait(1);
        ann.Go("release bt_up");
        Assert.Contains("txt_angle \"70°\"", ann.Screen());
        ann.Go("press bt_down");
        ann.Wait(2);
        ann.Go("release bt_down");
        Assert.Contains("txt_angle \"10°\"", ann.Screen());
        ann.Go("click bt_maingun");                                                   // the vice gun: three small shells
        Fire(ann, 1.6f);
        string aim = MyTurn(bob, ann);                                                // once the shells are gone
        Assert.Contains("tank" + TankOf(run, "ann").id + "收到事件触发消息", aim);    // Bob's client fired Ann's shot too
        TankOf(run, "bob").Set("wind", 0f);
        Fire(bob, 1.6f);                                                              // Bob, on the right, faces Ann
        Assert.Contains("txt_hurt \"<color=#FF4A4AFF>-300</color>\"", bob.WaitFor("txt_hurt"));
        Assert.Equal(700f, TankOf(run, "ann").props["hp"]);
    }

    [Fact]
    public void the_wind_changes_each_turn_an_ai_room_ignores_it_and_a_wave_shot_flies_its_own_track()
    {
        using var run = new GameRun();
        var (ann, bob) = Duel(run);
        Gauge(MyTurn(ann, bob), TankOf(run, "ann"));
        ann.Go("click bt_next_turn");
        Gauge(MyTurn(bob, ann), TankOf(run, "bob"));

        GameHost h = Practice(run, "cat", 2);                                        // Hornet: a wave shot
        Gauge(MyTurn(h), TankOf(run, "cat"));
        Fire(h, 1.6f);                                                                // as if there were no wind
        Assert.Contains("txt_hurt \"<color=#FF4A4AFF>-250</color>\"", h.WaitFor("txt_hurt"));

        GameHost dan = Practice(run, "dan", 3);                                      // Mammoth's mine leaves its own tank whole
        MyTurn(dan);
        dan.Go("click bt_maingun");
        Fire(dan, 1.6f);
        dan.WaitFor("enemy \"Enemy's turn\"");
        Assert.Equal(1200f, TankOf(run, "dan").props["hp"]);
    }

    /// <summary>The wind gauge shows the tank's wind: its right bar for a wind to the right, its left bar (from -1)
    /// for one to the left.</summary>
    static void Gauge(string screen, BattleArea.Tank tank)
    {
        float wind = (float)tank.props["wind"];
        if (wind == 0) wind = 0;                                                      // a wind of -0 reaches the client as 0
        string gauge = wind >= 0 ? "sl_wind_r [" + (wind / 2.5f).ToString("0.00") : "sl_wind_l [" + (-wind / 2.5f - 1).ToString("0.00");
        screen = screen.Substring(screen.LastIndexOf("> screen"));
        Assert.True(screen.Contains(gauge), "wind " + wind + "\n" + screen);
    }
}
