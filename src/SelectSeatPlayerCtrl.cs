/*
 * Popup shown beside another player's seat in the room. It offers adding that player as a friend,
 * and the room owner can also remove them from the seat. It closes when the seat empties or
 * changes hands, so checkPlayerInfo is called again whenever room data refreshes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 房间里点击其他玩家座位时弹出: 加好友, 房主可把该玩家移出座位 (removeSeatPlayer).
/// </summary>
public class SelectSeatPlayerCtrl : MonoBehaviour
{
    private Transform bgTrans;
    private Text nameText;
    private Button addFriendBtn;
    private Button kickBtn;

    private int roomIndex;      //座位下标
    private roomPlayerData player;

    void Awake()
    {
        bgTrans = transform.FindChild("img_bg");
        nameText = TransformUtil.findChild<Text>(bgTrans, "txt_name");
        addFriendBtn = TransformUtil.findChild<Button>(bgTrans, "bt_add_friend");
        kickBtn = TransformUtil.findChild<Button>(bgTrans, "bt_kick");
        addFriendBtn.onClick.AddListener(onBtnAddFriend);
        kickBtn.onClick.AddListener(onBtnKick);
        // 点击背景关闭
        GetComponent<Button>().onClick.AddListener(hide);
    }

    public void setPlayerInfo(int roomIndex, GameObject playerListObj)
    {
        this.roomIndex = roomIndex;
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        // 弹框显示在所点座位处
        bgTrans.position = playerListObj.transform.GetChild(roomIndex).position;
        checkPlayerInfo();
    }

    //房间信息刷新后: 座位上的玩家已离开则关闭
    public void checkPlayerInfo()
    {
        // A seat index past the end of roomSeats counts as empty (ID 0).
        int playerID = roomIndex < RoomInfoMgr.Instance.roomSeats.Count ? RoomInfoMgr.Instance.roomSeats[roomIndex] : 0;
        player = RoomInfoMgr.Instance.getRoomPlayerData(playerID);
        // The popup closes when the seat is empty or when the looked-up player's id does not match
        // the seat's ID.
        if (playerID <= 0 || player.id != playerID)
        {
            hide();
            return;
        }
        nameText.text = player.name;
        // Add friend is hidden for existing friends and for the player's own seat.
        addFriendBtn.gameObject.SetActive(!ChatManager.instance.isFriend(player.DBID) && !ChatManager.instance.isSelf(player.DBID));
        // Only the room owner sees the remove button.
        kickBtn.gameObject.SetActive(RoomInfoMgr.Instance.isMyRoom());
    }

    void onBtnAddFriend()
    {
        // After sending the friend request, a message box confirms it was sent and the popup
        // closes.
        KBEngine.Event.fireIn("addFriend", player.DBID, (uint)0);
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.ReadySend"), null, null);
        hide();
    }

    void onBtnKick()
    {
        // The request names the room, the seat index and the player's id.
        KBEngine.Event.fireIn("removeSeatPlayer", RoomInfoMgr.Instance.curRoomInfo.roomID, roomIndex, player.id);
        hide();
    }

    void hide()
    {
        gameObject.SetActive(false);
    }
}
