/*
 * Drives a slide-in friends sidebar with two pooled lists: pending friend requests and the friends
 * themselves, both rebuilt from ChatManager's friend data. Refresh requests come from KBEngine
 * events and from OnEnable's entry tween. The first refresh runs at once and later ones are merged
 * into a single delayed rebuild through the waitting flag and a coroutine. Rows send clicks back
 * here to open a lazily created FriendChatCtrl, to delete a friend or to invite one. A chat can be
 * asked for before its row exists: the friend's ID is parked in chatWithID and the chat opens when
 * that row is filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class FriendPanelCtrl : MonoBehaviour
{
    /// <summary>
    /// Created on the first chat request by chatWithFriend and kept for the panel's lifetime; the
    /// panel only shows or hides it after that.
    /// </summary>
    public FriendChatCtrl friendChatCtrl { get; private set; }
    /// <summary>
    /// Set once per OnEnable from the room panel. Rows read it to decide whether to show their
    /// invite button, and it also stops a parked chatWithID from opening a chat.
    /// </summary>
    bool inviteFriendGame;

    RectTransform rectTrans;
    ScrollRect scrollRect;
    Image scoreImage;
    Text nameText;
    Button delFriendBtn;
    GameObject inviteTitleGO;
    GameObject friendTitleGO;
    /// <summary>
    /// Delete mode: while true every friend row shows its delete button. OnDisable turns it off so
    /// the panel always reopens in normal mode.
    /// </summary>
    bool bDelFriend = false;
    float moveTime;
    /// <summary>
    /// Set while a delayed refresh coroutine is pending, so extra refresh events during the wait
    /// add nothing. OnDisable resets it because Unity stops coroutines when the object is
    /// deactivated, which would otherwise leave it stuck at true.
    /// </summary>
    bool waitting;
    FriendInfoItem curSelectedItem;
    Transform inviteParent;
    Transform friendParent;
    /// <summary>
    /// Friend whose chat should open as soon as that friend's row is filled; 0 means none.
    /// </summary>
    ulong chatWithID;
    MainPanelCtrl mainPanel;

    float waitTime = 0.2f;
    /// <summary>
    /// Last score whose icon was requested. It starts at -1 so the first real score always loads an
    /// icon.
    /// </summary>
    int backupScore = -1;
    /// <summary>
    /// True until the first refresh. That first refresh runs without delay, and the entry tween
    /// uses half of moveTime while this is still true.
    /// </summary>
    bool isAwake = true;

    /// <summary>
    /// Object pools: hidden rows wait in the queues for reuse, and the lists hold the rows
    /// currently shown, in display order.
    /// </summary>
    Queue<FriendInviteItem> cacheFriendInviteItemQueue = new Queue<FriendInviteItem>();
    List<FriendInviteItem> curFriendInviteItemList = new List<FriendInviteItem>();

    Queue<FriendInfoItem> cacheFriendInfoItemQueue = new Queue<FriendInfoItem>();
    List<FriendInfoItem> curFriendInfoItemList = new List<FriendInfoItem>();

    FriendTipsCtrl friendTipsCtrl;


    void Awake()
    {
        // Slide-out on close: killing running tweens stops a half-finished entry tween, so its
        // completion refresh does not fire, and the object is deactivated only after it has moved
        // off screen.
        gameObject.AddComponent<DisableEasytouch>();
        rectTrans = transform as RectTransform;
        TransformUtil.findChild<Button>(transform, "CloseBG").onClick.AddListener(()=> { 
            hideChatPanel();
            rectTrans.DOKill();
            rectTrans.DOLocalMoveX(-500, 0.15f).OnComplete(()=> {
                gameObject.SetActive(false);
            });
        });
        Transform playerInfoTrans = transform.FindChild("bg_player_name_title");
        scoreImage = TransformUtil.findChild<Image>(playerInfoTrans, "bg_player_score");
        nameText = TransformUtil.findChild<Text>(playerInfoTrans, "bg_name/txt_player_name");
        var btn = TransformUtil.findChild<Button>(transform, "bt_add_friend");
        btn.onClick.AddListener(()=> { 
            var panel = UIManager.instance.getPanelInTip<AddFriendCtrl>();
            if(panel != null)
            {
                panel.gameObject.SetActive(true);
            }
            else
            {
                // Loads and parents the add-friend panel only when the tip layer does not already
                // hold one; otherwise the existing panel is just shown.
                ResourceManager.instance.loadResource("Prefabs/UI/Common/AddFriendPanel.prefab", typeof(GameObject), (go)=> {
                    var newPanelTrans = (go as GameObject).transform;
                    newPanelTrans.SetParent(UIManager.instance.getTipUIRoot());
                    newPanelTrans.localPosition = Vector3.zero;
                    newPanelTrans.localScale = Vector3.one;
                });
            }
        });
        delFriendBtn = TransformUtil.findChild<Button>(transform, "bt_del_friend");
        // Toggles delete mode and updates the button label and every visible row together.
        delFriendBtn.onClick.AddListener(()=> { 
            bDelFriend = !bDelFriend;
            updateDeleteFriendState();
        });
        scrollRect = TransformUtil.findChild<ScrollRect>(transform, "ScrollView");
        inviteParent = scrollRect.content.FindChild("Invite");
        friendParent = scrollRect.content.FindChild("Friend");

        // Handlers are bound by method name strings, so renaming these methods silently breaks the
        // binding. Both list-change events lead to the same rebuild. Registration lasts until
        // OnDestroy, so events can arrive while the panel is hidden.
        KBEngine.Event.registerOut("friendInfoFlush", this, "onRefresFriendInfoList");
        KBEngine.Event.registerOut("eventReciveMsg", this, "onReciveMsgUpdate");
        KBEngine.Event.registerOut("friendStateChange", this, "onRefresFriendInfoList");
        KBEngine.Event.registerOut("onNotifyFriendScore", this, "onNotifyFriendScore");
        updateName();
        moveTime = 0.5f;
    }
    void OnEnable()
    {
        // Each opening starts off screen at x = -500 and slides to 0: 0.25 s the first time
        // (moveTime 0.5 × 0.5), 0.5 s afterwards. The list is rebuilt only when the slide ends.
        rectTrans.anchoredPosition = new Vector2(-500, 0);
        rectTrans.DOLocalMoveX(0, isAwake ? moveTime * 0.5f : moveTime).OnComplete(()=> {
            onRefresFriendInfoList();
        });
        if (CameraController.instance != null)
        {
            CameraController.instance.isShowFriendUI = true;
        }
        updateScore();

        inviteFriendGame = false;
        var roomInfoPanel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
        // Invite mode holds only while the room panel exists and allows inviting; it is re-checked
        // on every opening.
        if (roomInfoPanel != null && roomInfoPanel.enableInviteFriend())
        {
            inviteFriendGame = true;
        }

        // Outside invite mode, the sender of the latest unread message is parked so that their
        // chat opens automatically when the list is built.
        if(!inviteFriendGame)
        {
            ulong unreadSenderID = ChatManager.instance.getLastUnviewMsg();
            if (unreadSenderID > 0)
            {
                chatWithID = unreadSenderID;
            }
        }
    }
    void OnDisable()
    {
        if (CameraController.instance != null)
        {
            CameraController.instance.isShowFriendUI = false;
        }
        if (bDelFriend)
        {
            bDelFriend = false;
            updateDeleteFriendState();
        }

        waitting = false;

        // Finds the small friend tips view in the layer that matches the game state and caches it
        // once it is found. It is then refreshed so that it reflects changes made here.
        if (GameStateManager.instance.currentState == GameState.Start)
        {
            if (friendTipsCtrl == null)
            {
                friendTipsCtrl = UIManager.instance.getPanelInMain<FriendTipsCtrl>();
            }
        }
        else if (GameStateManager.instance.currentState == GameState.Gaming)
        {
            if (friendTipsCtrl == null)
            {
                friendTipsCtrl = UIManager.instance.getPanelInBase<FriendTipsCtrl>();
            }
        }
        if (friendTipsCtrl != null)
        {
            friendTipsCtrl.onRefresFriendInfoList();
        }

        hideChatPanel();
    }
    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }
    void updateName()
    {
        var player = KBEngine.KBEngineApp.app.player();
        if (player == null)
        {
            return;
        }
        // The two player entity classes store the nickname under different property names.
        string nickNameKey = player.className == "Player" ? "name" : "nameC";
        nameText.text = (String)player.getDefinedProperty(nickNameKey);
    }

    void updateScore()
    {
        var player = KBEngine.KBEngineApp.app.player();
        if (player == null)
        {
            return;
        }

        // The score may come boxed as int or as UInt32. An unbox must match the exact type, so the
        // non-int case unboxes to UInt32 and then converts; any other boxed type would throw.
        string key = player.className == "Player" ? "score" : "playerScore";
        object scoreObj = player.getDefinedProperty(key);
        if (scoreObj == null)
        {
            return;
        }

        int score = 0;
        if (scoreObj.GetType() == typeof(int))
        {
            score = (int)scoreObj;
        }
        else
        {
            score = (int)(UInt32)scoreObj;
        }
        // Skips the icon request when the score has not changed since the last call.
        if (score == backupScore)
        {
            return;
        }
        backupScore = score;
        ResourceHelper.instance.getScoreIcon(score, (sprite)=> {
            scoreImage.sprite = sprite;
        });
    }

    /// <summary>
    /// Closes an open chat whose friend is no longer in the friend data, for example after a
    /// deletion.
    /// </summary>
    void updateChatPanel()
    {
        if (friendChatCtrl)
        {
            ulong chatPlayer = friendChatCtrl.friendID;

            var infoList = ChatManager.instance.getFriendInfo();
            var hasData = infoList.Exists(friend => friend.friendID == chatPlayer);
            if (!hasData)
            {
                friendChatCtrl.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A null item closes the chat and clears the selection. Clicking the row that is already
    /// selected does nothing, so the chat is not reloaded.
    /// </summary>
    void onFriendClick(FriendInfoItem item)
    {
        if (!item)
        {
            if (friendChatCtrl)
            {
                friendChatCtrl.gameObject.SetActive(false);
            }
            setCurSelectedItem(null);
            return;
        }
        if (curSelectedItem && curSelectedItem.id == item.id)
        {
            return;
        }
        chatWithFriend(item);
    }
    /// <summary>
    /// Only one row is highlighted at a time: the previous row is deselected before the new one is
    /// selected. Passing null just clears the highlight.
    /// </summary>
    void setCurSelectedItem(FriendInfoItem item)
    {
        if (curSelectedItem)
        {
            curSelectedItem.deselected();
        }
        if (item)
        {
            item.selected();
        }
        curSelectedItem = item;
    }


    /// <summary>
    /// Returns all shown request rows to the pool and rebuilds them from friend entries flagged
    /// isApply, newest applyTime first. The group title is created once, kept as the first sibling
    /// so it stays above the rows, and hidden when there are no requests.
    /// </summary>
    void updateFriendInvite()
    {
        curFriendInviteItemList.ForEach(a =>
        {
            a.gameObject.SetActive(false);
            cacheFriendInviteItemQueue.Enqueue(a);
        });
        curFriendInviteItemList.Clear();
        var inviteList = ChatManager.instance.getFriendInfo().Where(a => a.isApply).OrderByDescending(b => b.applyTime).ToList();
        var inviteCount = inviteList.Count;
        if (inviteCount > 0)
        {
            if (inviteTitleGO)
            {
                inviteTitleGO.SetActive(true);
                updateInviteCount(inviteCount);
            }
            else
            {
                ResourceLoader.loadUIResource("Common/FriendGroupTitleItem", (go)=> {
                    inviteTitleGO = go;
                    inviteTitleGO.transform.SetParent(inviteParent);
                    inviteTitleGO.transform.localScale = Vector3.one;
                    inviteTitleGO.transform.SetAsFirstSibling();
                    updateInviteCount(inviteCount);
                });
            }

            int count = inviteList.Count;
            for (int i = 0; i < count; ++i)
            {
                var info = inviteList[i];
                // Each reused row is moved to the last sibling so the on-screen order follows
                // inviteList. Listeners are attached only when a row is first created, and pooled
                // rows keep them.
                if (cacheFriendInviteItemQueue.Count > 0)
                {
                    var item = cacheFriendInviteItemQueue.Dequeue();
                    item.gameObject.SetActive(true);
                    updateFriendInviteItem(item, info);
                    curFriendInviteItemList.Add(item);

                    item.transform.SetAsLastSibling();
                }
                else
                {
                    ResourceLoader.loadUIResource("Common/friend_inviteitem", go =>
                    {
                        var item = go.AddComponent<FriendInviteItem>();
                        item.transform.SetParent(inviteParent);
                        item.transform.SetAsLastSibling();
                        item.transform.localScale = Vector3.one;
                        updateFriendInviteItem(item, info);
                        item.agreeEvent += (id) =>
                        {
                            // Agreeing replies with 1 and refusing replies with 0, both through
                            // the same server event.
                            KBEngine.Event.fireIn("replyAddFriend", id, (UInt32)1);
                        };
                        item.refuseEvent += (id) =>
                        {
                            KBEngine.Event.fireIn("replyAddFriend", id, (UInt32)0);
                        };

                        curFriendInviteItemList.Add(item);
                    });
                }
            }
        }
        else
        {
            if (inviteTitleGO)
            {
                inviteTitleGO.SetActive(false);
            }
        }

    }
    /// <summary>
    /// Lets outside code re-apply the current invite mode to the visible friend rows without
    /// rebuilding them.
    /// </summary>
    public void updateFriendListForInvite()
    {
        if (curFriendInfoItemList == null || curFriendInfoItemList.Count == 0)
        {
            return;
        }
        curFriendInfoItemList.ForEach(a=> { 
            a.checkEnableShowInviteBtn(inviteFriendGame);
        });
    }

    public void updateFriendList()
    {
        // Kept to select the row of the open chat again once the list is rebuilt.
        ulong curChatID = getCurChatID();
        setCurSelectedItem(null);
        foreach (var item in curFriendInfoItemList)
        {
            item.gameObject.SetActive(false);
            cacheFriendInfoItemQueue.Enqueue(item);
        }
        curFriendInfoItemList.Clear();
        // The online count treats every state other than playerState_off as online. For example,
        // three friends with one offline give 2 of 3 in the title.
        var infoList = ChatManager.instance.getFriendInfo().Where(a => !a.isApply).ToList();
        var onlineCount = infoList.Where(a => a.state != playerState.playerState_off).Count();
        if (friendTitleGO)
        {
            friendTitleGO.SetActive(true);
            updateFriendCount(onlineCount, infoList.Count);
        }
        else
        {
            ResourceLoader.loadUIResource("Common/FriendGroupTitleItem", go =>
            {
                friendTitleGO = go;
                friendTitleGO.transform.SetParent(friendParent);
                friendTitleGO.transform.SetAsFirstSibling();
                friendTitleGO.transform.localScale = Vector3.one;
                updateFriendCount(onlineCount, infoList.Count);
            });
        }

        var unviewMsgList = ChatManager.instance.getUnviewMsg(EnumChatType.EnumChatType_p2p);
        // LINQ OrderBy is stable, so with chained sorts the last one is the main key. Online
        // friends come before offline ones, then friends with a chat record, then friends with
        // unread messages. For example, among online friends, one with a record but no unread
        // message comes before one with an unread message but no record.
        List<friendDataInfo> sortList = ChatManager.instance.getFriendInfo().Where(a => !a.isApply).OrderByDescending(a => unviewMsgList.Any(b => b.sendDBID == a.friendID)).OrderByDescending(c => ChatManager.instance.hasChatRecord(c.friendID)).OrderBy(e => e.state == playerState.playerState_off).ToList();

        int count = sortList.Count;
        for (int i = 0; i < count; ++i)
        {
            var info = sortList[i];
            if (cacheFriendInfoItemQueue.Count > 0)
            {
                var item = cacheFriendInfoItemQueue.Dequeue();
                item.gameObject.SetActive(true);
                updateFriendInfoItem(item, info);
                curFriendInfoItemList.Add(item);

                item.transform.SetAsLastSibling();
            }
            else
            {
                // A new row is wired to this panel's handlers once. It joins curFriendInfoItemList
                // only when the load callback runs, so the reselect below finds it only if that
                // has already happened.
                ResourceLoader.loadUIResource("Common/friend_infoitem", go =>
                {
                    var item = go.AddComponent<FriendInfoItem>();
                    item.transform.SetParent(friendParent);
                    item.transform.SetAsLastSibling();
                    item.transform.localScale = Vector3.one;
                    updateFriendInfoItem(item, info);
                    item.chatEvent += (selectedItem) =>
                    {
                        onFriendClick(selectedItem);
                    };
                    item.deleteEvent += (deleteItem) =>
                    {
                        onBtnDelFriend(deleteItem);
                    };
                    item.inviteEvent += (friendID) =>
                    {
                        onBtnInviteFriendGame(friendID);
                    };
                    item.viewEvent += (friendID) =>
                    {
                        onBtnViewFriend(friendID);
                    };
                    curFriendInfoItemList.Add(item);
                });
            }
        }

        // Highlights again the row of the chat that was open before the rebuild.
        if (curChatID > 0)
        {
            setCurSelectedItem(curFriendInfoItemList.FirstOrDefault(a=> a.id == curChatID));
        }
    }

    void updateInviteCount(int count)
    {
        inviteTitleGO.GetComponentInChildren<Text>().text = LocalUtil.getText("Firend.FriendApply", count);
    }
    void updateFriendCount(int online, int total)
    {
        friendTitleGO.GetComponentInChildren<Text>().text = LocalUtil.getText("Firend.OnlineCount", online, total);
    }
    void updateFriendInviteItem(FriendInviteItem item, friendDataInfo info)
    {
        if (item == null)
        {
            return;
        }
        item.updateInfo(info.friendID, info.name, info.applyTime);
    }
    void updateFriendInfoItem(FriendInfoItem item, friendDataInfo info)
    {
        if (item == null)
        {
            return;
        }
        item.updateInfo(info.friendID, info.name, info.state, info.score);
        // The unread dot is suppressed for the friend whose chat is currently open.
        item.setHasUnreadMsg(ChatManager.instance.hasUnviewMsg(EnumChatType.EnumChatType_p2p, info.friendID) && info.friendID != getCurChatID());
        if (bDelFriend)
        {
            item.showDeleteBtn();
        }
        else
        {
            item.hideDeleteBtn();
        }

        item.checkEnableShowInviteBtn(inviteFriendGame);

        // Opens a parked chat request once its row is filled and clears chatWithID so it opens
        // only once. This is skipped in invite mode.
        if (!inviteFriendGame && info.friendID == chatWithID)
        {
            chatWithID = 0;
            chatWithFriend(item);
        }
    }

    /// <summary>
    /// After the first refresh, rebuilds are delayed by waitTime (0.2 s), so a burst of events
    /// leads to one rebuild.
    /// </summary>
    IEnumerator onRefresFriendInfoListDelay()
    {
        if(!isAwake)
        {
            yield return new WaitForSeconds(waitTime);
        }
        waitting = false;
        onRefresFriendInfoListInternal();
    }
    void onRefresFriendInfoListInternal()
    {
        // Stops any pending delayed refresh, because this direct rebuild makes it unneeded. Invite
        // rows are rebuilt before friend rows, and the chat check runs last so it sees the current
        // friend data.
        StopAllCoroutines();
        updateFriendInvite();
        updateFriendList();
        updateChatPanel();
    }

    ulong getCurChatID()
    {
        // Returns 0 when no chat is open; friend IDs shown here are taken to be above 0. Read from
        // the chat itself, since updateFriendList clears the selection before it fills the rows.
        return friendChatCtrl && friendChatCtrl.gameObject.activeInHierarchy ? friendChatCtrl.friendID : 0;
    }
    /// <summary>
    /// The button label and every row's delete button follow bDelFriend together. Rows filled later
    /// read the same flag in updateFriendInfoItem.
    /// </summary>
    void updateDeleteFriendState()
    {
        delFriendBtn.GetComponentInChildren<Text>().text = LocalUtil.getText(bDelFriend ? "Firend.CancelDelete" : "Firend.DeleteFriend");
        curFriendInfoItemList.ForEach(a =>
        {
            if (bDelFriend)
            {
                a.showDeleteBtn();
            }
            else
            {
                a.hideDeleteBtn();
            }
        });
    }
    void hideChatPanel()
    {
        if (friendChatCtrl)
        {
            friendChatCtrl.gameObject.SetActive(false);
        }
    }

    //发送消息给玩家
    public void chatWithFriend(FriendInfoItem item)
    {
        // Selecting comes first so a null item still clears the highlight before returning.
        setCurSelectedItem(item);
        if (!item)
        {
            return;
        }
        if (friendChatCtrl == null)
        {
            // The chat panel is placed beside this panel under the same parent and stretched with
            // a left offset of 494. Closing it clears the row highlight.
            ResourceLoader.loadUIResource("Common/FriendChatPanel", go =>
            {
                go.transform.SetParent(transform.parent);
                go.transform.SetAsLastSibling();
                go.transform.localScale = Vector3.one;
                var rectTrans = go.transform as RectTransform;
                rectTrans.offsetMax = new Vector2(0, 0);
                rectTrans.offsetMin = new Vector2(494, 0);
                friendChatCtrl = go.GetComponent<FriendChatCtrl>();
                friendChatCtrl.closeEvent += () =>
                {
                    setCurSelectedItem(null);
                };
                friendChatCtrl.onChatWith(item.id);
            });
        }
        else
        {
            // Brings the existing chat back into view on top of its siblings and switches it to
            // the new friend.
            if(!friendChatCtrl.gameObject.activeSelf)
                friendChatCtrl.gameObject.SetActive(true);
            friendChatCtrl.transform.SetAsLastSibling();
            friendChatCtrl.onChatWith(item.id);
        }
    }
    /// <summary>
    /// When the friend has no row yet, the ID is parked and the chat opens once
    /// updateFriendInfoItem fills that row; otherwise the chat opens now.
    /// </summary>
    public void chatWithFriend(ulong playerID)
    {
        FriendInfoItem curItem = curFriendInfoItemList.FirstOrDefault(a => a.id == playerID);
        if (curItem == null)
        {
            chatWithID = playerID;
        }
        else
        {
            chatWithID = 0;
            chatWithFriend(curItem);
        }
    }

    public void onRefresFriendInfoList()
    {
        // Unity's overloaded equality makes a destroyed component equal null. Events that arrive
        // while the panel is hidden are ignored, because OnEnable's tween rebuilds the list
        // anyway.
        if (this == null || gameObject == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (isAwake)
        {
            isAwake = false;
            onRefresFriendInfoListInternal();
        }
        else
        {
            if (waitting)
            {
                return;
            }
            waitting = true;
            StartCoroutine(onRefresFriendInfoListDelay());
        }
    }
    public void onBtnDelFriend(FriendInfoItem item)
    {
        ulong playerID = item.id;
        // friendDataInfo is a struct, so casting to a nullable type lets FirstOrDefault return
        // null instead of a default-filled entry when no friend matches.
        friendDataInfo? info = ChatManager.instance.getFriendInfo().Where(a => a.friendID == playerID).Cast<friendDataInfo?>().FirstOrDefault();
        if(info == null)
        {
            return;
        }
        // Nothing changes until the dialog is confirmed. Then the local data is updated, the row
        // goes back to the pool and the server is told.
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Alert"), LocalUtil.getText("Firend.ConfirmDeleteFriend", info.Value.name), () => {
            ChatManager.instance.deleteFriend(playerID);
            item.gameObject.SetActive(false);
            curFriendInfoItemList.Remove(item);
            cacheFriendInfoItemQueue.Enqueue(item);
            KBEngine.Event.fireIn("delFriend", playerID);
        });
    }

    public void onBtnViewFriend(ulong playerID)
    {
        var friendList = ChatManager.instance.getFriendInfo();
        bool hasFriend = friendList.Exists(friend => friend.friendID == playerID && friend.state == playerState.playerState_Game);
        if (hasFriend)
        {
        }
    }

    /// <summary>
    /// An invite goes out only for a known friend whose state is none of offline, in a room or in a
    /// game, and only while the current room has a nonzero ID.
    /// </summary>
    public void onBtnInviteFriendGame(ulong playerID)
    {
        if (!ChatManager.instance || !ChatManager.instance.getFriendInfo().Exists(a => a.friendID == playerID))
        {
            Debug.Log("玩家不存在");
            return;
        }

        var friendInfo = ChatManager.instance.getFriendInfo().First(a => a.friendID == playerID);
        switch (friendInfo.state)
        {
            case playerState.playerState_off:
                Debug.Log("玩家离线");
                return;
            case playerState.playerState_Room:
                Debug.Log("玩家在房间里");
                return;
            case playerState.playerState_Game:
                Debug.Log("玩家在游戏里");
                return;
        }

        if (!RoomInfoMgr.Instance || RoomInfoMgr.Instance.curRoomInfo.roomID == 0)
        {
            Debug.Log("房间不存在");
            return;
        }

        KBEngine.Event.fireIn("inviteFriendJoin", playerID);
    }

    // 收到玩家消息更新
    public void onReciveMsgUpdate(EnumChatType chatType, uint sendID, ulong sendDBID, string sender, string content, string audioStr)
    {
        // Only private messages mark a row. The selected row is skipped because its chat is
        // already showing.
        if (chatType != EnumChatType.EnumChatType_p2p)
        {
            return;
        }
        var item = curFriendInfoItemList.FirstOrDefault(a => a.id == sendDBID);
        if (item && curSelectedItem != item)
        {
            item.setHasUnreadMsg(true);
        }
    }

    // 玩家得分更新
    public void onNotifyFriendScore(ulong dbid, int score)
    {
        // For an unsigned ID, dbid <= 0 holds only when it is 0. Negative scores are ignored.
        if (dbid <= 0 || score < 0)
        {
            return;
        }

        if (curFriendInfoItemList == null || curFriendInfoItemList.Count == 0)
        {
            return;
        }

        var friend = curFriendInfoItemList.FirstOrDefault(a => a.id == dbid);
        if (!friend)
        {// 目前好友界面不存在该好友
            return;
        }
        // After the score is updated, the invite button is checked again with the current invite
        // mode.
        friend.updateScore(score);
        friend.checkEnableShowInviteBtn(inviteFriendGame);
    }
}
