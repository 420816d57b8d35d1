/*
 * Shows a ranking list with two tabs over rows held in PlayerInfoMgr. Picking a tab sets
 * curRankType, requests fresh data through requestRankData, then rebuilds the scroll list.
 * requestRankData skips a type fetched in the last 60 seconds while rows are cached. The scroll
 * list's adapter fills each recycled cell in onUpdateItem. "eventRankFlush" redraws the list, and
 * a change in the friend count forces new requests. A separate pinned row for the player appears
 * at an edge of the view when their own row is scrolled out of sight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using KBEngine;

public class RankPanelCtrl : MonoBehaviour
{
    public GameObject rankItemPrefab;
    GameObject itemSelfObj;
    public Sprite spriteItemBG1;
    public Sprite spriteItemBG2;
    public Sprite spriteSelfBG;
    public Sprite spriteOrder1;
    public Sprite spriteOrder2;
    public Sprite spriteOrder3;
    public Sprite spriteTrunUp;
    public Sprite spriteTrunDown;
    public Sprite spriteTrunNormal;
    Sprite spriteTabNormal;
    public Sprite spriteTabSelect;
    RankType? curRankType = null;

    public ScrollListMgr scrollList;
    public float lastScrollYPos = 0;

    public Vector2 rankItemSize = new Vector2(1156, 66);

    /// <summary>
    /// Row index of the player in the current list, or -1 while unranked. updateSelfItem sets it
    /// from the rank order, and onUpdateItem sets it when drawing the player's row.
    /// </summary>
    int selfIndex = -1;
    /// <summary>
    /// Time.time of the last request for each type. A value of 0 means no request yet, which also
    /// lifts the 60-second limit.
    /// </summary>
    float lastUpdatePersonTime = 0;
    float lastUpdateFriendTime = 0;
    int lastFriendsNum = 0;
    // The score icon each cell's image last asked for.
    Dictionary<Image, string> scoreIconNames = new Dictionary<Image, string>();

    Button allBtn;
    Button friendBtn;

    private void Awake()
    {
        // Handlers are passed as method names, so renaming updateCurRank or onRefresFriendInfo
        // cuts them off from these events.
        KBEngine.Event.registerOut("eventRankFlush", this, "updateCurRank");
        KBEngine.Event.registerOut("friendInfoFlush", this, "onRefresFriendInfo");
        initControl();
        initSelfItem();
    }

    void Start()
    {

        updateRankInfo(RankType.RankType_Person);
    }

    void OnEnable()
    {
        StopAllCoroutines();
    }

    private void initControl()
    {
        allBtn = TransformUtil.findChild<Button>(transform, "bg_rank/bt_page1", false);
        allBtn.onClick.AddListener(() =>
        {
            onBtnTabChange(RankType.RankType_Person);
        });
        friendBtn = TransformUtil.findChild<Button>(transform, "bg_rank/bt_page2", false);
        friendBtn.onClick.AddListener(() =>
        {
            onBtnTabChange(RankType.RankType_Friend);
        });

        // The unselected tab look is taken from the first tab's starting sprite and is later given
        // to both tabs.
        spriteTabNormal = allBtn.image.sprite;
    }

    private void initSelfItem()
    {
        itemSelfObj = (transform.FindChild("bg_rank/ScrollView/Viewport/rank_item").gameObject);
        itemSelfObj.SetActive(false);

        // Bottom-left anchors and pivot make anchoredPosition.y the distance from the parent's
        // bottom edge, which onScrollHandle uses to pin the row. The row is 4 units wider than a
        // list row: 1160 by 66 with the default size.
        RectTransform rt = itemSelfObj.transform as RectTransform;
        rt.localPosition = Vector3.zero;
        rt.anchorMax = Vector2.zero;
        rt.anchorMin = Vector2.zero;
        rt.sizeDelta = rankItemSize + new Vector2(4, 0);
        rt.pivot = Vector3.zero;
    }

    //离开的时候
    private void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
        scrollList.removeAllFromFreed();
        scrollList.removeAllFromUsed();
    }

    public void onRefresFriendInfo()
    {
        // Only a change in the number of friends triggers anything. It clears both timestamps, so
        // the current type and the friend ranking are both requested anew.
        int curFriendsNum = ChatManager.instance.getFriendInfo().Count;
        if (lastFriendsNum == curFriendsNum)
            return;

        resetUpdateTime();
        lastFriendsNum = curFriendsNum;
        requestRankData();
    }
    public void resetUpdateTime()
    {
        lastUpdatePersonTime = 0;
        lastUpdateFriendTime = 0;
    }
    private void requestRankData()
    {
        float timeCur = Time.time;
        if (curRankType == null)
            curRankType = RankType.RankType_Person;

        // The 60-second limit applies only while rows for this type are cached; an empty list is
        // always requested. For example, person rows fetched at t = 100 are not requested again at
        // t = 130 but are at t = 170.
        List<RankInfo> srcList = PlayerInfoMgr.Instance.getRankList(curRankType.Value);
        if (srcList.Count > 0)
        {
            if (curRankType == RankType.RankType_Person && lastUpdatePersonTime > 0 && timeCur - lastUpdatePersonTime < 60f)
            {
                return;
            }
            if (curRankType == RankType.RankType_Friend && lastUpdateFriendTime > 0 && timeCur - lastUpdateFriendTime < 60f)
            {
                return;
            }
        }

        if (curRankType == RankType.RankType_Person)
            lastUpdatePersonTime = timeCur;
        else
            lastUpdateFriendTime = timeCur;

        // This only sends a request. updateRankInfo then draws whatever rows are already cached,
        // and eventRankFlush triggers a later redraw.
        KBEngine.Event.fireIn("requestRank", new object[] { (int)curRankType});
        Debug.Log("requestrank_" + curRankType);

        // The first request of any kind also fetches the friend list, so it is ready before that
        // tab is opened.
        if (lastUpdateFriendTime == 0)
        {
            KBEngine.Event.fireIn("requestRank", new object[] { (int)RankType.RankType_Friend });
            lastUpdateFriendTime = timeCur;
        }
    }

    //排行榜分类更换
    public void toggleRankInfo()
    {
        // Redraws the current tab, or the RankType_Person tab if none is set, without the same-tab
        // check of onBtnTabChange.
        RankType rType = curRankType == null ? RankType.RankType_Person : curRankType.Value;
        updateRankInfo(rType);
    }

    public void onBtnTabChange(RankType rType)
    {
        // Clicking the tab that is already shown does nothing.
        if (curRankType != null && curRankType == rType)
            return;

        if (itemSelfObj == null)
            return;

        updateRankInfo(rType);
    }

    private void updateRankInfo(RankType rType)
    {
        if (itemSelfObj == null)
            return;

        curRankType = rType;
        requestRankData();

        if (curRankType == RankType.RankType_Person)
        {
            allBtn.image.sprite = spriteTabSelect;
            friendBtn.image.sprite = spriteTabNormal;
        }
        else
        {
            allBtn.image.sprite = spriteTabNormal;
            friendBtn.image.sprite = spriteTabSelect;
        }

        updateCurRank();
    }
    public void updateCurRank()
    {
        // Updates that arrive while the panel is hidden are dropped, not queued.
        if (!gameObject.activeInHierarchy)
            return;

        // curRankType must already be set by updateRankInfo; reading Value on a null type throws
        // InvalidOperationException.
        List<RankInfo> dataList = PlayerInfoMgr.Instance.getRankList(curRankType.Value);
        updateSelfItem();

        scrollList.cellsSize = rankItemSize;
        int oldCount = scrollList.cellsCount;
        scrollList.cellsCount = dataList.Count;

        // The adapter is installed once: the first call sets the template and the scroll handler.
        // Later calls reuse it, since onUpdateItem always reads the current type.
        if (scrollList.onDataSourceAdapterHandler == null)
        {
            scrollList.cellTemplate.node = rankItemPrefab;
            scrollList.eventContentMove = onScrollHandle;

            scrollList.onDataSourceAdapterHandler = (ScrollListCell cell, int idx) =>
            {
                // A null cell means none is free to reuse, so a new one is cloned from the
                // template; otherwise the given cell is refilled.
                if (cell == null)
                {
                    cell = new ScrollListCell();
                    cell.node = GameObject.Instantiate(scrollList.cellTemplate.node);
                }
                onUpdateItem(cell.node, idx);
                return cell;
            };
        }

        // reloadData runs only when the row count changes; forceUpdateUsecell runs every time, so
        // a list of the same size still shows new values.
        if (oldCount != scrollList.cellsCount)
            scrollList.reloadData();

        scrollList.forceUpdateUsecell();
    }

    void onUpdateItem(GameObject node, int idx)
    {
        if (node == null)
            return;

        List<RankInfo> dataList = PlayerInfoMgr.Instance.getRankList(curRankType.Value);
        // The local player entity is cast to KBEngine.Player to read its database id, which is
        // used to spot the player's own row.
        ulong curDBID = ((KBEngine.Player)KBEngine.KBEngineApp.app.player()).playerDBID;

        // An index past the end of the list leaves the cell as it was.
        if (idx >= dataList.Count)
            return;

        RankInfo info = dataList[idx];

        GameObject goOrder = node.transform.FindChild("txt_ordertrun").gameObject;
        // The rank change text and arrow appear only on the RankType_Person tab.
        goOrder.SetActive(curRankType == RankType.RankType_Person ? true : false);
        GameObject goOrFlag = node.transform.FindChild("img_trunflag").gameObject;
        goOrFlag.SetActive(curRankType == RankType.RankType_Person ? true : false);

        // Even rows use spriteItemBG1 and odd rows spriteItemBG2, so rows 0, 2 and 4 share one
        // look. The player's own row overrides both and records its index.
        Sprite spBG = (idx & 1) == 0 ? spriteItemBG1 : spriteItemBG2;
        if (info.dbid == curDBID)
        {
            selfIndex = idx;
            spBG = spriteSelfBG;
        }
        node.transform.FindChild("bg_rank_item").GetComponent<Image>().sprite = spBG;

        GameObject objFlag = node.transform.FindChild("bg_ranking").gameObject;
        int order = info.order;
        objFlag.SetActive(order < 4);           //只有前三适用
        if (order < 4)
            objFlag.GetComponent<Image>().sprite = getOrderFlag(order);

        node.transform.FindChild("txt_order").GetComponent<Text>().text = order.ToString();
        // The change is shown without its sign, and its direction comes from the arrow. A change
        // of -3 reads 3 with spriteTrunDown; 0 reads 0 with spriteTrunNormal.
        node.transform.FindChild("txt_ordertrun").GetComponent<Text>().text = Math.Abs(info.trunNum).ToString();
        Image imgTrun = node.transform.FindChild("img_trunflag").GetComponent<Image>();
        Sprite spTrun = getTrunFlag(info.trunNum);
        // Sprites are compared by name, so an unchanged arrow is not reassigned.
        if (imgTrun.sprite == null || imgTrun.sprite.name != spTrun.name)
        {
            imgTrun.sprite = spTrun;
        }

        node.transform.FindChild("txt_name").GetComponent<Text>().text = info.name;
        node.transform.FindChild("img_level/txt_level").GetComponent<Text>().text = info.level.ToString();

        Image imgScore = node.transform.FindChild("bg_score/img_score").GetComponent<Image>();

        string strName = ResourceHelper.instance.getNameByScoreNum(info.score);
        // The icon loads asynchronously; a cell recycled for another row meanwhile keeps the icon
        // of its latest row.
        scoreIconNames[imgScore] = strName;
        // The icon is fetched only when the shown sprite's name differs from the one wanted for
        // this score.
        if (imgScore.sprite == null || imgScore.sprite.name != strName)
        {
            ResourceHelper.instance.getScoreIcon(info.score, (Sprite sp) =>
            {
                if (scoreIconNames[imgScore] == strName)
                    imgScore.sprite = sp;
            });
        }

        node.transform.FindChild("bg_score/txt_score").GetComponent<Text>().text = info.score.ToString();
    }

    private void updateSelfItem()
    {
        RankInfo info = PlayerInfoMgr.Instance.getRankSelf(curRankType.Value);
        GameObject objFlag = itemSelfObj.transform.FindChild("bg_ranking").gameObject;
        int order = info.order;
        // An unranked player's order is 0: no medal.
        objFlag.SetActive(order > 0 && order < 4);           //只有前三适用
        if (order > 0 && order < 4)
            objFlag.GetComponent<Image>().sprite = getOrderFlag(order);

        // Treats the list as sorted by order starting at 1: order 5 maps to index 4, and an
        // unranked order of 0 gives -1.
        selfIndex = order - 1;
        itemSelfObj.transform.FindChild("txt_ordertrun").gameObject.SetActive(curRankType == RankType.RankType_Person);

        itemSelfObj.transform.FindChild("img_trunflag").gameObject.SetActive(curRankType == RankType.RankType_Person);
        itemSelfObj.transform.FindChild("txt_order").GetComponent<Text>().text = info.order.ToString();
        itemSelfObj.transform.FindChild("txt_ordertrun").GetComponent<Text>().text = Math.Abs(info.trunNum).ToString();
        itemSelfObj.transform.FindChild("img_trunflag").GetComponent<Image>().sprite = getTrunFlag(info.trunNum);

        itemSelfObj.transform.FindChild("txt_name").GetComponent<Text>().text = info.name;
        itemSelfObj.transform.FindChild("img_level/txt_level").GetComponent<Text>().text = info.level.ToString();

        Image img = itemSelfObj.transform.FindChild("bg_score/img_score").GetComponent<Image>();
        string strName = ResourceHelper.instance.getNameByScoreNum(info.score);
        if (img.sprite == null || strName.Equals(img.sprite.name) == false)
        {
            ResourceHelper.instance.getScoreIcon(info.score, (Sprite sp) =>
            {
                img.sprite = sp;
            });
        }
        itemSelfObj.transform.FindChild("bg_score/txt_score").GetComponent<Text>().text = info.score.ToString();
    }

    /// <summary>
    /// Returns the medal for places 1 to 3 and null for any other order.
    /// </summary>
    private Sprite getOrderFlag(int order)
    {
        if (order == 1)
            return spriteOrder1;
        else if (order == 2)
            return spriteOrder2;
        else if (order == 3)
            return spriteOrder3;
        else
            return null;
    }

    private Sprite getTrunFlag(int trun)
    {
        if (trun > 0)
            return spriteTrunUp;
        else if (trun < 0)
            return spriteTrunDown;
        else
            return spriteTrunNormal;
    }

    public void onScrollHandle(Vector2 pos)
    {
        // Moves under 0.001 in y are ignored, so the pinned row changes visibility only on
        // vertical scrolling; a redraw alone does not update it.
        if (Math.Abs(lastScrollYPos - pos.y) < 0.001f)
            return;
        lastScrollYPos = pos.y;

        // An empty list hides the pinned row.
        if( scrollList.cellsCount <= 0)
        {
            itemSelfObj.SetActive(false);
            return;
        }

        bool bShow = false;
        Vector3 v3 = Vector3.zero;
        RectTransform rtView = scrollList.transform.parent.transform as RectTransform;
        Vector2 posSelf = scrollList.cellPositionFromIndex(selfIndex);

        Vector2 v2 = scrollList.Transform.GetComponent<RectTransform>().anchoredPosition;
        // The player's cell position is offset by the content's scroll position to get its y
        // within the view.
        float posSelfY = v2.y + posSelf.y;
        // When the row is below one row height, or past the end of the list, the pinned row sits 1
        // unit above the bottom edge.
        if( posSelfY < rankItemSize.y || selfIndex >= scrollList.cellsCount )
        {
            v3 = new Vector3(0, 1, 0);
            bShow = true;
        }
        else if( posSelfY > rtView.rect.height )
        {
            // When the row is above the view's height, the pinned row sits at the top edge. With a
            // view 600 high and rows 66 high, y is 533.
            v3 = new Vector3(0, rtView.rect.height - rankItemSize.y - 1, 0);
            bShow = true;
        }
        else
        {
            // Otherwise the player's own row is visible in the list, so the pinned copy is hidden.
            bShow = false;
        }

        if (bShow != itemSelfObj.activeSelf)
            itemSelfObj.SetActive(bShow);

        if (bShow)
        {
            itemSelfObj.transform.GetComponent<RectTransform>().anchoredPosition = v3;
        }
    }
}
