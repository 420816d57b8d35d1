using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Room invites, friends, text chat, battle chat: two or more players on one server.
/// Players get the database ids 100000001, 100000002, ... in the order made, their codes too.</summary>
public class FriendTests
{
    static Server.Account Player(GameRun run, string device, string name, int score = 0)
    {
        Server.Account a = run.Returning(device);
        a.props["name"] = name;
        a.props["score"] = score;
        return a;
    }

    static GameHost LogIn(GameRun run, string device)
    {
        return run.InHall(device);
    }

    /// <summary>Ann and Ben, friends, and Carl, in the hall.</summary>
    static (GameHost, GameHost, GameHost) FriendsAndCarl(GameRun run)
    {
        Player(run, "ann", "Ann").data["friends"] = new List<object> { 100000002UL };
        Player(run, "ben", "Ben").data["friends"] = new List<object> { 100000001UL };
        Player(run, "carl", "Carl");
        return (LogIn(run, "ann"), LogIn(run, "ben"), LogIn(run, "carl"));
    }

    static void Room(GameHost owner)
    {
        owner.Go("click bt_createroom");
        owner.Wait(0.5f);
        owner.Go("type room_name Alpha");
        owner.Go("click bt_create");
        owner.WaitFor("bt_ready");
    }

    static void AddByCode(GameHost h, string code)
    {
        h.Go("click bt_add_friend");
        h.Wait(0.5f);
        h.Go("type input_friend_name_field " + code);
        h.Go("click AddFriendPanel/img_bg/bt_ok");
    }

    [Fact]
    public void add_by_code_reject_accept_see_online_state_and_score_and_delete()
    {
        using var run = new GameRun();
        Player(run, "ann", "Ann");
        Player(run, "ben", "Ben", 2000);
        GameHost ann = LogIn(run, "ann"), ben = LogIn(run, "ben");
        ann.Go("click bt_friend");
        ann.Wait(1);

        AddByCode(ann, "10000000B");                               // a number field: it keeps 8 digits, a wrong length; and one's own code
        ann.WaitFor("Please enter a 9-digit ID.");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");
        AddByCode(ann, "100000001");
        ann.WaitFor("You cannot add yourself.");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");
        ann.Go("click AddFriendPanel/img_bg/bt_cancel");
        AddByCode(ann, "100000099");                               // the server refuses an unknown code
        ann.WaitFor("No player has this ID.");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");

        AddByCode(ann, "100000002");
        ben.Wait(1);
        Assert.Contains("img_new", ben.Screen());                  // the friend button's red dot
        ben.Go("click bt_friend");
        Assert.Contains("txt_name \"Ann\"", ben.WaitFor("Friend requests (1)"));
        ben.Go("click bt_refuse");
        ben.Wait(1);
        Assert.DoesNotContain("friend_inviteitem", ben.Screen());

        AddByCode(ann, "100000002");
        ben.WaitFor("friend_inviteitem");
        AddByCode(ben, "100000001");                               // Ann has asked: a tip, no request back
        ben.WaitFor("This player has already sent you a request.");
        ben.Go("click MsgboxPanel/img_bg/bt_ok");
        ben.Go("click AddFriendPanel/img_bg/bt_cancel");
        ben.Go("click bt_agree");
        string list = ben.WaitFor("Friends (1/1)");
        Assert.Contains("Text \"<color=#8CFF4AFF>Ann</color>\"", list);
        Assert.Contains("txt_state \"In hall\"", list);
        Assert.DoesNotContain("friend_inviteitem", list);
        list = ann.WaitFor("Friends (1/1)");
        Assert.Contains("txt_state \"In hall\"", list);
        Assert.Contains("img_rank <score_3>", list);               // Ben's score 2000 is in the third band
        AddByCode(ann, "100000002");
        ann.WaitFor("You are already friends.");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");
        ann.Go("click AddFriendPanel/img_bg/bt_cancel");

        Room(ben);                                                 // Ben at a table, then he loses a practice battle: 1990, the second band
        ann.WaitFor("txt_state \"In room\"");
        ben.Go("click bt_ready");
        ben.WaitFor("bt_ensure");
        ben.Go("click bt_ensure");
        ann.WaitFor("txt_state \"In battle\"");
        ben.WaitFor("Your turn");
        ben.Go("press bt_quit");
        ann.WaitFor("img_rank <score_2>");

        ben.Do("quit");                                            // Ben goes offline
        list = ann.WaitFor("Friends (0/1)");
        Assert.Contains("txt_state \"Offline\"", list);

        ann.Go("click bt_del_friend");                             // delete mode, the row's delete, the confirm box
        ann.Go("click friend_infoitem/bt_del");
        ann.WaitFor("Remove Ben from your friends?");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");
        ann.WaitFor("Friends (0/0)");
        Assert.Empty((System.Collections.IList)run.server.accounts["ben"].data["friends"]);
    }

