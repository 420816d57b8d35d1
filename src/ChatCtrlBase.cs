/*
 * Drives a scrolling chat panel. It sends text or voice messages through ChatManager and KBEngine
 * events, and it receives messages that KBEngine events route back. It fills the scroll view with
 * ChatContentItem rows, pulled one list index at a time. endIdx records the last index already
 * shown and taskCount how many rows are still owed; updateContent(int, bool) adds work and the
 * virtual updateContent drains it, reusing pooled rows before cloning the prefab that Awake loads
 * asynchronously. Subclasses change the message source through getMsgCount and getchatDataInfo,
 * and change sending through sendTextChat, sendVoiceChat and checkSend. A voice message is sent
 * only when the conversion event arrives while recording is still flagged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using KBEngine;
using System;

/// <summary>
/// 聊天脚本基类.负责通用功能[如:发送文字聊天,发送语音聊天]
/// </summary>
public class ChatCtrlBase : MonoBehaviour
{
    protected const bool enableVoiceChat = false;
    public Sprite inputTextSprite;
    public Sprite inputTextPressedSprite;
    public Sprite inputVoiceSprite;
    public Sprite inputVoicePressedSprite;

    /// <summary>
    /// Selects which ChatManager list this panel reads and which incoming messages it keeps; the
    /// Game and Team types also turn off the scroll-driven loading in Awake and OnEnable.
    /// </summary>
    public EnumChatType curChatType;

    protected ScrollRect scrollRect; //滚动框
    protected bool isVoiceChat = false;//是否在语音输入模式

    /// <summary>
    /// Pool of hidden rows filled by clearChatInfo; updateContent takes a row from here before
    /// instantiating a new one.
    /// </summary>
    protected Queue<ChatContentItem> cacheItemQueue = new Queue<ChatContentItem>();

    protected List<ChatContentItem> curItemList = new List<ChatContentItem>();

    protected InputField inputChat;
    protected GameObject voiceChat;
    /// <summary>
    /// -1 means nothing is shown yet; the next row read is always list index endIdx + 1, so after
    /// three messages are shown it is 2 and index 3 comes next.
    /// </summary>
    protected int endIdx = -1; //当前显示到链表的位置到了哪里

    /// <summary>
    /// Seconds; checkChatCD passes only when at least this long has passed since chatLastTime,
    /// which sendChat sets after each send.
    /// </summary>
    private float chatCD = 3; //聊天发送限制[不能连续发言]
    private float chatLastTime; //最后一次聊天出现的时间
    private bool isRecording  = false;
    private VoiceInputTipCtrl voiceInputTipsCtrl;
    private bool isInTop = false; //ScrollView显示在顶部,表示信息已经都被拿出来了

    private UnityEngine.UI.SpriteState inputTextSpriteState{ //发送文字状态精灵设置
        get{ 
            return new UnityEngine.UI.SpriteState()
            {
                pressedSprite = inputTextPressedSprite
            }; 
        }
    }
    UnityEngine.UI.SpriteState inputVoiceSpriteState //发送语音状态精灵设置
    {
        get{
            return new UnityEngine.UI.SpriteState()
            {
                pressedSprite = inputVoicePressedSprite
            }; 
        }
    }

    /// <summary>
    /// Rows still to be added; updateContent decrements it per row and zeroes it when the source
    /// runs out.
    /// </summary>
    private int taskCount;
    private FriendTipsCtrl friendTipsCtrl;
    private Button changeInputTypeBtn;

    /// <summary>
    /// EasyTouch state saved when recording starts, so hideVoiceInputTip turns EasyTouch back on
    /// only if it was on before.
    /// </summary>
    private bool easytouchBackupState = false;

    private GameObject contentItemPrefab;

    /// <summary>
    /// ScrollView是否往顶部滑动
    /// </summary>
    /// <value><c>true</c> if scroll on top; otherwise, <c>false</c>.</value>
    private bool scrollOnTop
    {
        // A normalized position of 1 is the top of the view; 0.99 gives a little slack so the top
        // is detected while slightly short of it.
        get { return scrollRect.verticalNormalizedPosition >= 0.99f; }
    }

	protected virtual bool needUpdateContent
	{
		get {
			// Rows also load while at most 15 are shown (endIdx 14 or lower), so a short list
			// fills even when the view is not at the top.
			return scrollOnTop || endIdx < 15;
		}
	}

    void OnEnable()
    {
        // Game and Team panels skip this catch-up; other panels load every message not yet shown
        // each time they are enabled.
        if (!isInGame())
        {
            updateAllContent();
        }
    }

    void OnDestroy() {
        if (Voice.instance) {
            Voice.instance.stopVoice();
        }
        // Drops every KBEngine binding this object registered, including those added by
        // subclasses.
        KBEngine.Event.deregisterOut(this);
    }

    protected virtual void Awake() {
        if (!contentItemPrefab) {
            // The prefab arrives through a callback; until then InstantiateItem returns null and
            // updateContent stops early, leaving taskCount for a later call.
            ResourceLoader.loadUIResource("Common/ChatContentItem", delegate(GameObject go) {
                if (go == null) {
                    return;
                }
                // The panel may be destroyed before the load completes, in which case the loaded
                // object is destroyed instead of kept.
                if (this && transform) {
                    contentItemPrefab = go;
                    contentItemPrefab.SetActive(false);
                    // Kept hidden under this panel as the template that InstantiateItem clones.
                    contentItemPrefab.transform.SetParent(transform);
                } else {
                    GameObject.Destroy(go);
                }
            });
        }
        scrollRect = transform.FindChild("scrollView_chat").GetComponent<ScrollRect>();
        if(!isInGame()) {
            scrollRect.verticalNormalizedPosition = 1;
            // Scrolling near the top, or with few rows shown, pulls further messages, so history
            // loads page by page as the user scrolls.
            scrollRect.onValueChanged.AddListener(delegate(Vector2 position)
            {
				if (needUpdateContent)
                {
                    updateAllContent();
                }
            });
        }
        
        inputChat = GetComponentInChildren<InputField>();
		inputChat.text = string.Empty;
		// Finishing an edit is the send trigger; checkSend gates it, which in this class means the
		// cooldown.
		inputChat.onEndEdit.AddListener(delegate(string str)
        {
            if (this.checkSend())
            {
                this.sendTextChat();
            }
        });

        changeInputTypeBtn = TransformUtil.findChild<Button>(transform, "bt_input_change", false);
        changeInputTypeBtn.onClick.AddListener(onBtnInputChange);

        voiceChat = transform.Find("bt_downvoice").gameObject;
        voiceChat.SetActive(false);

        // A press disables EasyTouch, starts recording and shows the tip, loading the tip prefab
        // on the first press.
        EventTriggerListener.Get(voiceChat).onDown += delegate(GameObject go)
        {
            if (Voice.instance == null)
            {
                return;
            }
            easytouchBackupState = EasyTouch.GetEnabled();
            EasyTouch.SetEnabled(false);
            Voice.instance.startRecord();//开始录制
            isRecording = true;
            //语音提示
            if (voiceInputTipsCtrl)
            {
                voiceInputTipsCtrl.show();
            }
            else
            {
				// Loaded once and kept in voiceInputTipsCtrl; later presses reuse it.
				ResourceLoader.loadUIResource("Common/VoiceInputTip", delegate(GameObject voiceGO)
                {
                    if (voiceGO == null)
                    {
                        return;
                    }
                    voiceGO.transform.SetParent(UIManager.instance.getTipUIRoot());
                    voiceGO.transform.localScale = Vector3.one;
                    voiceGO.transform.localPosition = Vector3.zero;
                    voiceInputTipsCtrl = voiceGO.GetComponent<VoiceInputTipCtrl>();
                    if (voiceInputTipsCtrl)
                    {
                        voiceInputTipsCtrl.show();
                    }
                });
            }
        };
        EventTriggerListener.Get(voiceChat).onUp += delegate(GameObject go)
        {
            endRecord();//录制语音结束
        };
        // Dragging off the button ends the recording just like releasing it.
        EventTriggerListener.Get(voiceChat).onExit += delegate (GameObject go){
            endRecord();//录制语音结束
        };

        // Handlers are bound by method name as strings, so renaming onReciveMsg or the voice
        // handlers breaks these bindings without a compile error.
        KBEngine.Event.registerOut("eventReciveMsg", this, "onReciveMsg");
        KBEngine.Event.registerOut("onVoiceRecordFailed", this, "onVoiceRecordFailed");
        KBEngine.Event.registerOut("onVoiceRecordSucess", this, "onVoiceRecordSucess");
        KBEngine.Event.registerOut("onVoiceConvertSuccess", this, "onVoiceConvertSuccess");
    }

    protected virtual void OnDisable()
    {
        if (Voice.instance)
        {
            Voice.instance.stopVoice();    
        }
    }

    /// <summary>
    /// 文字,语音切换点击事件
    /// </summary>
    protected virtual void onBtnInputChange(){
        
    }

    /// <summary>
    /// 检查发送
    /// </summary>
    protected virtual bool checkSend()
    {
        return checkChatCD();
    }
    //收到聊天信息 
	public virtual void onReciveMsg(EnumChatType chatType, uint sendID, UInt64 sendDBID, string sender, string content, string audioStr)
    {
        // Private messages notify the friend tip panel even when this panel shows another channel;
        // the panel is looked up among the main panels first, then under ControlPanel, and cached
        // once found.
        if (chatType == EnumChatType.EnumChatType_p2p)
        {
            if (friendTipsCtrl == null)
            {
                friendTipsCtrl = UIManager.instance.getPanelInMain<FriendTipsCtrl>();
            }
            if (friendTipsCtrl == null)
            {
                var controlPanel = UIManager.instance.getBaseUIRoot().FindChild("ControlPanel");
                if (controlPanel != null)
                {
                    friendTipsCtrl = controlPanel.GetComponentInChildren<FriendTipsCtrl>();
                }
            }
            if (friendTipsCtrl != null)
            {
                friendTipsCtrl.checkFriendMsg(sendDBID, sender, content);
            }
        }

        if (chatType != curChatType)
            return;
        // Stored before the active check, so a hidden panel still keeps the message and shows it
        // on its next OnEnable.
        ChatManager.instance.addCommonMsg(chatType, sendID, sendDBID, sender, content, audioStr);
        ChatManager.instance.removeUnviewChat(chatType, sendDBID);
        if (!gameObject.activeInHierarchy)
            return;
        tryUpdateContent();
    }

    //发送文字聊天信息
    protected virtual void sendTextChat()
    {
        sendChat((uint)curChatType
            , inputChat.text
            , "sendChat");
    }
    //发送语音聊天消息
    protected virtual void sendVoiceChat(string file, string words)
    {
        // The recognised words are the message content; if they are empty, sendChat drops the
        // voice message.
        sendChat((uint)curChatType
            , words
            , "sendChat"
            , "name", 0, file);

    }

    protected virtual int getMsgCount()
    {
        if (!ChatManager.instance)
        {
            return 0;
        }
        List<chatDataInfo> list = ChatManager.instance.getCommonMsgList(curChatType);
        if (list == null)
        {
            return 0;
        }
        return list.Count;
    }

    /// <summary>
    /// Returns the entry just after endIdx, or null when the list is missing or exhausted, which
    /// ends the drain loop.
    /// </summary>
    protected virtual chatDataInfo? getchatDataInfo()
    {
        List<chatDataInfo> list = ChatManager.instance.getCommonMsgList(curChatType);
        int idx = endIdx + 1;
        if (list == null || idx < 0 || idx >= list.Count)
        {
            return null;
        }
        return list[idx];
    }

    private bool checkChatCD()
    {
        return Time.time - chatLastTime >= chatCD;
    }

    private void updateContent(int taskCount, bool forceToTop = false)
    {
        // Returns when every message is already shown; with 10 messages and endIdx 9, no tasks are
        // added.
        if (endIdx >= getMsgCount() - 1)
        {
            return;
        }
        addTask(taskCount);
        updateContent(forceToTop);
    }

	protected virtual void updateContent(bool forceToTop = false) {
        // Each pass shows one message; a null from getchatDataInfo zeroes taskCount, while a
        // missing prefab breaks out and keeps the remaining count.
        while (taskCount > 0) 
       {
            chatDataInfo? ret = getchatDataInfo();
            if (ret != null)
            {
                ChatContentItem item = null;
                if (cacheItemQueue.Count > 0)
                {
                    item = cacheItemQueue.Dequeue();
                    item.gameObject.SetActive(true);

                }
                else
                {
                    item = InstantiateItem();
                    if (item == null)
                    {
                        break;
                    }
                }
                // Each new row becomes the first child, so the most recently pulled index sits at
                // the top of the content.
                item.transform.SetAsFirstSibling();
                item.updateInfo(ret.Value);
                curItemList.Add(item);
                this.endIdx++;
                this.taskCount--;
				// Showing a message clears the unviewed mark for its sender.
				ChatManager.instance.removeUnviewChat(curChatType, ret.Value.sendDBID);
            }
            else
            {
                this.taskCount = 0;
            }
        }
        if (forceToTop)
        {
            scrollRect.verticalNormalizedPosition = 1;
        }
    }

    private void addTask(int count)
    {
        taskCount += count;
    }

    /// <summary>
    /// 是否在游戏中[游戏聊天模式有特殊逻辑]
    /// </summary>
    /// <returns><c>true</c>, if in game was ised, <c>false</c> otherwise.</returns>
    private bool isInGame()
    {
        return curChatType == EnumChatType.EnumChatType_Game
            || curChatType == EnumChatType.EnumChatType_Team;
    }
    
    /// <summary>
    /// Acts only while recording; isRecording stays set until the conversion callback, which uses
    /// it to decide whether to send.
    /// </summary>
    void endRecord()
    {
        if (!isRecording)
        {
            return;
        }
        if (Voice.instance == null)
        {
            return;
        }
        Voice.instance.endRecord();//录制语音结束
    }

	//客户端发送聊天信息
	protected void sendChat(uint sendChannel, string content, string sendFun="sendChat",
	                        string sendNamePropterty="name", uint recvID = 0, string voiceFile="")
	{
		// Empty content is dropped before anything is stored or sent.
		if (string.IsNullOrEmpty(content))
		{
			return;
		}
		Entity player = KBEngineApp.app.player();
		if (player == null){
			return;
		}

		// Player entities keep the display name in name and others in nameC; an empty name falls
		// back to Guest.
		string senderName = (string)player.getDefinedProperty (player.className.Equals ("Player") ? "name" : "nameC");
		if (string.IsNullOrEmpty (senderName)) {
			senderName = "Guest";
		}
		// The message is stored and shown locally before the server call, so the sender sees it at
		// once.
		ChatManager.instance.addCommonMsg(curChatType, (uint)player.id, ChatManager.instance.playerDBID, senderName, content, voiceFile);
        tryUpdateContent();
		// Text goes out immediately as a KBEngine in-event; a voice message is handed to
		// ChatManager together with its file instead.
		if (string.IsNullOrEmpty (voiceFile)) {
			KBEngine.Event.fireIn (sendFun, recvID, sendChannel, senderName, content, voiceFile);
		} else {
			ChatManager.instance.addVoiceChatSendInfo(sendFun, recvID, sendChannel, senderName, content, voiceFile);
		}
		inputChat.text = "";
		// Restarts the cooldown that checkChatCD measures.
		chatLastTime = Time.time;
	}

    protected void tryUpdateContent()
    {
        if (needUpdateContent)
        {
            // Pulls one more row and snaps the view to the top.
            updateContent(1, true);
        }
    }

    protected void updateAllContent()
    {
        // Requests every remaining row: with 12 messages and endIdx 4 it asks for 8, but only
        // indexes 5 to 11 exist, so the drain adds 7 rows and stops on the null.
        updateContent(getMsgCount() - endIdx);
    }

    //实例化一个Item
    protected ChatContentItem InstantiateItem()
    {
        if (contentItemPrefab == null)
        {
            return null;
        }
        var go = Instantiate(contentItemPrefab);
        // The clone gets its ChatContentItem here and is sized for the current chat type.
        var item = go.AddComponent<ChatContentItem>();
        item.gameObject.SetActive(true);
        item.transform.SetParent(scrollRect.content.transform);
        item.transform.localScale = Vector3.one;
        item.setSize(curChatType);
        return item;
    }

    //语音转换成功
    public void onVoiceConvertSuccess(string file, string words)
    {
        print("onVoiceConvertSuccess file:" + file + "  words :" + words + "    isVoiceChat:" + isVoiceChat + "   isRecording:" + isRecording);
        // Sends only when the panel is in voice mode and its own recording is flagged; clearing
        // the flag first stops a repeated callback from sending twice.
        if (!isVoiceChat)
        {
            return;      
        }
        if (!isRecording)
        {
            return;
        }
        isRecording = false;
        sendVoiceChat(file, words);
    }

	/// <summary>
	/// Returns every shown row to the pool and resets endIdx and taskCount, so the next update
	/// starts again from index 0.
	/// </summary>
	public void clearChatInfo(){
		foreach(ChatContentItem item in curItemList) {
			item.gameObject.SetActive(false);
			cacheItemQueue.Enqueue(item);
		}
		curItemList.Clear();
		scrollRect.verticalNormalizedPosition = 1;
		this.endIdx = -1;
		this.taskCount = 0;
	}

	public void onVoiceRecordFailed(){
		hideVoiceInputTip ();
	}

	public void onVoiceRecordSucess(){
		hideVoiceInputTip ();
	}

	void hideVoiceInputTip() {
		FriendChatCtrl friendCtrl = UIManager.instance.getPanelInTip<FriendChatCtrl> ();
		// While the friend chat panel is open, only a p2p panel hides the tip, so other panels'
		// callbacks leave it showing.
		if (friendCtrl && friendCtrl.gameObject.activeInHierarchy && curChatType != EnumChatType.EnumChatType_p2p) {
			return;
		}
		if (voiceInputTipsCtrl && voiceInputTipsCtrl.gameObject.activeInHierarchy) {
			voiceInputTipsCtrl.hide ();
			if (easytouchBackupState) {
				EasyTouch.SetEnabled (true);
				easytouchBackupState = false;
			}
		}
	}
}
