/*
 * Puts a returning account's currency and inventory straight on the server, opens the hall's shop
 * page on a host, and checks each purchase, refusal and sale. Each result must show on screen and
 * land in the account's props. Shop brings a host to the hall in a chosen language and presses a
 * button that opens the shop. Tests then pick a tab and click cells by their clone index. The last
 * test also leaves the shop for a practice battle, to follow an automatic rebuy into the package
 * and the gold balance.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>Tanks, battle items, currency packs, auto-buy: the shop page of the hall.</summary>
public class ShopTests
{
    /// <summary>Logs in to the hall and opens the shop with one of its buttons.</summary>
    static GameHost Shop(GameRun run, string device, string button = "bt_shop", string lang = "en_US")
    {
        // The language defaults to en_US, and the one-second wait lets the shop page load before
        // the caller reads the screen.
        GameHost h = run.InHall(device, lang);
        h.Do("click " + button);
        h.Wait(1);
        return h;
    }

    [Fact]
    public void buys_a_tank_with_diamonds_hides_owned_ones_and_refuses_one_too_dear()
    {
        using var run = new GameRun();
        Server.Account a = run.Returning("dev1");
        // Worked through: 500 diamonds buy Thunder for 100 and Falcon for 400, leaving exactly 0,
        // so the later Hornet at 200 must be refused.
        a.props["cash"] = 500UL;
        a.data["tanks"] = new List<object> { new Dictionary<string, object> { { "tankDBID", 1UL }, { "tankID", 9u } } };   // one the shop does not sell
        GameHost h = Shop(run, "dev1");
        Assert.Contains("img_name <tank4_name>", h.Screen());         // every tank of the table shows
        h.Do("click shop_tank_cell(Clone)#1");                        // Thunder, 100 diamonds
        h.Wait(1);
        string detail = h.Screen();
        Assert.Contains("slider0 [0.83]", detail);                    // hp 1000 of 1200
        // The price colour here differs from the one shown for the Hornet once the balance has
        // dropped to 0.
        Assert.Contains("txt_price \"<color=#FFFFFFFF>100</color>\"", detail);
        h.Do("click shop_tank_attr/img_bg/bt_ok");
        h.Wait(1);
        h.Do("click shop_tank_cell(Clone)#4");                        // Falcon, 400
        h.Wait(1);
        h.Do("click shop_tank_attr/img_bg/bt_ok");
        h.Wait(1);
        Assert.Equal(0UL, a.props["cash"]);
        Assert.Equal(2, h.Screen().Split("img_price_bg").Length - 1);  // owned: no price
        h.Do("click toggle_hide");                                    // Hornet, 200, is first now
        h.Wait(1);
        Assert.Contains("txt_price \"<color=#FF0000FF>200</color>\"", h.Screen());
        Assert.Contains("img_name <tank3_name>", h.Screen());          // Mammoth too: the unsold tank hides no cell
        h.Do("click shop_tank_cell(Clone)#1");
        h.Wait(1);
        h.Do("click shop_tank_attr/img_bg/bt_ok");
        h.Wait(1);
        Assert.Contains("Not enough diamonds", h.Screen());
        Assert.Equal(0UL, a.props["cash"]);
    }

    [Fact]
    public void buys_items_pays_a_gold_shortfall_in_diamonds_refuses_a_full_pack_and_sells()
    {
        using var run = new GameRun();
        Server.Account a = run.Returning("dev1");
        // Worked through: 1200 gold less 500 for Air Strike and 2 × 300 for Double Shot leaves
        // 100. The next 300 is then 200 short, which takes all 24 diamonds.
        a.props["money"] = 1200UL;
        a.props["cash"] = 24UL;
        GameHost h = Shop(run, "dev1");
        h.Do("click bt_type_item");
        h.Wait(1);
        h.Do("click shop_item_cell(Clone)/bt_info#1");
        h.Wait(1);
        Assert.Contains("txt_desc \"Fire twice this turn.\"", h.Screen());
        h.Do("click shop_item_detail");
        foreach (string cell in new[] { "#4", "#1", "#1" })           // Air Strike, 500 gold, then Double Shot, 300, twice
        {
            h.Do("click shop_item_cell(Clone)" + cell);
            h.Wait(1);
        }
        Assert.Equal(100UL, a.props["money"]);
        h.Do("click shop_item_cell(Clone)#1");                        // 200 gold short: 24 diamonds
        string box = h.WaitFor("Pay with diamonds?");
        Assert.Contains("You need 200 more gold. Pay with diamonds?", box);
        Assert.Contains("Text \"24\"", box);
        h.Do("click MsgboxPanel/img_bg/bt_ok");
        h.Wait(1);
        Assert.Equal(0UL, a.props["money"]);
        Assert.Equal(0UL, a.props["cash"]);                           // exactly enough
        h.Do("click shop_item_cell(Clone)#1");
        // A fifth item is refused because all four slots are full.
        h.WaitFor("You can carry at most 4 items.");
        h.Do("click MsgboxPanel/img_bg/bt_ok");
        h.Do("click item_0");                                         // the Air Strike, sold back for its price
        h.Wait(1);
        Assert.Equal(500UL, a.props["money"]);
        // Package slots 1 to 4 map to item ids. Slot 1, which held the sold Air Strike, now reads
        // 0, and the three Double Shots read 1.
        Assert.Equal("{\"1\":{\"item\":0},\"2\":{\"item\":1},\"3\":{\"item\":1},\"4\":{\"item\":1}}", a.props["package"]);
        // Counted by Split minus one, as with the price tags.
        Assert.Equal(3, h.Screen().Split("icon_item <item_double>").Length - 1);   // three slots show it
    }

    [Fact]
    public void buys_a_gold_pack_with_diamonds_after_confirming()
    {
        using var run = new GameRun();
        Server.Account a = run.Returning("dev1");
        a.props["cash"] = 200UL;
        GameHost h = Shop(run, "dev1", "bar_gold/btn_add");          // the hall's + opens the gold tab
        h.Do("click shop_gold_cell(Clone)#1");                        // 1000 gold for 120 diamonds
        h.Wait(1);
        Assert.Contains("txt_price \"<color=#FFFFFFFF>120</color>\"", h.Screen());
        // The pack is bought only after the EnsureBuyPanel confirm: 200 diamonds less 120 leaves
        // 80, and 1000 gold is added to a zero balance.
        h.Do("click EnsureBuyPanel/img_bg/bt_ok");
        h.Wait(1);
        Assert.Equal(80UL, a.props["cash"]);
        Assert.Equal(1000UL, a.props["money"]);

        string packs = h.Screen();                                    // the yuan pack is for zh_CN only
        Assert.Contains("60 Diamonds", packs);
        Assert.DoesNotContain("60钻石", packs);
        // The command output and two seconds of waiting are joined, so both the billing call and
        // its answer can be matched.
        string pay = h.Do("click shop_gold_cell(Clone)#3") + h.Wait(2); // real money: the billing answers unpaid
        Assert.Contains("[quicksdk] pay 4 0.99", pay);
        Assert.Contains("cancelled", pay);
        // The cancelled payment leaves the diamonds as they were.
        Assert.Equal(80UL, a.props["cash"]);

        // A second device under zh_CN checks the opposite pack list.
        run.Returning("dev2");
        string cn = Shop(run, "dev2", "bar_gold/btn_add", "zh_CN").Screen();
        Assert.Contains("60钻石", cn);
        Assert.DoesNotContain("60 Diamonds", cn);
    }

    [Fact]
    public void auto_buy_is_kept_on_the_device_and_buys_again_what_a_battle_used()
    {
        using var run = new GameRun();
        Server.Account a = run.Returning("dev1");
        // Slots 1 and 2 hold item 3 and the others are empty; 400 gold is enough for one rebuy.
        a.props["package"] = "{\"1\":{\"item\":3},\"2\":{\"item\":3},\"3\":{\"item\":0},\"4\":{\"item\":0}}";
        a.props["money"] = 400UL;
        a.data["tanks"] = new List<object> { new Dictionary<string, object> { { "tankDBID", 1UL }, { "tankID", 1u } } };
        GameHost h = Shop(run, "dev1");
        h.Do("click bt_type_item");
        h.Wait(1);
        Assert.Contains("toggle_autobuy [off]", h.Screen());
        // Switching the toggle and confirming with bt_autobuy stores {"autobuy":1} in the
        // account's userconfig.
        h.Do("click toggle_autobuy");
        h.Do("click bt_autobuy");                                     // explained once, kept on the server
        h.Wait(1);
        Assert.Contains("Used items are bought again after each battle.", h.Screen());
        Assert.Equal("{\"autobuy\":1}", a.props["userconfig"]);
        // Quitting and starting a fresh host shows the toggle read back as on.
        h.Do("quit");
        h = Shop(run, "dev1");
        h.Do("click bt_type_item");
        h.Wait(1);
        Assert.Contains("toggle_autobuy [on]", h.Screen());

        h.Do("click bt_hall");                                        // a practice battle that uses the item
        h.Wait(1);
        h.Go("click bt_createroom");
        h.Wait(0.5f);
        // The room takes the default name, and ready then confirm starts a practice battle.
        h.Go("click bt_create");
        h.WaitFor("bt_ready");
        h.Go("click bt_ready");
        h.WaitFor("bt_ensure");
        h.Go("click bt_ensure");
        h.WaitFor("txt_countdown \"1");
        // Using item slot 0 empties package slot 1 at once, as the prefix check shows.
        h.Go("click bt_useitem0");
        h.Wait(1);
        Assert.StartsWith("{\"1\":{\"item\":0}", (string)a.props["package"]);
        h.Go("press bt_quit");
        h.WaitFor("BalanceInfo");
        h.Go("click bt_close");
        h.WaitFor("bt_ready");
        // The two-second wait after the result gives the rebuy time to reach the package and the
        // gold balance.
        h.Wait(2);
        Assert.StartsWith("{\"1\":{\"item\":3},\"2\":{\"item\":3}", (string)a.props["package"]);  // the used one only: 400 + 50 - 300
        Assert.Equal(150UL, a.props["money"]);
        h.Do("click bt_shop");
        h.Wait(1);
        Assert.Equal(3, h.Screen().Split("img_price_bg").Length - 1);                // of four tanks Thunder, his own, has no price
    }
}
