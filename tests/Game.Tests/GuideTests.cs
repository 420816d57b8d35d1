/*
 * Drives new tourists through the first-login tutorial and checks the server account afterwards:
 * the full path from naming through the guided practice win to the hall, a resume in the hall for
 * an account whose props put it past the battle, and a refused name that keeps the player on the
 * naming step.
 */
using Xunit;

/// <summary>The tutorial a new player goes through before the hall.</summary>
public class GuideTests
{
    [Fact]
    public void NewTouristGoesThroughTheTutorialToTheHall()
    {
        using var run = new GameRun();
        // Nothing sets hasFinishGuide for dev1 beforehand, as run.Returning would, so the tourist
        // login leads into the tutorial.
        GameHost h = run.Host("dev1");
        h.Tourist();
        h.WaitFor("GuideModifyName");
        h.Do("type GuideModifyName/bg/InputField Rookie");
        h.Do("click GuideModifyName/bg/ok");
        h.WaitFor("Tap the Practice Room");
        h.Do("click Guide_TextPanel_EN(Clone)"); // the tip sits on the practice room
        h.WaitFor("Press Ready");
        h.Do("click bt_ready");
        Assert.Contains("开始加载场景 Desert", h.Wait(1)); // the practice room's map 2
        h.WaitFor("guide_power_mark");
        h.Do("press bt_power");
        h.Wait(1.5f);
        h.Do("release bt_power");                // the power snaps to the mark: a hit
        h.WaitFor("-300</color>");
        h.WaitFor("Victory");
        // The +100 on the result panel is the same 100 gold that the account's money holds below.
        Assert.Contains("\"+100\"", h.WaitFor("BalancePanel"));
        h.Do("click BalancePanel/bt_close");
        h.WaitFor("GiftBagButton");

        Server.Account a = run.server.accounts["dev1"];
        Assert.Equal((byte)1, a.props["hasFinishGuide"]);
        Assert.Equal("Rookie", a.props["name"]);
        Assert.Equal(100UL, a.props["money"]);
        h.Do("quit");

        // The same device name reuses its data folder and the server's dev1 account, so this start
        // must go straight to the hall.
        GameHost again = run.Host("dev1");
        again.Tourist();
        string hall = again.WaitFor("GiftBagButton");
        Assert.DoesNotContain("GuideModifyName", hall);
    }

    [Fact]
    public void PlayerWhoLeftAfterTheBattleResumesInTheHall()
    {
        using var run = new GameRun();
        Server.Account a = run.server.Create("dev1", "TOURIST_PASSWORD_PLACEHOLDER");
        // The account is made with no hasFinishGuide; the login itself must set it, as the last
        // assertion checks.
        a.props["curGuideSection"] = 1;
        GameHost h = run.Host("dev1");
        h.Tourist();
        string hall = h.WaitFor("GiftBagButton");
        Assert.DoesNotContain("GuideModifyName", hall);
        Assert.DoesNotContain("Practice Room", hall);
        Assert.Equal((byte)1, a.props["hasFinishGuide"]);
    }

    [Fact]
    public void TakenNameKeepsTheNewPlayerOnTheNamingStep()
    {
        using var run = new GameRun();
        run.Returning("old").props["name"] = "Rookie";
        GameHost h = run.Host("dev1");
        h.Tourist();
        h.WaitFor("GuideModifyName");
        h.Do("type GuideModifyName/bg/InputField Rookie");
        h.Do("click GuideModifyName/bg/ok");
        string screen = h.WaitFor("This name is already taken.");
        Assert.Contains("GuideModifyName", screen);
        Assert.DoesNotContain("Tap the Practice Room", screen);
        Assert.Equal("", run.server.accounts["dev1"].props["name"]);
    }
}
