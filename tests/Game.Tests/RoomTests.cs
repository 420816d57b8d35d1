/*
 * Exercises the room flow end to end: tests seat returning players in the hall, drive their hosts
 * through clicks and typed input, then check the screen text and the server's RoomArea table. The
 * helpers build on one another. Enter prepares an account and reaches the hall. Create opens a
 * room and waits for the ready button. Pair puts a second player in by quick join or by search and
 * password. TableOf reads the table the server holds for a device's account. Most clicks go
 * through Go, so a command naming a missing object fails the test at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Server;
using Xunit;

/// <summary>The room list, create, join, search, quick join, seats, settings, tank and camp, ready and
/// leave, practice against the AI.</summary>
public class RoomTests
{
    /// <summary>
    /// Path prefix of the cloned input panel; its bt_ok confirms both the room-number search and
    /// the password prompt.
    /// </summary>
    const string Input = "RoomInputPanel(Clone)/img_bg/";

    /// <summary>A returning player in the hall.</summary>
    static GameHost Enter(GameRun run, string device, string name, int score = 0, List<object> tanks = null)
    {
        // Name and score are set on the returning account before the host enters the hall, so the
        // room list and the score-range checks see them. The default score of 0 lies below the
        // 1000..1999 range used later.
        Account a = run.Returning(device);
        a.props["name"] = name;
        a.props["score"] = score;
        if (tanks != null) a.data["tanks"] = tanks;                   // kept as the shop keeps them
        return run.InHall(device);
    }

    static void Create(GameHost h, string name, string pwd = "")
    {
        // The half-second wait lets the create panel appear before its fields are typed into. An
        // empty password leaves input_pwd untouched, and the helper returns only once bt_ready
        // shows.
        h.Go("click bt_createroom");
        h.Wait(0.5f);
        h.Go("type room_name " + name);
        if (pwd.Length > 0) h.Go("type input_pwd " + pwd);
        h.Go("click bt_create");
        h.WaitFor("bt_ready");
    }

    /// <summary>Ann's room "Alpha", Bob in it: by quick join, or by its number and password.</summary>
    static (GameHost, GameHost) Pair(GameRun run, string pwd = "")
    {
        GameHost ann = Enter(run, "ann", "Ann");
        GameHost bob = Enter(run, "bob", "Bob");
        Create(ann, "Alpha", pwd);
        // Without a password, quick join is enough because it takes the open room just made. With
        // one, the joiner searches by the table's number and answers the prompt.
        if (pwd.Length == 0)
            bob.Go("click bt_quickenter");
        else
        {
            Search(bob, TableOf(run, "ann").id);
            bob.WaitFor("Enter password");
            bob.Go("type input_field " + pwd);
            bob.Go("click " + Input + "bt_ok");
        }
        bob.WaitFor("bt_ready");
        return (ann, bob);
    }

    /// <summary>
    /// Types the number into the same input_field the password prompt uses, then confirms through
    /// the shared Input path.
    /// </summary>
    static void Search(GameHost h, int id)
    {
        h.Go("click bt_search");
        h.Go("type input_field " + id);
        h.Go("click " + Input + "bt_ok");
    }

    static Table TableOf(GameRun run, string device)
    {
        // Finds the room by the account's server id, not by the device key. It yields null while
        // the player is in no room, which the dirty-name test relies on.
        return run.server.Area<RoomArea>().TableOf(run.server.accounts[device].id);
    }

    [Fact]
    public void the_list_refreshes_by_itself_and_shows_the_six_newest_rooms()
    {
        using var run = new GameRun();
        // The watcher enters before the room exists, so its list can only show the room by
        // refreshing on its own.
        GameHost bob = Enter(run, "bob", "Bob");
        GameHost ann = Enter(run, "ann", "Ann");
        Create(ann, "Alpha");
        Assert.Contains("txt_num \"1/8\"", bob.WaitFor("txt_name \"Alpha\"", 12));   // no click: every 10 s

        RoomArea rooms = run.server.Area<RoomArea>();
        // Six rooms are made straight on the server with ids 1001 to 1006, each open to any score
        // (0..99999) and without a password. Being newer, they push the first room off a list that
        // holds six.
        for (int i = 1; i <= 6; i++)
        {
            Account x = run.server.Create("x" + i, "p");
            x.id = 1000 + i;
            x.props["name"] = "X" + i;
            rooms.createTable(x, "Extra" + i, 0, 99999, "");
        }
        bob.Go("click bt_refresh");
        // The output gathered during the one-second wait plus the current screen covers whatever
        // the refresh printed.
        string list = bob.Wait(1) + bob.Screen();
        Assert.Contains("txt_name \"Extra6\"", list);
        Assert.DoesNotContain("\"Alpha\"", list);
        Assert.Equal(6, Regex.Matches(list, "room_item").Count);
    }

    [Fact]
    public void create_a_room_with_clamped_score_tiers_and_no_dirty_name()
    {
        using var run = new GameRun();
        GameHost ann = Enter(run, "ann", "Ann");
        ann.Go("click bt_createroom");
        ann.Wait(0.5f);
        // The name field starts as the player's name plus "'s Room", the same pattern quick join
        // gives "Bob's Room".
        Assert.Contains("room_name [input \"Ann's Room\"]", ann.Screen());
        for (int i = 0; i < 4; i++) ann.Go("click bt_lowadd");        // four tiers: the low one stops at the top
        Assert.Contains("bt_lowadd [disabled]", ann.Screen());
        ann.Go("click bt_highreduce");                                // the high one goes down and takes the low one along
        ann.Go("type room_name you idiot");
        // This password survives the refused attempt: the second create only retypes the name, yet
        // the table ends up with pw.
        ann.Go("type input_pwd pw");
        ann.Go("click bt_create");
        ann.WaitFor("not allowed");
        Assert.Null(TableOf(run, "ann"));

        ann.Go("type room_name Alpha");
        ann.Go("click bt_create");
        string room = ann.WaitFor("bt_ready");
        Assert.Contains("txt_roomname \"Alpha\"", room);
        Assert.Contains("img_master", room);
        Assert.Contains("Text \"Start\"", room);
        Table t = TableOf(run, "ann");
        // Worked through: the low tier is pushed to its top and the high tier is lowered once, and
        // both land on 2000..2999.
        Assert.Equal((2000, 2999, "pw"), (t.minpoint, t.maxpoint, t.password));
        Assert.Equal(run.server.accounts["ann"].id, t.ownerID);
    }

    [Fact]
    public void a_listed_room_refuses_a_score_out_of_range_or_a_full_room_and_asks_its_password()
    {
        using var run = new GameRun();
        // The owner's score of 1500 fits the range built below, while the joiner starts at 0 and
        // is refused.
        GameHost ann = Enter(run, "ann", "Ann", 1500);
        GameHost bob = Enter(run, "bob", "Bob");
        ann.Go("click bt_createroom");
        ann.Wait(0.5f);
        ann.Go("click bt_lowadd");
        ann.Go("click bt_highreduce");
        ann.Go("click bt_highreduce");                                // scores 1000..1999
        ann.Go("type room_name Alpha");
        ann.Go("type input_pwd pw");
        ann.Go("click bt_create");
        ann.WaitFor("bt_ready");

        bob.Go("click bt_refresh");
        bob.WaitFor("txt_name \"Alpha\"");
        bob.Go("click room_item");
        bob.WaitFor("outside this room's range");

        // Setting the score straight on the server account puts the joiner at 1200, inside
        // 1000..1999, so the next refusal can only come from the seats.
        run.server.accounts["bob"].Set("score", 1200);
        for (int i = 1; i < 8; i++)                                   // the owner closes the other seats
        {
            // Each seat toggle gets 0.6 s to reach the server before the next click; with seats 1
            // to 7 closed, the list reads 1/1.
            ann.Go("click player_info_item" + i + "/img_bg");
            ann.Wait(0.6f);
        }
        bob.Go("click bt_refresh");
        bob.WaitFor("txt_num \"1/1\"");
        bob.Go("click room_item");
        bob.WaitFor("The room is full.");

        // Reopening seat 1 raises the count to 1/2, so the room can be joined again.
        ann.Go("click player_info_item1/img_bg");
        bob.Go("click bt_quickenter");                                // a room of his own, left at once: the room panel's
        bob.WaitFor("bt_ready");                                      // first showing closes any box (updateRoomInfo), and
        bob.Go("click bg_room_pew/bt_close");                                     // here the answer to a join comes before it
        bob.Go("click bt_refresh");
        bob.WaitFor("txt_num \"1/2\"");
        bob.Go("click room_item");
        bob.WaitFor("Enter password");
        // A wrong password is refused with a box, and the joiner stays at the list, able to click
        // the item again.
        bob.Go("type input_field no");
        bob.Go("click " + Input + "bt_ok");
        bob.WaitFor("Could not enter the room.");

        bob.Go("click room_item");
        bob.Go("type input_field pw");
        bob.Go("click " + Input + "bt_ok");
        Assert.Contains("txt_roomname \"Alpha\"", bob.WaitFor("player_info_item1"));
        Assert.Equal(2, TableOf(run, "ann").players.Count);
    }

    [Fact]
    public void search_a_room_by_number()
    {
        using var run = new GameRun();
        var (ann, bob) = Pair(run, "pw");                             // found, the password asked
        // The number is read while the owner is in the room, since TableOf looks the table up
        // through the owner's account.
        int id = TableOf(run, "ann").id;
        bob.Go("click bg_room_pew/bt_close");
        bob.WaitFor("bt_quickenter");

        ann.Go("click bt_modifypwd");
        // Confirming DelRoompwdPanel clears the password, which is why the search by number below
        // needs no prompt.
        ann.Go("click DelRoompwdPanel/img_bg/bt_ok");
        ann.Wait(1);
        Search(bob, id);                                              // an open room: straight in
        bob.WaitFor("txt_roomname \"Alpha\"");
        Assert.Equal(2, TableOf(run, "ann").players.Count);
        bob.Go("click bg_room_pew/bt_close");
        bob.WaitFor("bt_quickenter");

        bob.Go("click bt_search");                                    // after the room panel has loaded: its first showing closes boxes
        bob.Go("type input_field 4a2");                               // a number field: it keeps 42
        bob.Go("click " + Input + "bt_ok");
        bob.WaitFor("Room not found.");
    }

    [Fact]
    public void quick_join_takes_an_open_room_or_makes_one()
    {
        using var run = new GameRun();
        GameHost bob = Enter(run, "bob", "Bob");
        GameHost ann = Enter(run, "ann", "Ann");
        // With no open room yet, quick join makes one named after the player; the second player's
        // quick join then lands in that same room.
        bob.Go("click bt_quickenter");
        Assert.Contains("txt_roomname \"Bob's Room\"", bob.WaitFor("bt_ready"));
        ann.Go("click bt_quickenter");
        Assert.Contains("txt_roomname \"Bob's Room\"", ann.WaitFor("bt_ready"));
        bob.WaitFor("player_info_item1");
        Assert.Same(TableOf(run, "bob"), TableOf(run, "ann"));
    }

    [Fact]
    public void the_owner_closes_and_opens_seats_and_removes_a_player()
    {
        using var run = new GameRun();
        var (ann, bob) = Pair(run);
        Table t = TableOf(run, "ann");
        // Counting by Split: n matches give n+1 pieces, hence the minus one.
        Assert.Equal(2, ann.WaitFor("player_info_item1").Split("ui_tank_random").Length - 1);   // both seats: a random tank

        // The owner clicking another seat's image toggles it between Closed and Open. The
        // one-second waits let the server catch up before seats is read.
        ann.Go("click player_info_item2/img_bg");
        ann.Wait(1);
        Assert.Equal(Table.Closed, t.seats[2]);
        ann.Go("click player_info_item2/img_bg");
        ann.Wait(1);
        Assert.Equal(Table.Open, t.seats[2]);

        bob.Go("click player_info_item0/img_bg");                     // another player's info: no removing for him
        string info = bob.WaitFor("player_infoselect");
        Assert.Contains("bt_add_friend", info);
        Assert.DoesNotContain("bt_kick", info);

        // The owner clicking an occupied seat gets the kick button; kicking sends that player back
        // to the hall and frees the seat.
        ann.Go("click player_info_item1/img_bg");
        ann.WaitFor("bt_kick");
        ann.Go("click bt_kick");
        bob.WaitFor("bt_quickenter");
        Assert.Single(t.players);
        Assert.Equal(Table.Open, t.seats[1]);

        bob.Go("click bt_quickenter");                                // Bob back and ready, Ann leaves: Bob owns the room, not ready
        bob.WaitFor("bt_ready");
        bob.Go("click bt_ready");
        bob.WaitFor("Cancel");
        ann.Go("click bg_room_pew/bt_close");
        Assert.DoesNotContain("state_ready", bob.WaitFor("Text \"Start\""));
    }

    [Fact]
    public void the_owner_changes_the_settings_and_nobody_else_can()
    {
        using var run = new GameRun();
        var (ann, bob) = Pair(run, "pw");
        Table t = TableOf(run, "ann");

        // Clicks by the non-owner leave roundSpeed and itemOnOff at 1. The same two clicks by the
        // owner switch the joiner's screen to Slow and Items off.
        bob.Go("click bt_game_speed");
        bob.Go("click bt_itemswitch");
        bob.Wait(1);
        Assert.Equal((1, 1), (t.roundSpeed, t.itemOnOff));

        ann.Go("click bt_game_speed");
        ann.Go("click bt_itemswitch");
        bob.WaitFor("Text \"Slow\"");
        Assert.Contains("Text \"Items off\"", bob.Screen());

        ann.Go("click bt_modifypwd");
        // The password panel's title shows the current password to the owner.
        Assert.Contains("txt_title \"Password: pw\"", ann.WaitFor("DelRoompwdPanel"));
        ann.Go("click DelRoompwdPanel/img_bg/bt_ok");
        ann.Wait(1);
        Assert.Equal("", t.password);
        // Once the password is cleared, the change-password button is no longer shown.
        Assert.DoesNotContain("bt_modifypwd", ann.Screen());

        ann.Go("click bg_room_pew/bt_score");
        ann.WaitFor("SelectScorePanel");
        // After one press of the panel's low + and a click on the panel itself, the table reads
        // 1000..99999.
        ann.Go("click SelectScorePanel/img_bg/bt_lowadd");
        ann.Go("click SelectScorePanel");
        ann.Wait(1);
        Assert.Equal((1000, 99999), (t.minpoint, t.maxpoint));

        ann.Go("click bt_map_item");
        ann.WaitFor("Map_item");
        ann.Go("click content/Map_item(Clone)#2");                   // after the random map: Grassland, Desert
        bob.WaitFor("txt_mapname \"Desert\"");
        Assert.Equal(2, t.sceneid);
    }

    [Fact]
    public void the_picker_allows_an_owned_tank_or_random_and_sets_tank_and_camp()
    {
        using var run = new GameRun();
        // The account owns one tank, stored with database id 7 and tank id 2; the picker shows
        // other tank ids locked.
        GameHost ann = Enter(run, "ann", "Ann", 0, new List<object> { new Dictionary<string, object> { { "tankDBID", 7UL }, { "tankID", 2u } } });
        Create(ann, "Alpha");
        Member me = TableOf(run, "ann").players[run.server.accounts["ann"].id];

        ann.Go("click player_info_item0/img_bg");
        Assert.Contains("select_tank", ann.WaitFor("slider0"));
        // While the picker is open the member's state reads 5; after confirming it reads 2.
        Assert.Equal(5, me.state);
        ann.Go("click tank_item1");                                   // not owned
        string picker = ann.Wait(0.5f) + ann.Screen();
        Assert.Contains("slider0 [0.83]", picker);                    // hp 1000 of TankDataMaxInfoTable's 1200
        Assert.Contains("img_tank_lock", picker);
        Assert.Contains("bt_ok [disabled]", picker);
        ann.Go("click tank_item2");
        picker = ann.Wait(0.5f) + ann.Screen();
        Assert.Equal(2, Regex.Matches(picker, "img_select").Count);   // the marks of the chosen tank and camp
        Assert.DoesNotContain("img_tank_lock", picker);
        Assert.DoesNotContain("bt_ok [disabled]", picker);
        // Clicking img_camp2 stores camp 3, and the seat then shows camp_3. The stored 7UL comes
        // back as tankDBID 7L.
        ann.Go("click img_camp2");
        ann.Go("click select_tank/bt_ok");
        ann.WaitFor("bt_ready");
        ann.Wait(1);
        Assert.Equal((2, 7L, 3, 2), (me.tankID, me.tankDBID, me.camp, me.state));
        Assert.Contains("img_camp <camp_3>", ann.Screen());

        ann.Go("click bt_ready");                                     // a practice battle, given up: the tank is still his
        ann.WaitFor("bt_ensure");
        ann.Go("click bt_ensure");
        // Waits up to 60 s for a countdown value starting with 1.
        ann.WaitFor("txt_countdown \"1", 60);
        ann.Go("press bt_quit");
        // The result panel has to be closed before the room's ready button is back.
        ann.WaitFor("BalanceInfo");
        ann.Go("click bt_close");
        ann.WaitFor("bt_ready");
        ann.Go("click player_info_item0/img_bg");
        ann.WaitFor("slider0");
        ann.Go("click tank_item2");
        Assert.DoesNotContain("img_tank_lock", ann.Wait(0.5f) + ann.Screen());
    }

    [Fact]
    public void others_ready_then_the_owner_starts_and_a_player_leaves()
    {
        using var run = new GameRun();
        var (ann, bob) = Pair(run);
        // While the other player is not ready, the owner's start button stays disabled.
        Assert.Contains("bt_ready [disabled]", ann.WaitFor("player_info_item1"));

        // Leaving and coming back by quick join returns the player to the same table.
        bob.Go("click bg_room_pew/bt_close");
        bob.WaitFor("bt_quickenter");
        Table t = TableOf(run, "ann");
        Assert.Single(t.players);
        bob.Go("click bt_quickenter");
        bob.WaitFor("bt_ready");

        bob.Go("click bt_ready");
        Assert.Contains("Text \"Cancel\"", bob.WaitFor("Cancel"));
        ann.Wait(1);
        Assert.DoesNotContain("bt_ready [disabled]", ann.Screen());
        // Once every other player is ready, the owner's button starts the game and the table moves
        // to StateGame.
        ann.Go("click bt_ready");
        ann.Wait(1);
        Assert.Equal(Table.StateGame, t.state);
    }

    [Fact]
    public void alone_in_a_room_the_owner_is_offered_practice_against_the_ai()
    {
        using var run = new GameRun();
        GameHost ann = Enter(run, "ann", "Ann");
        Create(ann, "Alpha");
        ann.Wait(16);                                                 // the hint after 15 s, once
        string hint = ann.Screen();
        Assert.Contains("MaskBG", hint);
        Assert.Contains("Guide_arrow_1", hint);                       // its arrow at the ready button
        // AIGuide in the account's userconfig marks the hint as shown.
        Assert.Contains("AIGuide", (string)run.server.accounts["ann"].props["userconfig"]);

        // Alone in the room, pressing ready asks about practice instead of starting; confirming
        // sets the table's ai flag and starts the game.
        ann.Go("click bt_ready");
        ann.WaitFor("Practise against the computer?");
        ann.Go("click bt_ensure");
        ann.Wait(1);
        Table t = TableOf(run, "ann");
        Assert.True(t.ai);
        Assert.Equal(Table.StateGame, t.state);
    }
}

/// <summary>
/// Host extension used by the room and shop tests.
/// </summary>
static class RoomCommands
{
    /// <summary>A host command that must find its object.</summary>
    public static string Go(this GameHost h, string command)
    {
        string output = h.Do(command);
        // The prepended newline lets an error on the very first output line match "\nerror: " too.
        Assert.DoesNotContain("\nerror: ", "\n" + output);
        return output;
    }
}
