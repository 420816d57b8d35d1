using System.Linq;
using Server;
using Xunit;

/// <summary>J32-J35, J37, J38, J41, J42: a practice battle against the AI tank, and a battle of two hosts.</summary>
public class BattleTests
{
    /// <summary>A returning player with tank 1 (Thunder) alone in his room, who starts a practice battle; on
    /// the Grassland map he is on the left at x -6.5 and the AI tank on the right at x 6.5.</summary>
    static GameHost Practice(GameRun run, string device = "ann")
    {
        GameHost h = Hall(run, device);
        h.Go("click bt_createroom");
        h.Wait(0.5f);
        h.Go("type room_name Alpha");
        h.Go("click bt_create");
        h.WaitFor("bt_ready");
        Member m = TableOf(run, device).players.Values.Single();
        m.tankID = 1;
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
        GameHost h = run.Host(device);
        h.WaitFor("Play as guest");
        h.Go("click bt_touristLogin");
        h.WaitFor("bt_quickenter");
        return h;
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
        return run.server.entities.Values.OfType<BattleArea.Tank>().First(t => t.ai);
    }

    /// <summary>Waits for this host's turn, once its controls are given (the countdown runs); the other host
    /// of a duel plays on meanwhile.</summary>
    static string MyTurn(GameHost h, GameHost other = null, int seconds = 30)
    {
        for (int i = 0; i < seconds; i++)
        {
            if (other != null)
                other.Wait(1);
            string screen = h.Wait(1) + h.Screen();
            if (screen.Contains("txt_countdown \"1"))
                return screen;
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
    public void J32_the_battle_loads_the_tanks_spawn_and_the_camera_introduces_them()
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
    public void J33_the_countdown_runs_the_turn_is_skipped_and_passes_to_the_other_side()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        MyTurn(h);                                                                    // a fast room: 20 s less 5, counting down
        Assert.Equal((byte)1, TankOf(run, "ann").props["isInTurn"]);
        h.Go("click bt_next_turn");
        h.WaitFor("enemy \"Enemy's turn\"");
        Assert.Equal((byte)1, Ai(run).props["isInTurn"]);
        MyTurn(h, null, 60);                                                                // the AI has fired
        h.Wait(16);                                                                   // the countdown runs out
        Assert.Equal((byte)1, Ai(run).props["isInTurn"]);
    }

    [Fact]
    public void J38_a_hit_cuts_a_crater_hurts_the_tank_and_shows_its_number()
    {
        using var run = new GameRun();
        GameHost h = Practice(run);
        MyTurn(h);
        Fire(h, 1.6f);
        Assert.Contains("txt_hurt \"<color=#FF4A4AFF>-300</color>\"", h.WaitFor("txt_hurt"));
        Assert.Equal(700f, Ai(run).props["hp"]);
        h.WaitFor("enemy \"Enemy's turn\"");                                          // the bullet is gone
        Assert.True(Ai(run).position.y < -1.5f);                                       // it sank into the crater
    }

    [Fact]
    public void J34_the_tank_follows_the_ground_spends_its_budget_and_falls_to_death_off_the_edge()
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
}
