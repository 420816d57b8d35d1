/*
 * One row in the friend-request list. updateInfo stores the requester's ID and shows the name and
 * request time. The agree and refuse buttons raise events that carry that ID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 好友请求列表中的一项; 同意/拒绝时发出对方的 ID.
/// </summary>
public class FriendInviteItem : MonoBehaviour
{
    public event Action<ulong> agreeEvent;
    public event Action<ulong> refuseEvent;

    private Text nameText;
    private Text timeText;
    private ulong friendID;

    void Awake()
    {
        nameText = TransformUtil.findChild<Text>(transform, "txt_name");
        timeText = TransformUtil.findChild<Text>(transform, "txt_time");
        TransformUtil.findChild<Button>(transform, "bt_agree").onClick.AddListener(() =>
        {
            // friendID is read when the button is clicked, so the row reports whatever the last
            // updateInfo set.
            if (agreeEvent != null) agreeEvent(friendID);
        });
        TransformUtil.findChild<Button>(transform, "bt_refuse").onClick.AddListener(() =>
        {
            if (refuseEvent != null) refuseEvent(friendID);
        });
    }

    //applyTime: 请求时间 (UTC 秒)
    public void updateInfo(ulong friendID, string name, uint applyTime)
    {
        this.friendID = friendID;
        nameText.text = name;
        // Seconds since the Unix epoch are converted to local time. For example, 0 becomes
        // 1970-01-01 00:00 UTC and is shown as "MM-dd HH:mm" in the device's time zone.
        timeText.text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(applyTime).ToLocalTime().ToString("MM-dd HH:mm");
    }
}
