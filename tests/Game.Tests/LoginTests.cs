/*
 * Drives hosts against the run's server through account login, retry, tourist and published
 * starts. It then checks what the server records and what the screen shows after a kick, a lost
 * server and a quit. Accounts are made on the server or marked as returning before any host
 * starts. Each test then polls the screen text with WaitFor until the expected label appears.
 */
using System.Threading;
using Xunit;

/// <summary>Log in, session bookkeeping, disconnect, kick and quit.</summary>
public class LoginTests
{
    [Fact]
    public void returning_player_logs_in_with_account_and_as_tourist_and_a_wrong_password_offers_retry()
    {
        using var run = new GameRun();
        // hasFinishGuide is stored as a byte and money and cash as ulong; the hall later shows the
        // 1200 and 35 as plain text.
        Server.Account bob = run.server.Create("bob", "pw1");
        bob.props["hasFinishGuide"] = (byte)1;
        bob.props["money"] = 1200UL;
        bob.props["cash"] = 35UL;
        run.Returning("phone").props["name"] = "Guest";

        GameHost wrong = run.Host("wrong");
        wrong.LogIn("", "");                                      // nothing typed: refused, no account made
        wrong.WaitFor("Retry");
        Assert.False(run.server.accounts.ContainsKey(""));
        wrong.Do("click bt_cancle");
        wrong.LogIn("bob", "nope");
        string box = wrong.WaitFor("Retry");
        Assert.Contains("txt_desc \"Could not reach the server.\"", box);
        wrong.Do("click bt_ensure");                              // retry sends the saved login again
        // The two seconds let the second refusal arrive, so the cancel button is back on screen.
        wrong.Wait(2);
        Assert.Contains("bt_cancle", wrong.Screen());
        wrong.Do("click bt_cancle");
        Assert.Contains("bt_touristLogin", wrong.Screen());

        GameHost h = run.Host("bob-phone");
        h.LogIn("bob", "pw1", "Bobby");
        string hall = h.WaitFor("txt_name \"Bobby\"");            // the typed name is set on entering the hall
        Assert.Contains("Text \"1200\"", hall);
        Assert.Contains("Text \"35\"", hall);
        Assert.Contains("txt_level \"1\"", hall);
        // The name typed at login reaches the server account as well as the hall label.
        Assert.Equal("Bobby", (string)bob.props["name"]);

        GameHost tourist = run.Host("phone");
        tourist.Tourist();
        tourist.WaitFor("txt_name \"Guest\"");
    }

    [Fact]
    public void a_published_start_logs_in_by_itself_through_quicksdk_as_the_channel_user()
    {
        using var run = new GameRun();
        run.Returning("phone");                                   // the device has played as a tourist
        run.Host("phone", published: true).WaitFor("GuideModifyName");   // no button touched: the channel's new user starts the tutorial
    }

    [Fact]
    public void the_device_id_is_sent_after_login()
    {
        using var run = new GameRun();
        Server.Account a = run.Returning("tablet");
        GameHost h = run.Host("tablet");
        h.Tourist();
        h.WaitFor("MainPanel");
        // The device key given to Host is what the server stores under deviceID.
        Assert.Equal("tablet", a.data["deviceID"]);
    }

    [Fact]
    public void a_second_login_kicks_the_first_a_lost_server_leads_back_to_login_and_escape_quits()
    {
        using var run = new GameRun();
        run.server.Create("amy", "pw").props["hasFinishGuide"] = (byte)1;
        // Both hosts log in to the one account, and it is the second login that kicks the first.
        GameHost first = LogIn(run, "amy-phone"), second = LogIn(run, "amy-tablet");
        first.WaitFor("Play as guest");                          // kicked: straight back to login
        Assert.DoesNotContain("MainPanel", first.Screen());

        run.server.Stop();
        second.WaitFor("Connection lost");
        second.Do("click bt_ok");
        second.WaitFor("Play as guest");

        second.Do("key Escape");
        second.WaitFor("Quit the game?");
        second.Do("click bt_ensure");
        // Polls for up to 5 seconds, 50 steps of 100 ms, before asserting that the host has ended.
        for (int i = 0; i < 50 && !second.Ended; i++) Thread.Sleep(100);
        Assert.True(second.Ended);
    }

    /// <summary>
    /// Logs the shared account in on a new device and runs CloseReminder before returning, so both
    /// hosts in the kick test take the same path.
    /// </summary>
    static GameHost LogIn(GameRun run, string device)
    {
        GameHost h = run.Host(device);
        h.LogIn("amy", "pw");
        h.CloseReminder();
        return h;
    }
}
