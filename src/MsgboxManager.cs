/*
 * Drives one shared message box. Callers store text, buttons, callbacks and an optional countdown,
 * and updateInfo pushes them into the panel once it exists and may be shown, then clears them. The
 * panel is loaded on first use under the cover UI root. Blocked info waits for checkMsgInfo, and a
 * countdown that runs out while waiting discards the message. Server tip and invite events feed
 * the same path.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class MsgboxManager : MonoBehaviour
{
    public static MsgboxManager instance;

    /// <summary>
    /// Set once the panel has shown a message; until then, countdowns are stored instead of being
    /// sent to the panel.
    /// </summary>
    bool createPenelFinish;
    MsgboxPanelCtrl msgboxPanel;
    string desc;
    string title;
    string txtButton;
    UnityEngine.Events.UnityAction cbEnsure;
    UnityEngine.Events.UnityAction cbCancle;
    int iconType;
    uint countDown;
    float msgGenerateTime;
    UnityEngine.Events.UnityAction cbTimeFinish;

    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        KBEngine.Event.registerOut("eventMsgTips", this, "onMsgTips");
        KBEngine.Event.registerOut("eventInviteToGame", this, "onInviteToGame");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    /// <summary>
    /// Clears the pending message after display or expiry; iconType is reset by updateInfo, not
    /// here.
    /// </summary>
    void resetInfo()
    {
        txtButton = string.Empty;
        title = string.Empty;
        desc = string.Empty;
        cbEnsure = null;
        cbCancle = null;
        countDown = 0;
        cbTimeFinish = null;
        msgGenerateTime = 0;
    }

    public void onMsgTips(uint msgID)
    {
        string content = LocalUtil.transformMsg (msgID);
        setMsgboxInfo (LocalUtil.getText ("Common.Sure"), LocalUtil.getText ("Common.Tip"), content);
        GameStateManager.instance.hideLoadingPanel ();
    }

    public void showIcon(int iType)
    {
        iconType = iType;
    }

    public void setMsgboxInfo(string strBtn,string strTitle ,string description, UnityEngine.Events.UnityAction callbackEnsure = null, UnityEngine.Events.UnityAction callbackCancle = null)
    {
        txtButton = strBtn;
        title = strTitle;
        desc = description;
        cbEnsure = callbackEnsure;
        cbCancle = callbackCancle;
        if(msgboxPanel)
        {
            updateInfo();
        }else{
            // The panel loads asynchronously, so the stored message is applied inside the load
            // callback.
            ResourceLoader.loadUIResource ("Common/MsgboxPanel", delegate (GameObject go) {
                msgboxPanel = go.GetComponent<MsgboxPanelCtrl>();
                Transform parent = UIManager.instance.getCoverUIRoot();
                msgboxPanel.transform.SetParent(parent);
                msgboxPanel.transform.localScale = Vector3.one;
                msgboxPanel.transform.localPosition = Vector3.zero;
                updateInfo();

                Canvas.ForceUpdateCanvases();

            });
        }
    }

    public void setMsgboxCountDown(uint count, UnityAction cbFinish = null)
    {
        if (count > 0) {
            // Before the panel has ever been shown, or while it is hidden, the countdown and its start
            // time are stored so the time already spent can be taken off later.
            if (!createPenelFinish || msgboxPanel == null || !msgboxPanel.gameObject.activeInHierarchy) {
                countDown = count;
                cbTimeFinish = cbFinish;
                msgGenerateTime = Time.time;
            } else {
                msgboxPanel.setTimeCountDown (count, cbFinish);
            }
        }
    }

    public void updateInfo()
    {
        if(msgboxPanel == null)
        {
            return;
        }

        if (!checkShowAble ()) {
            msgboxPanel.gameObject.SetActive(false);
            return;
        }

        createPenelFinish = true;

        msgboxPanel.setItemIcon(iconType);
        iconType = 0;

        msgboxPanel.setMsgboxInfo(txtButton, title, desc, cbEnsure, cbCancle);

        if (countDown > 0) {
            // Waiting time is subtracted: a 20-second countdown shown 5.3 seconds late runs for
            // (uint)14.7, which is 14 seconds.
            float surplusTime = countDown - ( Time.time - msgGenerateTime );
            if(surplusTime > 0){
                msgboxPanel.setTimeCountDown ((uint)surplusTime, cbTimeFinish);
            }
        }

        resetInfo ();
    }

    bool checkShowAble()
    {
        DailytaskTipsPanelCtrl daily = UIManager.instance.getPanelInTip<DailytaskTipsPanelCtrl>();
        // While the daily task tips panel is active, the box is hidden and the message stays
        // pending.
        if (daily != null && daily.gameObject.activeSelf) {
            return false;
        }

        // An expired countdown discards the message: with count 20 and 25 seconds waited, nothing
        // is shown and the stored finish callback is dropped without being called.
        if (countDown > 0 && Time.time - msgGenerateTime > countDown) {
            resetInfo ();
            return false;
        }

        return true;
    }

    public void checkMsgInfo()
    {
        // An empty button text means no message is pending.
        if (string.IsNullOrEmpty (txtButton)) {
            return;
        }
        updateInfo ();
    }

    string getIconName()
    {
        // 1 maps to the diamond icon, 2 to gold, and any other value to an empty path.
        if (iconType == 1) {
            return "Art/UI/Common/icon_diamond.png";
        } else if (iconType == 2) {
            return "Art/UI/Common/icon_gold.png";
        }
        return string.Empty;
    }

    public void onInviteToGame(ulong playerID,uint roomID)
    {
        List<friendDataInfo> infos = ChatManager.instance.getFriendInfo ();
        friendDataInfo info = infos.Find ((friendDataInfo friend) => {
            return friend.friendID == playerID;
        });

        // The name is used only when the found entry's ID equals playerID; otherwise the invite
        // text gets an empty name.
        string friendName = info.friendID == playerID ? info.name : string.Empty;

        UnityAction accept = delegate() {
            callbackInviteToGame (playerID, roomID, true);
        };

        UnityAction cancle = delegate() {
            callbackInviteToGame (playerID, roomID, false);
        };

        string txts = LocalUtil.getText ("Common.accept") + ":" + LocalUtil.getText ("Common.reject");

        setMsgboxInfo (txts, LocalUtil.getText("Common.Tip"), LocalUtil.getText ("Room.inviteGame", friendName), accept, cancle);
        // Cancel is also the countdown's finish callback. The countdown is set after the info, so
        // it follows whichever path the info took.
        setMsgboxCountDown(20, cancle);
    }

    public void callbackInviteToGame(ulong playerID,uint roomID,bool bAccept)
    {
        // Acceptance is sent as 1 and rejection as 0.
        KBEngine.Event.fireIn ("replyInviteFriendJoin", playerID, roomID, bAccept ? 1 : 0);
    }

    public void closeMsgBox()
    {
        if (!msgboxPanel) {
            return;
        }

        // Only hides the panel; it stays loaded and any pending info is kept.
        msgboxPanel.gameObject.SetActive (false);
    }

}
