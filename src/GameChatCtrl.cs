/*
 * Shows a short in-match chat overlay that keeps no paged history. Sent and received messages go
 * into a small queue, and each updateContent call drains it into rows appended at the bottom. Rows
 * fade through ChatContentItem and report back by recoveryEvent. They are then hidden, and once
 * more than stayCount rows exist they are pooled for reuse. A toggle picks team (channel 1) or all
 * (channel 0) for sending. Received messages arrive through eventReciveGameingChat, and the
 * player's own are skipped because sends queue them locally.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 游戏内的聊天内容
/// </summary>
public class GameChatCtrl : ChatCtrlBase
{
    private const byte stayCount = 5;//固定聊天条数
    private Queue<chatDataInfo> chatDataQueue = new Queue<chatDataInfo>(); //聊天信息
    private Image chatBackground;//聊天区背景
    private bool teamChannel = true;

    //选好方位，始终修改RectTransform的 宽，高，位置

    protected override bool needUpdateContent
    {
        get
        {
            // Always true, so every send or receive redraws regardless of scroll position.
            return true;
        }
    }

    IEnumerator Start()
    {
        // The size and position below are applied one frame after Start begins.
        yield return null;
        RectTransform rectTrans = transform as RectTransform;
        rectTrans.sizeDelta = new Vector2(400f,60f);
        rectTrans.anchoredPosition = new Vector2(0f,125f);
    }

    protected override void Awake() {
        base.Awake();
        GameObject inputGO = transform.FindChild("input_chat").gameObject;
		EventTriggerListener.Get(inputGO).onDown += delegate(GameObject go) {
            fadeOutItem();//输入文本框点击事件
        };
	    EventTriggerListener.Get(inputGO).onDeselect += delegate(GameObject go) {
            //点击其他地方.失去选中输入文本状态.
            inputChat.DeactivateInputField();
	    };
        // Starts on the team channel only when the room reports a teammate.
        teamChannel = RoomInfoMgr.Instance.hasTeammate();
        Button changeChannelBtn = transform.Find("bt_channeltype").GetComponent<Button>();
        updateChannelBtnText();
        changeChannelBtn.onClick.AddListener(()=> {
            teamChannel = !teamChannel;
            updateChannelBtnText();
            fadeOutItem();
        });

        // Added alongside the base class handler, so one press both starts recording and brings
        // the rows back.
        EventTriggerListener.Get(voiceChat).onDown += delegate(GameObject go) {
            fadeOutItem();//录音按钮按下，淡化聊天记录
        };
        EventTriggerListener.Get(scrollRect.gameObject).onDown += delegate(GameObject go){
            fadeOutItem();//聊天文字框按下.淡化聊天记录
        };
        chatBackground = scrollRect.GetComponent<Image>();
        chatBackground.enabled = false;//聊天记录背景显示区

		// Bound by method name like the base registrations; the base OnDestroy removes it.
		KBEngine.Event.registerOut("eventReciveGameingChat", this, "onChatRecive"); //收到聊天时
    }

    protected override void onBtnInputChange()
    {
        base.onBtnInputChange();
        fadeOutItem();
    }

    protected override void sendTextChat()
    {
		// Queued locally; the base sendChat then calls tryUpdateContent, which reaches this
		// class's updateContent, and onChatRecive ignores the server echo by matching the player's
		// DBID.
		addChatInfo (ChatManager.instance.playerDBID,
                     (uint)KBEngine.KBEngineApp.app.entity_id,
                     (uint)(teamChannel ? 1 : 0),
		             (string)KBEngine.KBEngineApp.app.player ().getDefinedProperty (KBEngine.KBEngineApp.app.player ().className.Equals ("Player") ? "name" : "nameC"),
		             inputChat.text, "");
        // Channel 1 is team and 0 is all; recvID carries the player's DBID.
        sendChat((uint)(teamChannel ? 1 : 0)
			, inputChat.text
            , "sendChatGameing"
			, "nameC", (uint)ChatManager.instance.playerDBID);
    }
		
    protected override void sendVoiceChat(string file, string words) 
    {
		addChatInfo (ChatManager.instance.playerDBID,
		             (uint)KBEngine.KBEngineApp.app.entity_id,
		             (uint)(teamChannel ? 1 : 0),
		             (string)KBEngine.KBEngineApp.app.player ().getDefinedProperty (KBEngine.KBEngineApp.app.player ().className.Equals ("Player") ? "name" : "nameC"),
		             words, file);
		
		sendChat((uint)(teamChannel ? 1 : 0)
		         , words
                ,"sendChatGameing"
		         , "nameC", (uint)ChatManager.instance.playerDBID, file);
    }

    public void updateChannel()
    {
        // Spectators are forced onto the all channel.
        if (RoomManager.instance.IsWatcher)
        {
            teamChannel = false;
            this.updateChannelBtnText();
        }
    }

    private void updateChannelBtnText()
    {
        Button changeChannelBtn = transform.Find("bt_channeltype").GetComponent<Button>();
        Text txt = changeChannelBtn.GetComponentInChildren<Text>();
        txt.text = teamChannel ? LocalUtil.getText("Chat.Team") : LocalUtil.getText("Chat.All");
    }

    protected override void updateContent(bool forceToTop = false)
    {
        // The background shows only when rows are about to be added.
        chatBackground.enabled = chatDataQueue.Count > 0;//如果消息队列多于0 则chatbackground显示
		while (chatDataQueue.Count > 0)
		{
			chatDataInfo info = chatDataQueue.Dequeue();
            ChatContentItem item = null;
            if (cacheItemQueue.Count > 0)
			{
				item = cacheItemQueue.Dequeue();
                item.gameObject.SetActive(true);
            }
			else
			{
				item = InstantiateItem();
				if (item == null) {
					break;
				}
                // Only newly created rows subscribe, so a pooled row keeps its single
                // subscription.
                item.recoveryEvent+=recoveryItem;
			}
			// Unlike the base class, rows go to the bottom.
			item.transform.SetAsLastSibling();
			item.updateInfo(info);
			curItemList.Add(item);
		}
    }

	private void recoveryItem(ChatContentItem item) {
		item.gameObject.SetActive (false);
		// The background hides once no row is visible.
		if (!curItemList.Any(a=>a.gameObject.activeInHierarchy)) {
			chatBackground.enabled = false;
		}
		//只显示5条消息
		if (curItemList.Count <= stayCount)
			return;
		// Up to stayCount rows stay hidden in curItemList so fadeOutItem can show them again;
		// beyond that, the finished row is cleared and pooled.
		item.clear ();
		curItemList.Remove (item);
		cacheItemQueue.Enqueue (item);
	}

    //fade out
    private void fadeOutItem()
    {
        // Shows every kept row again and restarts its fade, so touching the input, voice button,
        // scroll area or channel toggle reveals recent messages.
        if (curItemList.Count > 0)
        {
            curItemList.ForEach(a => {
                a.gameObject.SetActive(true);
                a.fadeOut();//fade out
            });
            chatBackground.enabled = true;
        }
    }

	private void addChatInfo(ulong senddbid, uint entityID, uint chatType, string sender, string content, string audioStr)
	{
		chatDataInfo info = new chatDataInfo();
		// Channel 1 maps to team and every other value to all-server, as sendTextChat sends them.
		info.chatType = chatType == 1 ? EnumChatType.EnumChatType_Team : EnumChatType.EnumChatType_AllServer;
		info.sendDBID = senddbid;
		info.sendID = entityID;
		info.sender = sender;
		info.content = content;
		info.audioData = audioStr;

		//超出5条将最前面的移除
		if (chatDataQueue.Count > stayCount) {
            // Trims the oldest entry only when the queue already holds more than stayCount.
            chatDataQueue.Dequeue();
		}
		chatDataQueue.Enqueue(info);
	}

	public void onChatRecive(ulong senddbid, uint entityID, uint chatType, string sender, string content, string audioStr)
	{
        if (senddbid == ChatManager.instance.playerDBID)//自己发出的消息肯定在本地有处理过.这儿不处理
        {
            return;
        }
		//只处理频道0和1的消息.
		if (chatType != 0 && chatType != 1)
		{
			return;
		}
		addChatInfo(senddbid, entityID, chatType, sender, content, audioStr);
		// Drains the queue at once, since received game messages bypass ChatManager's lists.
		updateContent();
	}
}
