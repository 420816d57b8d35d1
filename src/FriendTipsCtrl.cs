/*
 * Drives the friend button. A red dot shows while any friend request or unread private message
 * exists. An incoming private message appears for three seconds. A click opens the friend panel,
 * reusing one in the tip layer or loading a new one. The dot is refreshed when the object is
 * enabled and on every "friendInfoFlush" event.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 好友按钮 (大厅和战斗界面): 有未读私聊或好友请求时显示红点, 收到私聊时短暂显示消息, 点击打开好友面板.
/// </summary>
public class FriendTipsCtrl : MonoBehaviour
{
    GameObject newFlag;     //红点
    GameObject msgObj;      //消息提示
    Text msgText;

    void Awake()
    {
        transform.FindChild("bt_friend").GetComponent<Button>().onClick.AddListener(onBtnFriend);
        newFlag = transform.FindChild("bt_friend/img_new").gameObject;
        msgObj = transform.FindChild("bg_msg").gameObject;
        msgText = TransformUtil.findChild<Text>(transform, "bg_msg/txt_msg");
        msgObj.SetActive(false);
        // The handler is registered by method name, so renaming onRefresFriendInfoList breaks the
        // subscription. OnDestroy removes every registration for this object.
        KBEngine.Event.registerOut("friendInfoFlush", this, "onRefresFriendInfoList");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void OnEnable()
    {
        onRefresFriendInfoList();
    }

    //收到私聊
    public void checkFriendMsg(ulong sendDBID, string sender, string content)
    {
        newFlag.SetActive(true);
        msgText.text = sender + ": " + content;
        msgObj.SetActive(true);
        // Cancelling the pending hide restarts the three-second timer, so each new message stays
        // visible for the full time.
        CancelInvoke("hideMsg");
        Invoke("hideMsg", 3f);
    }

    //好友列表刷新或好友面板关闭后刷新红点
    public void onRefresFriendInfoList()
    {
        if (ChatManager.instance == null) return;   //登录界面预加载主界面时还没有 ChatManager
        // The dot is on if any friend entry is a pending request or if any private message is
        // still unviewed.
        bool hasApply = ChatManager.instance.getFriendInfo().Exists(a => a.isApply);
        newFlag.SetActive(hasApply || ChatManager.instance.getUnviewMsg(EnumChatType.EnumChatType_p2p).Count > 0);
    }

    void hideMsg()
    {
        msgObj.SetActive(false);
    }

    void onBtnFriend()
    {
        hideMsg();
        FriendPanelCtrl friendPanelCtrl = UIManager.instance.getPanelInTip<FriendPanelCtrl>();
        // An existing panel is shown again and brought to the front instead of loading a second
        // copy.
        if (friendPanelCtrl != null)
        {
            friendPanelCtrl.gameObject.SetActive(true);
            friendPanelCtrl.transform.SetAsLastSibling();
            return;
        }
        ResourceLoader.loadUIResource("Common/FriendPanel", (GameObject go) =>
        {
            go.transform.SetParent(UIManager.instance.getTipUIRoot());
            go.transform.localScale = Vector3.one;
            RectTransform rt = go.transform as RectTransform;
            // Zero offsets stretch the new panel to fill the tip root.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        });
    }
}
