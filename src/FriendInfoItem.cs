/*
 * Represents one row of a friend list. Awake finds the child widgets, hides the delete button, the
 * invite button and the unread flag, fixes the row height through a LayoutElement, and remembers
 * the default button sprite. The owner fills the row via updateInfo and listens to chatEvent,
 * viewEvent, inviteEvent and deleteEvent, which the row raises from its buttons with its id or
 * with itself. The stored state decides the name colour and whether the view button raises
 * viewEvent or inviteEvent.
 */
using System;
using System.Collections;
using KBEngine;
using UnityEngine;
using UnityEngine.UI;

public class FriendInfoItem : MonoBehaviour
{
    /// <summary>
    /// Row height applied as the LayoutElement's preferredHeight.
    /// </summary>
    public const int height = 76;

    private Text nameText;
    private Text stateText;

    private Button viewBtn;
    private Button deleteBtn;
    private Image rankImage;

    private GameObject chatFlag;
    private Button btn;
    private Sprite btnDefaultSprite;
    private Button inviteBtn;

    public event Action<FriendInfoItem> chatEvent;

    public ulong id { get; private set; }
    public playerState state { get; private set; }


    public event Action<ulong> viewEvent;
    public event Action<ulong> inviteEvent;
    public event Action<FriendInfoItem> deleteEvent;

    bool isSelected;

    void Awake()
    {
        nameText = transform.FindChild("Text").GetComponent<Text>();
        stateText = transform.FindChild("txt_state").GetComponent<Text>();
        chatFlag = transform.FindChild("img_flag").gameObject;
        viewBtn = transform.FindChild("bt_view").GetComponent<Button>();
        inviteBtn = transform.FindChild("bt_invite").GetComponent<Button>();
        inviteBtn.gameObject.SetActive(false);
        inviteBtn.onClick.AddListener(onInviteOfflineFriendClick);

        chatFlag.SetActive(false);
        btn = gameObject.GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            setHasUnreadMsg(false);
            // Events are invoked without a null check, so the owner must subscribe to chatEvent,
            // viewEvent, inviteEvent and deleteEvent before the buttons are used.
            chatEvent(this);
        });
        viewBtn.onClick.AddListener(() =>
        {
            // A friend in a game is viewed, a friend in the hall is invited, and any other state
            // only logs.
            if (state == playerState.playerState_Game)
            {
                viewEvent(id);
            }
            else if (state == playerState.playerState_hall)
            {
                inviteEvent(id);
            }
            else
                print("错误的状态 " + state);
        });
        deleteBtn = transform.FindChild("bt_del").GetComponent<Button>();
        deleteBtn.onClick.AddListener(() => deleteEvent(this));
        deleteBtn.gameObject.SetActive(false);


        rankImage = transform.FindChild("img_rank").GetComponent<Image>();

       var layoutElement=gameObject.AddComponent<LayoutElement>();
        layoutElement.preferredHeight = height;

        btnDefaultSprite = btn.image.sprite;

    }

    void updateName(string name)
    {
        // Offline friends show grey, and every other state shows green.
        if (state == playerState.playerState_off)
        {
            nameText.text = "<color=#9D9D9DFF>" + name + "</color>";
        }
        else
        {
            nameText.text = "<color=#8CFF4AFF>" + name + "</color>";
        }
    }

    void updateState(playerState state)
    {
        this.state = state;
        // The localisation key is built from the enum name, e.g. playerState.playerState_hall.
        stateText.text = LocalUtil.getText("playerState." + state);
    }


    void onInviteOfflineFriendClick()
    {
        // Disabling the Button component blocks repeat invites until delayEnable turns it back on
        // five seconds later.
        inviteBtn.enabled = false;
        KBEngine.Event.fireIn("pushInviteOfflineFriend", id);
        var sure = LocalUtil.getText("Common.Sure");
        var tit = LocalUtil.getText("Friend.InviteTitle");
        var desctxt = LocalUtil.getText("Friend.InviteDesc");
        MsgboxManager.instance.setMsgboxInfo(sure, tit, desctxt, null, null);
        StartCoroutine(delayEnable());
    }

    // 延时启用邀请离线好友.
    IEnumerator delayEnable()
    {
        yield return new WaitForSeconds(5f);
        inviteBtn.enabled = true;
    }

    public void updateInfo(ulong id, string name, playerState state, int score)
    {
        this.id = id;
        // State must be set before the name, because updateName picks its colour from state.
        updateState(state);
        updateName(name);
        updateScore(score);
    }

    public void setHasUnreadMsg(bool hasMsg)
    {
        chatFlag.SetActive(hasMsg);
    }

    public void showDeleteBtn()
    {
        deleteBtn.gameObject.SetActive(true);
    }

    public void hideDeleteBtn()
    {
        deleteBtn.gameObject.SetActive(false);
    }


    public void selected()
    {
        setHasUnreadMsg(false);
        isSelected = true;
        // The sprite arrives through a callback. isSelected is checked again inside it, so a
        // deselect made in the meantime is not overwritten by the highlight.
        ResourceHelper.instance.getFriendImg("image_friend_select_bg", sprite =>
        {
            if (isSelected)
                btn.image.sprite = sprite;
        });
    }

    public void deselected()
    {
        isSelected = false;
        btn.image.sprite = btnDefaultSprite;
    }


    public void showViewBtn()
    {
        viewBtn.gameObject.SetActive(true);
    }


    public void hideViewBtn()
    {
        viewBtn.gameObject.SetActive(false);
    }

    public void updateScore(int score)
    {

        // The rank icon is set from the score through a callback rather than directly.
        ResourceHelper.instance.getScoreIcon(score, sprite =>
        {
            rankImage.sprite = sprite;
        });
    }

    //根据邀请参数判断是否显示邀请按钮.
    public void checkEnableShowInviteBtn(bool isInvite)
    {
        if (isInvite)
        {
            // Inviting needs the friend to be in the hall and RoomInfoMgr to allow this id; if no
            // RoomInfoMgr instance exists, the button is hidden.
            var canInvite = state == playerState.playerState_hall && RoomInfoMgr.Instance != null && RoomInfoMgr.Instance.enableInvite(id);
            if (canInvite)
            {
                showViewBtn();
            }
            else
            {
                hideViewBtn();
            }
        }
        else
        {
            hideViewBtn();
        }
    }
}
