/*
 * Shows a one-to-one conversation with the friend in friendID, reading rows from ChatManager's
 * per-friend P2P list instead of the shared channel list. onChatWith sets the friend, clears the
 * shown rows, moves that friend's unviewed messages into the P2P list and loads them all. Sending
 * checks the friend's online state first. An offline or unknown friend gets a local notice row and
 * nothing is sent. Otherwise the message is stored in the P2P list and passed to the base
 * sendChat.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// 朋友之间聊天界面
/// </summary>
public class FriendChatCtrl : ChatCtrlBase
{
    private Text titleTxt;

    public event Action closeEvent;

    public UInt64 friendID { get; set; }

    protected override void Awake() {
        base.Awake();
        // The back button only hides the panel; OnDisable then raises closeEvent.
        transform.Find("btn_black").GetComponent<Button>().onClick.AddListener(() => { 
            this.gameObject.SetActive(false);	
        });
        titleTxt = transform.Find("txt_title").GetComponent<Text>();
    }

    protected override void onBtnInputChange()
    {
        
    }

    protected override bool checkSend()
    {
        // No cooldown applies between private messages.
        return true;
    }

    public override void onReciveMsg(EnumChatType chatType, uint sendID, UInt64 sendDBID, string sender, string content, string audioStr)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (this.curChatType != chatType)
        {
            return;
        }
        // Only the player's own messages and the current friend's are kept; both are filed under
        // friendID, since a friend's sendDBID equals it here.
        if (!ChatManager.instance.isSelf(sendDBID) && sendDBID != friendID)
        {
            return;
        }
        UInt64 chatFriendID = ChatManager.instance.isSelf(sendDBID) ? friendID : sendDBID;
        ChatManager.instance.addP2PMsg(chatFriendID, chatType, sendID, sendDBID, sender, content, audioStr, false);
        ChatManager.instance.removeUnviewChat(chatType, sendDBID);
        tryUpdateContent();
    }


    protected override int getMsgCount()
    {
        List<chatDataInfo> list = ChatManager.instance.getP2PMsg(friendID);
        return list == null ? 0 : list.Count;
    }

    protected override chatDataInfo? getchatDataInfo()
    {
        // Reads index endIdx + 1 from this friend's list; ChatManager decides what is returned
        // past the end.
        return ChatManager.instance.getP2PMsgData(friendID, endIdx + 1);
    }

    protected override void sendTextChat()
    {
        sendChat("", inputChat.text);
    }

    protected override void sendVoiceChat(string file, string words)
    {
        sendChat(file, words);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (closeEvent != null) closeEvent();
    }

    private void updateChatContent()
    {
        clearChatInfo();
        List<friendDataInfo> friendList = ChatManager.instance.getFriendInfo();
        foreach (friendDataInfo info in friendList)
        {
            if (info.friendID == friendID)
            {
                titleTxt.text = LocalUtil.getText("Firend.Chating", info.name);
                break;
            }
        }
        reviewHistory();
        int inputType = ChatManager.instance.getInputTypeP2P(friendID);
        // Any non-zero stored input type means voice; onBtnInputChange runs when that differs from
        // the panel's current mode.
        bool isVoiceInput = inputType == 0 ? false : true;
        if (isVoiceInput != isVoiceChat)
        {
            onBtnInputChange();
        }
    }

    //显示历史聊天记录
    private void reviewHistory()
    {
        // This friend's unviewed p2p messages are copied into its P2P list and their unviewed
        // marks cleared before everything is loaded.
        List<chatDataInfo> list = ChatManager.instance.getUnviewMsg(EnumChatType.EnumChatType_p2p).Where(a => a.sendDBID == friendID).ToList();
        list.ForEach(a => {
            ChatManager.instance.addP2PMsg(a.sendDBID, a.chatType, a.sendID, a.sendDBID, a.sender, a.content, a.audioData, false);
        });
        ChatManager.instance.removeUnviewChat(EnumChatType.EnumChatType_p2p, friendID);
        updateAllContent();
    }

    //发送聊天消息
    private void sendChat(string file, string words)
    {
        if (string.IsNullOrEmpty(words))
        {
            return;
        }


        uint sendID = (uint)KBEngine.KBEngineApp.app.player().id;
        UInt64 sendDBID = ChatManager.instance.playerDBID;



        // Lifted to nullable, so a friendID no longer in the friend list gives null.
        friendDataInfo? firendInfo = ChatManager.instance.getFriendInfo().Where(a => a.friendID == this.friendID).Cast<friendDataInfo?>().FirstOrDefault();
        // A state of 0 counts as offline; the notice is stored as a row, the input is cleared, and
        // nothing reaches the server.
        if (firendInfo == null || firendInfo.Value.state == 0)//如果不在线[需要显示离线信息]
        {
            ChatManager.instance.addP2PMsg(friendID, this.curChatType, sendID, sendDBID, "", LocalUtil.getText("Firend.FriendOffline", firendInfo != null ? firendInfo.Value.name : "")
                , "", true);
            tryUpdateContent();
            inputChat.text = "";
            return;
	    }

        ChatManager.instance.addP2PMsg(friendID, this.curChatType, sendID, sendDBID, "", words, file, false);

        // The friend ID travels in recvID; the base method also stores the message in the common
        // list and fires the send event.
        sendChat((uint)curChatType
            , words
            , "sendChat"
            , "name"
            , (uint)friendID
            , file);
    }

    public void onChatWith(UInt64 playerID)
    {
        this.friendID = playerID;
        updateChatContent();
        // Recorded in ChatManager after the conversation has loaded.
        ChatManager.instance.curChatFriendID = this.friendID;
    }
}
