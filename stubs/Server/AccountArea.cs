// Stands in for the game server's account logic: a new player's properties, the login greeting,
// names, user config and the device record.
using System;
using System.Linq;
using LitJson;

namespace Server
{
    public class AccountArea : Area
    {
        public override void onNewAccount(Account a)
        {
            // Typed as the client casts them. A new player starts with nothing, unnamed, and with the tutorial unfinished.
            a.props["name"] = "";
            a.props["level"] = 1u;
            a.props["exp"] = 0u;
            a.props["score"] = 0;
            a.props["money"] = 0UL;
            a.props["cash"] = 0UL;
            a.props["showid"] = a.dbid; // the shown id (the code friends add by): the database id, nine digits
            a.props["package"] = "{\"1\":{\"item\":0},\"2\":{\"item\":0},\"3\":{\"item\":0},\"4\":{\"item\":0}}"; // four empty slots
            a.props["userconfig"] = "{}";
            a.props["roomconfig"] = "{}";
            a.props["questconfig"] = "";
            a.props["hasFinishGuide"] = (byte)0;
            a.props["curGuideSection"] = 0;
        }

        public override void onLogin(Account a, bool created)
        {
            a.Call("onSelfDBID", a.dbid);
            a.Call("onSyncTime", (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            a.Call("onOnlineInfo", created ? 1 : 0, a.props["showid"]);
            // The notice to every player who logs in: the data file's "notice" text.
            if (server.saved.TryGetValue("notice", out object notice))
                a.Call("onStrMsgInfo", notice);
        }

        public void getDevicedInfo(Entity e, string deviceID, string deviceType)
        {
            e.account.data["deviceID"] = deviceID;
            e.account.data["deviceType"] = deviceType;
        }

        /// <summary>Answers onSetNameRst: 1 done, 0 the name is another player's.</summary>
        public void setName(Entity e, string name)
        {
            Account a = e.account;
            if (server.accounts.Values.Any(x => x != a && (string)x.props["name"] == name))
            {
                a.Call("onSetNameRst", 0);
                return;
            }
            a.Set("name", name);
            a.Call("onSetNameRst", 1);
        }

        public void setUserConfig(Account a, string key, uint val)
        {
            JsonData config = JsonMapper.ToObject((string)a.props["userconfig"]);
            config[key] = (int)val;
            a.Set("userconfig", config.ToJson());
        }
    }
}
