/*
 * Runs the login screen, where the account and tourist buttons, the register form and QuickSDK
 * auto-login for published builds all lead into loginServer. loginServer fires the KBEngine
 * "login" event after a short delay and stores the credentials and login type in PlayerPrefs,
 * where reconnect and showLogin read them back. Awake binds the KBEngine result events by method
 * name. Failures open a retry-or-cancel message box, version mismatches move the game to the Fail
 * state, and success moves it to Start outside guide mode. createPWD builds a random password from
 * four character groups using a cryptographic generator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class LoginPanelCtrl : MonoBehaviour
{
	Button accLogin;
	Button touristLogin;
    GameObject registerPanel;
    Button register;
    Text loginState;

    enLoginType loginType = enLoginType.enNormalLogin;

    string iosAccountName;

    /// <summary>
    /// Shared generator behind secureRange.
    /// </summary>
    static readonly System.Security.Cryptography.RNGCryptoServiceProvider pwdRng = new System.Security.Cryptography.RNGCryptoServiceProvider();

    void Awake()
    {
        KBEngine.Event.registerOut("onLoginFailed", this, "onLoginFailed");
        KBEngine.Event.registerOut("onVersionNotMatch", this, "onVersionNotMatch");
        KBEngine.Event.registerOut("onScriptVersionNotMatch", this, "onScriptVersionNotMatch");
        KBEngine.Event.registerOut("onLoginBaseappFailed", this, "onLoginBaseappFailed");
        KBEngine.Event.registerOut("onLoginBaseapp", this, "onLoginBaseapp");
        KBEngine.Event.registerOut("onLoginSuccessfully", this, "onLoginSuccessfully");
        KBEngine.Event.registerOut("onConnectStatus", this, "onConnectStatus");
        // "onLoginServer" maps to loginServer, so other code can start a login through this event.
        KBEngine.Event.registerOut("onLoginServer", this, "loginServer");

        accLogin = transform.FindChild("bt_accLogin").GetComponent<Button>();
        accLogin.onClick.AddListener(onAccLoginClick);
        // The buttons and form start hidden; checkAutoLogin or showLogin decides what appears.
        accLogin.gameObject.SetActive(false);

        touristLogin = transform.FindChild("bt_touristLogin").GetComponent<Button>();
        touristLogin.onClick.AddListener(onTouristLoginClick);
        touristLogin.gameObject.SetActive(false);

        registerPanel = transform.FindChild("panel").gameObject;
        registerPanel.SetActive(false);

        register = transform.FindChild("panel/bt_register").GetComponent<Button>();
        register.onClick.AddListener(onRegisterAccClick);

        loginState = transform.findChild<Text>("LoginState");
        if (loginState)
        {
            loginState.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    public void checkAutoLogin()
    {
        bool isAuto = false;
        // Published builds hide the manual buttons and try QuickSDK instead.
        if (GlobalConfig.instance != null && GlobalConfig.instance.published)
        {
            isAuto = true;
        }
        accLogin.gameObject.SetActive(!isAuto);
        touristLogin.gameObject.SetActive(!isAuto);
        if (isAuto)
        {
            StartCoroutine(onAutoLogin());
        }
    }

	void showLogin()
	{
		// The login type comes from the last saveAccount, or 0 when none was saved; only the
		// normal type shows the manual buttons.
		loginType = getLoginTypeRecord();

        if (loginType == enLoginType.enIOSLogin || loginType == enLoginType.enQuickSDKLogin)
		{
			accLogin.gameObject.SetActive(false);
			touristLogin.gameObject.SetActive(false);
		}
		else if(loginType == enLoginType.enNormalLogin)
		{
			accLogin.gameObject.SetActive(true);
			touristLogin.gameObject.SetActive(true);
		}
	}

    public void loginServer(int login, string accountName, string passWord, string data)
	{       
        PlayerInfoMgr.Instance.SystemDeviceID = SystemInfo.deviceUniqueIdentifier;

        StartCoroutine(loginServerImp(login, accountName, passWord, data));

        if (loginState)
        {
            loginState.gameObject.SetActive(true);
        }
    }

    IEnumerator loginServerImp(int login, string accoutName, string passWord, string data)
    {
        yield return new WaitForSeconds(0.1f);
        // The data string is sent as UTF-8 bytes; the credentials are saved right after firing,
        // before any result arrives.
        KBEngine.Event.fireIn("login", accoutName, passWord, System.Text.Encoding.UTF8.GetBytes(data));

        saveAccount(login, accoutName, passWord, data); 
    }

	void onAccLoginClick()
	{
		registerPanel.SetActive(true);
	}
    IEnumerator onAutoLogin()
    {
        // needAutoLogin is read after the 0.3 s wait, not when checkAutoLogin ran.
        yield return new WaitForSeconds(0.3f);
        if (GameStateManager.instance.needAutoLogin)
        {
            quicksdk.QuickSDK.getInstance().login();
        }
    }

    void onTouristLoginClick()
	{
        // Tourist accounts are keyed on the device identifier.
        string uid = SystemInfo.deviceUniqueIdentifier;
        string pwd = "TOURIST_PASSWORD_PLACEHOLDER";
		loginType = enLoginType.enNormalLogin;
		loginServer ((int)loginType, uid, pwd, "tank_client");

		accLogin.gameObject.SetActive(false);
		touristLogin.gameObject.SetActive(false);
		registerPanel.gameObject.SetActive(false);
	}

    void onClear()
    {
        Caching.CleanCache();
    }

	void onRegisterAccClick()
	{
        Text accountName = registerPanel.transform.findChild<Text>("account/Text");
        Text passWord = registerPanel.transform.findChild<Text>("password/Text");
        Text name = registerPanel.transform.findChild<Text>("name/Text");

        // The player name is set on the KBEngine app before login fires.
        KBEngine.KBEngineApp.app.playerName = name.text;
        string uid = accountName.text;
        string pwd = passWord.text;
		loginType = enLoginType.enNormalLogin;
		loginServer ((int)loginType, uid, pwd, "tank_client");

		registerPanel.SetActive(false);
	}

	public void onLoginFailed(ushort failedcode)
	{
        // Code 20 also appends the server's extra data, decoded as ASCII.
        if (failedcode == 20)
            loginError("登陆失败, err=" + KBEngine.KBEngineApp.app.serverErr(failedcode) + ", " + Encoding.ASCII.GetString(KBEngine.KBEngineApp.app.serverdatas()));
        else
            loginError("登陆失败, err=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
    }



    public void onVersionNotMatch(string verInfo, string serVerInfo)
	{
        GameStateManager.instance.statusMsg = LocalUtil.getText("Login.VersionNotMatch");
        // Both version mismatches set the download flag and the Fail state, leaving the rest of
        // the flow to GameStateManager.
        GameStateManager.instance.isDownLoadNewVersion = true;
        GameStateManager.instance.changeState(GameState.Fail);
    }

    public void onScriptVersionNotMatch(string verInfo, string serVerInfo)
	{
        GameStateManager.instance.statusMsg = LocalUtil.getText("Login.ScriptVersionNotMatch");
        GameStateManager.instance.isDownLoadNewVersion = true;
        GameStateManager.instance.changeState(GameState.Fail);
    }

    public void onLoginBaseappFailed(ushort failedcode)
	{
		loginError("登陆网关失败, err=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
	}

    public void onConnectStatus(bool success)
    {
        if(!success)
        {
            loginError("连接失败");
        }
    }

    public void onLoginBaseapp()
	{		
        Debug.Log("连接到网关， 请稍后...");
	}

    public void onLoginSuccessfully()
    {
        if(!RoomManager.instance.isGuideMode())
        {
            GameStateManager.instance.changeState(GameState.Start);
        }
    }

    void loginError(string info)
    {
        Debug.LogError(info);
        if (loginState)
        {
            loginState.gameObject.SetActive(false);
        }

        // Retry repeats the last saved login; cancel shows the buttons again based on the stored
        // login type and hides the state label.
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Login.RetryOrCancel"),
            LocalUtil.getText("Common.Alert"),
            LocalUtil.getText("Login.ConnectionErrorTip"),
            () =>
            {
                onReConnectServer();
            }, () =>
            {
                showLogin();
                if (loginState)
                {
                    loginState.gameObject.SetActive(false);
                }
            });
    }

    void onReConnectServer()
    {
        // Empty strings and type 0 are used when nothing was saved.
        string accountName = PlayerPrefs.GetString("accountName");
        string passWord = PlayerPrefs.GetString("passWord");
        int loginType = PlayerPrefs.GetInt("loginType", 0);

        string data = PlayerPrefs.GetString("data");

        loginServer(loginType, accountName, passWord, data);
    }

    void saveAccount(int login, string accoutName, string password, string data)
    {
        PlayerPrefs.SetInt("loginType", login);
        PlayerPrefs.SetString("accountName", accoutName);
        PlayerPrefs.SetString("passWord", password);
        PlayerPrefs.SetString("data", data);
    }

    enLoginType getLoginTypeRecord()
    {
        int tLoginType = PlayerPrefs.GetInt("loginType", 0);
        return (enLoginType)tLoginType;
    }

    /// <summary>
    /// Returns min when the range is empty, otherwise min plus a random uint modulo (max - min).
    /// Example: (8, 16) yields 8..15.
    /// </summary>
    static int secureRange(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        byte[] bytes = new byte[4];
        pwdRng.GetBytes(bytes);
        uint value = System.BitConverter.ToUInt32(bytes, 0);
        return min + (int)(value % (uint)(max - min));
    }

    string createPWD()
    {
        string[] parray = { "~!@#$%^&*()_+|-=,./[]{}:;':", "0123456789", "abcdefghijklmnopqrstuvwxyz", "ABCDEFGHIJKLMNOPQRSTUVWXYZ" };
        // A length of 8..15 is split into up to four group sizes. Example: count 12 allows 1..2
        // symbols (say 2), then 1..5 digits (say 4), then 1..5 lowercase (say 3), and the
        // remaining 3 become uppercase.
        int count = secureRange(8, 16);
        int total = 0;
        int cache = 0;
        List<int> ilist = new List<int>();
        cache = secureRange(1, count >> 2);
        total += cache;
        ilist.Add(cache);
        cache = secureRange(1, count >> 1);
        total += cache;
        ilist.Add(cache);
        cache = secureRange(1, count - total);
        total += cache;
        ilist.Add(cache);
        // The fourth group, uppercase, exists only when characters remain.
        if (count - total > 0)
        {
            ilist.Add(count - total);
        }

        string PWD = string.Empty;
        int rnd = 0;
        // Group i draws from parray[i], so the sizes map to symbols, digits, lowercase and
        // uppercase in that order.
        for (int i = 0; i < ilist.Count; ++i)
        {
            for (int j = 0; j < ilist[i]; ++j)
            {
                rnd = secureRange(0, parray[i].Length - 1);
                PWD += parray[i][rnd];
            }
        }

        string result = string.Empty;
        // Shuffles by moving characters from PWD to result in secureRange order, so the groups no
        // longer sit together.
        while (PWD.Length > 0)
        {
            rnd = secureRange(0, PWD.Length - 1);
            result += PWD[rnd];
            PWD = PWD.Remove(rnd, 1);
        }

        // Logs only the counts, not the password.
        print(string.Format("pwd({0}={1})", count, result.Length));
        return result;
    }
}
