/*
 * Runs a single-use add-friend dialog. On Start it wires its buttons and shows the player's own
 * ID. The OK handler then checks the typed code against that ID and against ChatManager's friend
 * list, and fires an addFriend event into KBEngine. Every path that ends the dialog goes through
 * onAddFriendCancel, which destroys the whole panel object, so initControl must run before any
 * click reaches the handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;


public class AddFriendCtrl : MonoBehaviour {
    //输入朋友名字
    InputField inputFriendText;
    Text txtMyID;
	void Start () {
        initControl();
        updateInfo();
	}

    void initControl()
    {
        //ok按钮添加回调
        Transform _transOk = transform.FindChild("img_bg/bt_ok");
        _transOk.GetComponent<Button>().onClick.AddListener(onAddFriendOk);
        //cancel按钮添加回调
        Transform _transCancel = transform.FindChild("img_bg/bt_cancel");
        _transCancel.GetComponent<Button>().onClick.AddListener(onAddFriendCancel);
        inputFriendText = transform.FindChild("img_bg/input_friend_name_field").GetComponent<InputField>();
        txtMyID = transform.FindChild("img_bg/txt_myid").GetComponent<Text>();
        // A click on the panel root's own Button also closes the dialog, just like the cancel
        // button.
        GetComponent<Button>().onClick.AddListener(onAddFriendCancel);
    }

    public void updateInfo()
    {
        // N0 adds group separators, e.g. 123456789 becomes 123,456,789 in a comma-grouping
        // culture. Each comma is then swapped for an apostrophe coloured fully transparent, so the
        // digits keep a visible gap between groups without showing a comma.
        string _showID = string.Format("{0:N0}", ChatManager.instance.showID);
        this.txtMyID.text = LocalUtil.getText("Firend.Code", _showID.Replace(",", "<color=#00000000>'</color>"));
    }
    void onAddFriendOk()
    {
        // Empty input skips every check and falls through to close the dialog.
        if (inputFriendText.text.Length > 0)
        {
            // Only nine-character codes that read as a number are accepted; anything else shows an
            // error and closes the panel.
            UInt64 _friendId;
            if (inputFriendText.text.Length != 9 || !UInt64.TryParse(inputFriendText.text, out _friendId))
            {
                MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.ErrorFriendID"), null, null);
                onAddFriendCancel();
                return;
            }
            // Entering the player's own ID only shows a message; unlike the bad-format case, the
            // dialog stays open.
            if (_friendId == ChatManager.instance.showID)
            {
                MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.CantAddSelf"), null, null);
                return;
            }

            List<friendDataInfo> _friendInfo = ChatManager.instance.getFriendInfo();
            foreach (friendDataInfo data in _friendInfo)
            {
                if (data.friendID == _friendId)
                {
                    // An existing entry shows one of two messages depending on isApply; either way
                    // nothing is sent and the dialog stays open.
                    if (data.isApply)
                    {
                        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.ReadyReceive"), null, null);
                    }
                    else
                    {
                        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.ReadyFriend"), null, null);
                    }
                    return;
                }

            }


            //抛出消息到服务器 添加好友

            KBEngine.Event.fireIn("addFriend", _friendId, 1u);
            // The field is cleared after the request is fired, then execution falls through to
            // close the dialog.
            inputFriendText.text = string.Empty;
        }

        //关闭 添加好友界面
        onAddFriendCancel();
    }


    void onAddFriendCancel()
    {
        GameObject.Destroy(this.gameObject);
    }
}
