/*
 * A room-list entry that finds its child widgets once in Awake, fills them from a roomListData
 * through UpdateInfo, and reports its room id through clickEvent when its Button is clicked. The
 * score icons arrive through a ResourceHelper callback, so the two sprites can change after
 * UpdateInfo has returned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RoomItem : MonoBehaviour
{
    /// <summary>
    /// Carries the id stored by the latest UpdateInfo call, or 0 if UpdateInfo has not run yet.
    /// </summary>
    public event Action<int> clickEvent;

    private Text nameText;
    private Text countText;
    private GameObject pwdFlag;
    private Image lowImage;
    private Image highImage;
    private Image imgState;

    private int id;

    void Awake()
    {
        nameText = TransformUtil.findChild<Text>(transform, "txt_name");
        countText = TransformUtil.findChild<Text>(transform, "txt_num");
        pwdFlag = transform.FindChild("img_lock").gameObject;
        lowImage = TransformUtil.findChild<Image>(transform, "img_scorelow");
        highImage = TransformUtil.findChild<Image>(transform, "img_scorehigh");
        imgState = TransformUtil.findChild<Image>(transform, "img_state");
        // The lambda reads id when the click happens, not when Awake runs, so it always reports
        // the latest UpdateInfo.
        GetComponent<Button>().onClick.AddListener(() =>
        {
            clickEvent(id);
        });
    }

    private void updateName(string name)
    {
        nameText.text = name;
    }

    private void updateCount(uint count, uint total)
    {
        // For example, count 3 and total 8 give "3/8".
        countText.text = count + "/" + total;
    }

    private void updatePwd(bool pwd)
    {
        pwdFlag.SetActive(pwd);
    }

    private void updateLow(int score)
    {
        // The sprite is set only when the callback runs, so the image shows its previous sprite
        // until then.
        ResourceHelper.instance.getScoreIcon(score, (Sprite sprite) =>
        {
            lowImage.sprite = sprite;
        });
    }

    private void updateHigh(int score)
    {
        ResourceHelper.instance.getScoreIcon(score, (Sprite sprite) =>
        {
            highImage.sprite = sprite;
        });
    }

    private void updateState(bool state)
    {
        imgState.gameObject.SetActive(state);
    }

    public void UpdateInfo(roomListData data)
    {
        // The id is stored first because the click listener reads it.
        id = data.id;
        updateName(data.name);
        updateCount(data.num, data.sumNum);
        updatePwd(data.hasPwd);
        // Both score bounds are cast to int before the icon lookup.
        updateLow((int)data.scoreLow);
        updateHigh((int)data.scoreHigh);
        updateState(data.isInGame);
    }
}
