/*
 * Starts hosts under a chosen language code and checks which texts and image names the login page,
 * the message box and the hall show. It then checks that usage weights written to a device's data
 * folder on quit are read back by the next host started on that device.
 */
using System.IO;
using Xunit;

/// <summary>Language and resources.</summary>
public class LanguageAndResourceTests
{
    [Fact]
    public void the_language_option_picks_the_texts_and_images_of_login_message_box_and_hall()
    {
        using var run = new GameRun();
        // The returning account's name is set before the host starts, so the hall's name label can
        // be matched on the Chinese side.
        run.Returning("cn").props["name"] = "小明";
        GameHost cn = run.Host("cn", "zh_CN");
        string login = cn.WaitFor("游客登录");
        Assert.Contains("img_logo <logo_CN>", login);
        cn.LogIn("cn", "wrong");
        string box = cn.WaitFor("无法连接服务器。");
        Assert.Contains("txt_title \"警告\"", box);
        Assert.Contains("Text \"重试\"", box);
        cn.Do("click bt_cancle");
        cn.Do("click bt_touristLogin");
        Assert.Contains("img_hall <txt_hall_CN>", cn.WaitFor("txt_name \"小明\""));

        // A second host in the same run uses en_US, so both languages are checked against one
        // server.
        GameHost en = run.Host("en", "en_US");
        Assert.Contains("img_logo <logo_EN>", en.WaitFor("Play as guest"));
    }

    [Fact]
    public void usage_weights_are_saved_to_the_data_folder_and_read_on_the_next_start()
    {
        using var run = new GameRun();
        run.Returning("pad");
        GameHost h = run.Host("pad");
        h.Tourist();
        h.WaitFor("MainPanel");
        h.Wait(365);                                              // re-ranked every 3 minutes, saved every 6
        h.Do("quit");
        string weights = File.ReadAllText(Path.Combine(run.DataOf("pad"), "Weights.xml"));
        Assert.Contains("<prefab name=\"prefabs/ui/login/healthgamepanel.prefab\"", weights);
        Assert.DoesNotContain("mainpanel", weights);                // always kept, so never counted
        Assert.Contains("<assetbundle name=\"ui_main.ab\"", weights);

        GameHost again = run.Host("pad");
        Assert.Contains("healthgamepanel.prefab", again.Wait(0.1f));
    }
}
