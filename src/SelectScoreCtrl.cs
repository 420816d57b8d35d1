/*
 * Lets the room owner choose the lowest and highest score segment allowed in the room. Awake loads
 * the segment list and maps the room's current limits to segment indexes. The four buttons step
 * either index while keeping low ≤ high, and each step reloads both icons. A click on the
 * background sends the range if it changed and destroys the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 房主修改房间积分段 (SelectScorePanel); 完成时发出 changeEnterPoint 并关闭.
/// </summary>
public class SelectScoreCtrl : MonoBehaviour
{
    private Image imgLow;
    private Image imgHigh;
    private List<ScoreDataInfo> scoreSortData;
    private int curScoreLow;    //scoreSortData 下标
    private int curScoreHigh;

    void Awake()
    {
        scoreSortData = ResourceHelper.instance.getScoreData();
        imgLow = TransformUtil.findChild<Image>(transform, "img_bg/img_scorelow");
        imgHigh = TransformUtil.findChild<Image>(transform, "img_bg/img_scorehigh");
        TransformUtil.findChild<Button>(transform, "img_bg/bt_lowadd").onClick.AddListener(() => onChangeScore(true, 1));
        TransformUtil.findChild<Button>(transform, "img_bg/bt_lowreduce").onClick.AddListener(() => onChangeScore(true, -1));
        TransformUtil.findChild<Button>(transform, "img_bg/bt_highadd").onClick.AddListener(() => onChangeScore(false, 1));
        TransformUtil.findChild<Button>(transform, "img_bg/bt_highreduce").onClick.AddListener(() => onChangeScore(false, -1));
        // 点击背景完成选择
        GetComponent<Button>().onClick.AddListener(onSelectFinish);

        roomInfoData room = RoomInfoMgr.Instance.curRoomInfo;
        // A limit that falls in no segment defaults to the widest choice: index 0 for the low end,
        // the last index for the high end.
        curScoreLow = getScoreIndex(room.scoreLow, 0);
        curScoreHigh = getScoreIndex(room.scoreHigh, scoreSortData.Count - 1);
        updateImage();
    }

    //积分所在的段, 没有则为 defaultIndex
    int getScoreIndex(int score, int defaultIndex)
    {
        // The first segment whose score..scoreHigh range holds the value wins. With segments 0–99,
        // 100–199 and 200–299, a score of 150 gives index 1 and a score of 500 gives the default.
        for (int i = 0; i < scoreSortData.Count; i++)
        {
            if (scoreSortData[i].score <= score && score <= scoreSortData[i].scoreHigh)
            {
                return i;
            }
        }
        return defaultIndex;
    }

    //低分不高于高分
    void onChangeScore(bool low, int delta)
    {
        if (low)
        {
            // Indexes are clamped to the list. For example, low 2 + 1 in a three-segment list
            // stays at 2, and high is raised to at least the new low.
            curScoreLow = Mathf.Clamp(curScoreLow + delta, 0, scoreSortData.Count - 1);
            curScoreHigh = Mathf.Max(curScoreHigh, curScoreLow);
        }
        else
        {
            curScoreHigh = Mathf.Clamp(curScoreHigh + delta, 0, scoreSortData.Count - 1);
            // Lowering high below low pulls low down with it, so the pair never crosses.
            curScoreLow = Mathf.Min(curScoreLow, curScoreHigh);
        }
        updateImage();
    }

    void updateImage()
    {
        ResourceHelper.instance.getScoreIcon(scoreSortData[curScoreLow].score, (Sprite sp) => { imgLow.sprite = sp; });
        ResourceHelper.instance.getScoreIcon(scoreSortData[curScoreHigh].score, (Sprite sp) => { imgHigh.sprite = sp; });
    }

    public void onSelectFinish()
    {
        int scoreLow = scoreSortData[curScoreLow].score;
        // The range sent to the server runs from the low segment's lower bound to the high
        // segment's upper bound. Choosing indexes 1 and 2 above gives 100..299.
        int scoreHigh = scoreSortData[curScoreHigh].scoreHigh;
        roomInfoData room = RoomInfoMgr.Instance.curRoomInfo;
        // The server is only told when either bound differs from the room's current values. The
        // panel is destroyed in both cases.
        if (scoreLow != room.scoreLow || scoreHigh != room.scoreHigh)
        {
            KBEngine.Event.fireIn("changeEnterPoint", scoreLow, scoreHigh);
        }
        Destroy(gameObject);
    }
}