    [Fact]
    public void hall_chat_with_cooldown_and_dirty_words_private_chat_with_tip_and_offline_notice()
    {
        using var run = new GameRun();
        var (ann, ben, carl) = FriendsAndCarl(run);

        ann.Go("type bg_chat/input_chat hello you idiot");          // the hall: every other player, dirty words as *
        Assert.Contains("Name \"<color=#8BD6FE>[You]：</color>\"", ann.Screen());
        Assert.Contains("hello you *", ann.Screen());
        Assert.Contains("hello you *", ben.WaitFor("[Ann]"));
        Assert.Contains("hello you *", carl.WaitFor("[Ann]"));
        ann.Go("type bg_chat/input_chat too soon");                  // within 3 seconds: not sent
        ann.Wait(1);
        Assert.Contains("[input \"too soon\"]", ann.Screen());
        Assert.DoesNotContain("too soon", ben.Screen());
        ann.Wait(2);
        ann.Go("type bg_chat/input_chat now");
        ben.WaitFor("now</color>");

        ann.Go("click bt_friend");                                  // private: the friend's row opens the chat
        ann.Wait(1);
        ann.Go("click friend_infoitem");
        ann.WaitFor("Chat with Ben");
        ann.Go("type FriendChatPanel/input_chat hi Ben");
        Assert.Contains("txt_msg \"Ann: hi Ben\"", ben.WaitFor("bg_msg"));   // Ben's friend tip
        Assert.Contains("img_new", ben.Screen());
        Assert.DoesNotContain("hi Ben", carl.Screen());
        ben.Go("click bt_friend");                                  // the unread line opens its chat
        Assert.Contains("<color=#8CFF4AFF>hi Ben</color>", ben.WaitFor("Chat with Ann"));
        ben.Go("type FriendChatPanel/input_chat hi Ann");
        ann.WaitFor("<color=#8CFF4AFF>hi Ann</color>");

        ben.Do("quit");                                             // to an offline friend: the local notice only
        ann.WaitFor("Friends (0/1)");
        ann.Go("type FriendChatPanel/input_chat still there?");
        Assert.Contains("<color=#EA5D4AFF>Ben is offline.</color>", ann.Screen());
        ann.Go("click bt_del_friend");                              // a friend just removed, before the list's refresh closes the chat
        ann.Go("click friend_infoitem/bt_del");
        ann.WaitFor("Remove Ben from your friends?");
        ann.Go("click MsgboxPanel/img_bg/bt_ok");
        ann.Go("type FriendChatPanel/input_chat bye");
        string chat = ann.Screen();
        Assert.Contains("input_chat [input \"\"]", chat.Substring(chat.IndexOf("FriendChatPanel")));   // handled as offline, nothing sent
    }

    [Fact]
    public void invite_a_friend_to_the_room_who_rejects_then_accepts_and_J18_room_chat()
    {
        using var run = new GameRun();
        var (ann, ben, carl) = FriendsAndCarl(run);
        Room(ann);
        carl.Go("click bt_quickenter");
        carl.WaitFor("bt_ready");

        ann.Go("type room_chat/input_chat hi room");                // the room: only the others at the table
        Assert.Contains("hi room", carl.WaitFor("[Ann]"));
        Assert.DoesNotContain("hi room", ben.Screen());

        ann.Go("click bt_inviteFriend");                             // the friend panel shows the invite on a friend in the hall
        ann.Wait(1);
        ann.Go("click friend_infoitem/bt_view");
        ben.WaitFor("Ann invites you to a battle.");
        ann.WaitFor("img_invite");                                   // the seat's arrow, till the invite ends
        ben.Go("click MsgboxPanel/img_bg/bt_cancle");
        ann.Wait(1);
        Assert.Empty(run.server.Area<Server.RoomArea>().TableOf(run.server.accounts["ann"].id).invites);
        Assert.DoesNotContain("img_invite", ann.Screen());
        ann.Go("click friend_infoitem/bt_view");
        ben.WaitFor("Ann invites you to a battle.");
        ben.Go("click MsgboxPanel/img_bg/bt_ensure");
        Assert.Contains("txt_roomname \"Alpha\"", ben.WaitFor("bt_ready"));
        Assert.Equal(3, run.server.Area<Server.RoomArea>().TableOf(run.server.accounts["ben"].id).players.Count);
    }

