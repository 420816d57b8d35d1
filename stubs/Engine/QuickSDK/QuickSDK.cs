// Stand-in for the QuickSDK channel SDK: login answers for the channel's user of the device; pay answers unpaid.
using UnityEngine;

namespace quicksdk
{
    public class ErrorMsg { public string errMsg; }
    public class UserInfo : ErrorMsg { public string uid, userName, token; }
    public class PayResult { public string orderId, cpOrderId, extraParam; }
    public class OrderInfo
    {
        public string goodsID, goodsName, goodsDesc, quantifier, extrasParams, callbackUrl, cpOrderID;
        public int count;
        public double price, amount;
    }
    public class GameRoleInfo
    {
        public string serverName, serverID, gameRoleName, gameRoleID, gameRoleBalance, vipLevel, gameRoleLevel, partyName, roleCreateTime;
    }

    public abstract class QuickSDKListener : MonoBehaviour
    {
        public abstract void onInitSuccess();
        public abstract void onInitFailed(ErrorMsg message);
        public abstract void onLoginSuccess(UserInfo userInfo);
        public abstract void onLoginFailed(ErrorMsg errMsg);
        public abstract void onLogoutSuccess();
        public abstract void onLogoutFailed();
        public abstract void onPaySuccess(PayResult payResult);
        public abstract void onPayFailed(PayResult payResult);
        public abstract void onPayCancel(PayResult payResult);
        public abstract void onExitSuccess();
        public abstract void onExitFailed();
    }

    public class QuickSDK
    {
        static readonly QuickSDK instance = new QuickSDK();
        QuickSDKListener listener;
        int orders;

        public static QuickSDK getInstance() { return instance; }
        public void setListener(QuickSDKListener l) { listener = l; }
        /// <summary>
        /// Fixed false in this stub; QuickSDK answers according to whether the current channel
        /// shows its own exit dialog.
        /// </summary>
        public bool isChannelHasExitDialog() { return false; }
        public void exit() { if (listener) listener.onExitSuccess(); }

        public void login()
        {
            // The channel's own user of this device, not the device's tourist account (named by the device id).
            string id = "quick-" + SystemInfo.deviceUniqueIdentifier;
            if (listener) listener.onLoginSuccess(new UserInfo { uid = id, userName = id, token = "device-" + id });
        }

        public void pay(OrderInfo order, GameRoleInfo role)
        {
            var result = new PayResult { orderId = "order" + (++orders), cpOrderId = order.cpOrderID, extraParam = order.extrasParams };
            // No payment is ever made here: every order is cancelled.
            Debug.Log("[quicksdk] pay " + order.goodsID + " " + order.amount + ": cancelled");
            if (listener) listener.onPayCancel(result);
        }

        /// <summary>
        /// Empty body in this stub: the role info goes nowhere, unlike QuickSDK, which passes it on
        /// to the channel.
        /// </summary>
        public void updateRoleInfoWith(GameRoleInfo role, bool isCreateRole) { }
    }
}
