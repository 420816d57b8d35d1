/*
 * Connects QuickSDK's platform callbacks to the game client. A successful SDK init starts the SDK
 * login, and a successful login waits briefly, then fires onLoginServer with the SDK uid and token
 * packed into a data string. setQuickRole reads role details from the player entity, caches them
 * and reports them to the SDK role center, where a role creation is reported once per login.
 * Purchases are built from ResDataBuyTable. The product id passed as the extra parameter comes
 * back in onPaySuccess, which then fires payItem.
 */
using UnityEngine;
using System.Collections.Generic;
using KBEngine;
using quicksdk;
using Event = KBEngine.Event;

/*
* quickSDK 回调监听及各种调用 参考demo数据
*/
public class QuickSDKEventHandle : QuickSDKListener
{
    /// <summary>
    /// Set in Awake; other code reaches this handler through it.
    /// </summary>
    public static QuickSDKEventHandle instance = null;
    /// <summary>
    /// Records whether a role creation has been reported since the last SDK login; onLoginSuccess
    /// resets it.
    /// </summary>
    private bool hasCreate = false; 
    private ulong playerID;
    private uint playerLevel;
    private string playerName;
    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        //设置回调监听
        QuickSDK.getInstance().setListener(this);
    }

    //充值
    public void pay(int productID)
    {
        Dictionary<int, object> dic = TableDataManager.instance.getTableData("ResDataBuyTable");
        // An unknown product id is logged and no SDK payment is opened.
        if(!dic.ContainsKey(productID))
        {
            Debug.LogError("pay productID " + productID + " not find in ResDataBuyTable");
            return;
        }
        resDataBuyInfo buyInfo = (resDataBuyInfo)dic[productID];
        OrderInfo orderInfo = new OrderInfo();
        GameRoleInfo roleInfo = new GameRoleInfo();
        orderInfo.goodsID = productID.ToString();
        orderInfo.goodsName = "钻石";//道具名称
        orderInfo.goodsDesc = buyInfo.name; //商品描述
        orderInfo.quantifier = "个";//商品单位
        // The product id travels through the SDK as the extra parameter, so onPaySuccess can
        // recover which item was bought.
        orderInfo.extrasParams = productID.ToString();//额外透传参数
        orderInfo.count = (int)buyInfo.getNum;//购买数量
        // The unit price is the total price divided by the purchase count, computed in double: a
        // price of 60 for a count of 600 gives 0.1.
        orderInfo.price = (double)buyInfo.price / (double)buyInfo.getNum; //道具单价
        orderInfo.amount = buyInfo.price; //商品总价
        orderInfo.callbackUrl = string.Empty;//服务器回调地址
        orderInfo.cpOrderID = "cpOrderID";//订单ID, 一个订单对应一个ID, 不可重复

        roleInfo.serverName = GlobalConfig.instance.debugServerName;//区服名
        roleInfo.serverID = GlobalConfig.instance.debugServer.ToString();//区服id
        // Role fields come from the values cached by setPlayerInfo; until it is called, they hold
        // their default values.
        roleInfo.gameRoleName = playerName;//角色名
        roleInfo.gameRoleID = playerID.ToString();//角色id
        roleInfo.gameRoleBalance = "0";//角色余额
        roleInfo.vipLevel = "1";//vip等级
        roleInfo.gameRoleLevel = playerLevel.ToString();//角色等级
        roleInfo.partyName = string.Empty; //角色所属公会名

        //调用支付
        QuickSDK.getInstance().pay(orderInfo, roleInfo);
        Debug.Log("=======pay item " + productID);
    }

    //更新角色中心信息
    public void refreshRoleInfo(bool isCreateRole)
    {
        // A second creation report within the same login is dropped. Plain updates, where
        // isCreateRole is false, always go through.
        if(hasCreate && isCreateRole)
        {
            return;
        }
        hasCreate |= isCreateRole;
        GameRoleInfo roleInfo = new GameRoleInfo();
        roleInfo.serverName = GlobalConfig.instance.debugServerName;; //区服名
        roleInfo.serverID = GlobalConfig.instance.debugServer.ToString(); //区服id
        roleInfo.gameRoleName = playerName; //角色名
        roleInfo.gameRoleID = playerID.ToString();//角色id
        roleInfo.gameRoleBalance = "0";//角色余额
        roleInfo.vipLevel = "1";//vip等级
        roleInfo.gameRoleLevel = playerLevel.ToString();// 角色等级
        roleInfo.partyName = string.Empty; //角色所属公会名
        roleInfo.roleCreateTime = string.Empty;// 角色创建时间
        QuickSDK.getInstance().updateRoleInfoWith(roleInfo, isCreateRole);
    }

    public void setPlayerInfo(ulong id, uint level, string name)
    {
        playerID = id;
        playerLevel = level;
        playerName = name;
    }
    
    public void setQuickRole(bool isCreate)
    {
        Entity player = KBEngineApp.app.player();
        uint level  =(uint) player.getDefinedProperty("level");
        string playerName = (string)player.getDefinedProperty("name");
        // The role id sent to the SDK is the showid property, not the database id.
        ulong showID = (ulong)player.getDefinedProperty("showid");
        Debug.Log("********level " + level + " ,name: " + playerName + "  ,showID: " + showID);
        setPlayerInfo(showID, level, playerName);
        refreshRoleInfo(isCreate);
    }

    //init 回调
    public override void onInitSuccess()
    {
        Debug.Log("**************QuickSDK onInitSuccess*********");
        // Login starts automatically as soon as init succeeds.
        QuickSDK.getInstance().login();
    }

    //init 回调
    public override void onInitFailed(ErrorMsg message)
    {
        Debug.Log("==========onInitFailed msg " + message.errMsg);
    }

    //pay回调
    public override void onPaySuccess(PayResult payResult)
    {
        Debug.Log("===========onPaySuccess orderID " + payResult.orderId + " ,cpOrderID " + payResult.cpOrderId + " ,extraParam " + payResult.extraParam);
        // extraParam holds the product id set in pay. uint.Parse throws if it is not numeric, and
        // then payItem is not fired.
        uint productID = uint.Parse(payResult.extraParam);
        Event.fireIn("payItem", payResult.orderId, productID);
    }

    //pay回调
    public override void onPayFailed(PayResult payResult)
    {
        Debug.Log("==========onPayFailed orderID " + payResult.orderId + " ,cpOrderID " + payResult.cpOrderId + " ,extraParam " + payResult.extraParam);
    }

    //pay回调
    public override void onPayCancel(PayResult payResult)
    {
        Debug.Log("===========onPayCancel orderID " + payResult.orderId + " ,cpOrderID " + payResult.cpOrderId + " ,extraParam " + payResult.extraParam);
    }

    //退出登陆
    public override void onLogoutSuccess()
    {
        Debug.Log("=========onLogoutSuccess");
        // The network client is reset before switching back to the login state.
        KBEngineApp.app.reset();
        GameStateManager.instance.changeState(GameState.Login);
    }

    //退出登陆回调
    public override void onLogoutFailed()
    {
        Debug.Log("=========onLogoutFailed");
    }
    
    //login回调
    public override void onLoginSuccess(quicksdk.UserInfo userInfo)
    {
        Debug.Log("*****curState: " + GameStateManager.instance.currentState);
        // A fresh login lets the next role creation be reported again.
        hasCreate = false;
        GameStateManager.instance.needAutoLogin = true;
        float delayTime = 1;
        // Outside the login state, the session is torn down first and auto login is held off
        // during the state change. The server login is then delayed 3 s instead of 1 s.
        if(GameStateManager.instance.currentState != GameState.Login)
        {
            delayTime = 3;
            KBEngineApp.app.reset();
            GameStateManager.instance.needAutoLogin = false;
            GameStateManager.instance.changeState(GameState.Login);
        }
        StartCoroutine(delLoginServer(userInfo, delayTime));
    }

    private System.Collections.IEnumerator delLoginServer(quicksdk.UserInfo userInfo,  float delayTime)
    {
        // The delay chosen in onLoginServer's caller, onLoginSuccess, elapses here before the
        // server login event fires.
        yield return new WaitForSeconds(delayTime);
        string passWord = "YOUR_LOGIN_PASSWORD";
        // The string is built as quickSDK&uid=<uid>&token=<token> and is sent with the SDK user
        // name to the server login handler.
        string data = "quickSDK&uid=";
        data += userInfo.uid;
        data += "&token=";
        data += userInfo.token;
        Debug.Log("==========onLoginSuccess uid " + userInfo.uid + " ,userName " + userInfo.userName
                    + " ,errorMsg " + userInfo.errMsg);
        Event.fireOut("onLoginServer", 1, userInfo.userName, passWord, data);
        // Auto login is re-enabled only after the server login event has fired, which restores the
        // flag cleared in onLoginSuccess.
        GameStateManager.instance.needAutoLogin = true;
    }

    //login回调
    public override void onLoginFailed(ErrorMsg errMsg)
    {
        Debug.Log("======onLoginFailed errMsg " + errMsg.errMsg);
        // Login is retried only while the game is still in the login state, and each further
        // failure retries again.
        if(GameStateManager.instance.currentState == GameState.Login)
        {
            QuickSDK.getInstance().login();
        }
    }

    //退出回调
    public override void onExitSuccess()
    {
        Debug.Log("=====onExitSuccess");
        // The application quits once the SDK confirms the exit.
        Application.Quit();
    }
    
    //退出回调
    public override void onExitFailed()
    {
        Debug.Log("=====onExitFailed");
    }

    void Update()
    {
    }
}