    [Fact]
    public void an_invite_that_comes_under_the_task_reminder_counts_down_once_it_is_closed()
    {
        using var run = new GameRun();
        Player(run, "ann", "Ann").data["friends"] = new List<object> { 100000002UL };
        Player(run, "ben", "Ben").data["friends"] = new List<object> { 100000001UL };
        GameHost ann = LogIn(run, "ann"), ben = run.Host("ben");
        ben.LogIn("ben", "nope");                                    // the box has shown once: Retry
        ben.WaitFor("Retry");
        ben.Go("click bt_cancle");
        ben.Tourist();
        ben.WaitFor("DailytaskTipsPanel");
        Room(ann);
        ann.Go("click bt_inviteFriend");
        ann.Wait(1);
        ann.Go("click friend_infoitem/bt_view");
        ben.Wait(2);                                                 // the invite comes under the reminder
        ben.Go("click DailytaskTipsPanel");
        Assert.Matches("txt_title \"Tip: 1\\ds\"", ben.WaitFor("Ann invites you to a battle."));
    }

    [Fact]
    public void battle_chat_to_the_team_and_to_all_and_the_watcher_and_J17_add_from_the_result_rows()
    {
        using var run = new GameRun();
        var (ann, ben, carl) = FriendsAndCarl(run);
        Player(run, "dan", "Dan");
        GameHost dan = LogIn(run, "dan");
        Room(ann);
        ben.Go("click bt_quickenter");
        carl.Go("click bt_quickenter");
        carl.WaitFor("bt_ready");
        Server.Table t = run.server.Area<Server.RoomArea>().TableOf(run.server.accounts["ann"].id);
        t.sceneid = 1;
        foreach (Server.Member m in t.players.Values) { m.tankID = 1; m.camp = m.account.accountName == "carl" ? 2 : 1; }
        ben.Go("click bt_ready");
        carl.Go("click bt_ready");
        carl.WaitFor("Cancel");
        ann.Wait(1);
        ann.Go("click bt_ready");
        Assert.Contains("Text \"Team\"", ann.WaitFor("bt_channeltype"));      // Ann has a teammate, Carl none
        Assert.Contains("Text \"All\"", carl.WaitFor("bt_channeltype"));
        ben.WaitFor("bt_channeltype");
        dan.Go("click bt_search");                                   // Dan watches
        dan.Go("type input_field " + t.id);
        dan.Go("click RoomInputPanel(Clone)/img_bg/bt_ok");
        dan.WaitFor("Watch");
        dan.Go("click bt_ready");
        dan.WaitFor("bg_watch_title");

        ann.Go("type GameChatPanel/input_chat go left");             // the team channel: Ben, not Carl nor the watcher
        Assert.DoesNotContain("<color=#5A5959>go left", ben.WaitFor("go left"));   // the team style, not the hall's
        Assert.DoesNotContain("go left", carl.Screen() + dan.Screen());
        Assert.Single(Regex.Matches(ann.Screen(), "go left"));   // no echo of one's own line
        carl.Go("type GameChatPanel/input_chat good luck");          // all: both of the other camp and the watcher
        Assert.DoesNotContain("<color=#5A5959>good luck", ann.WaitFor("good luck"));   // drawn as team lines are
        ben.WaitFor("good luck");
        dan.WaitFor("good luck");
        Assert.DoesNotContain("good luck", ann.Wait(8) + ann.Screen());           // and fading as they do

        for (int i = 0; i < 30 && Regex.IsMatch(carl.Screen(), @"bt_quit[^\n]*\[disabled\]"); i++)
            foreach (GameHost h in new[] { ann, ben, carl }) h.Wait(1);             // till the introduction is over
        carl.Go("press bt_quit");                                    // Carl gives up; Ann adds him from his result row
        ann.WaitFor("BalanceInfo", 60);
        ann.Go("click btn_add_friend");
        ann.WaitFor("Friend request sent.");
        Assert.True(((Dictionary<string, object>)run.server.accounts["carl"].data["requests"]).ContainsKey("100000001"));
    }
}
