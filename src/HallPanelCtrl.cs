/*
 * Drives the game hall's room list and the ways of entering a room: listing, searching, quick
 * join, creating, and switching to the room panel. The KBEngine "out" events registered in Awake
 * deliver the table list, join failures, search results and quit notices to handlers here.
 * onRefreshTableList parses the list, refreshRoomList loads a row template once, and updateRooms
 * fills up to six rows from a reuse pool. Join, search and quick join each fire a request, then
 * preload the room panel. onUpdateTableInfo swaps the hall for that panel, and onQuitTable swaps
 * it back.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HallPanelCtrl : MonoBehaviour
{
    /// <summary>
    /// Holds every parsed room from the last refresh, not just the shown ones; roomItemCallback
    /// looks rooms up here by id.
    /// </summary>
    private List<roomListData> roomInfoList = new List<roomListData>();
    /// <summary>
    /// Upper bound on rows shown at once; extra rooms in the list are never displayed.
    /// </summary>
    private const byte roomMaxCount = 6;


    public GameObject createRoomPerfab;
    public GameObject roomPanelPerfab;
    public GameObject roomItemPerfab;
    public GameObject inputPerfab;
    public Sprite iconLock;
    public Sprite iconUnlock;

    private GameObject createRoomObj;
    private GameObject roomInfoObj;
    /// <summary>
    /// Row template loaded on first refresh. It is parked in the pool, so it also becomes the first
    /// visible row, and later rows are cloned from it.
    /// </summary>
    private RoomItem roomItemObj;
    /// <summary>
    /// Pool of inactive rows; rows hidden by a shorter list return here and are reused before any
    /// new clone is made.
    /// </summary>
    private Queue<RoomItem> cacheRoomItemQueue = new Queue<RoomItem>();
    /// <summary>
    /// Rows currently shown, in display order; index i shows roomList[i] in updateRooms.
    /// </summary>
    private List<RoomItem> curRoomItemList = new List<RoomItem>();

    private GameObject roomListObj;
    private RoomInputCtrl roomInputCtrl;

    private int roomCount;
    /// <summary>
    /// Time.time of the last list request; starts at zero, so the first timer check requests at
    /// once once the game has run past ten seconds.
    /// </summary>
    private float lastRoomListFlush;

    private MainPanelCtrl mainPanel;

    void OnEnable()
    {
        ChatCtrlBase chatCtrl = GetComponentInChildren<ChatCtrlBase>();
        if (chatCtrl)
        {
            chatCtrl.enabled = true;
        }

        // Restarted on every enable because OnDisable stops all coroutines, including this loop.
        StartCoroutine(onTimerLoop());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    /**
     * 初始化控件.
     */
    private void initControl()
    {
        roomListObj = transform.Find("bg_room/room_list").gameObject;

        //绑定函数
        Button btnCreateRoom = transform.Find("bg_room/bt_createroom").GetComponent<Button>();
        btnCreateRoom.onClick.AddListener(createRoom);

        Button btnRefresh = transform.Find("bg_room/bt_refresh").GetComponent<Button>();
        btnRefresh.onClick.AddListener(requestTableList);

        Button btnSearch = transform.Find("bg_room/bt_search").GetComponent<Button>();
        btnSearch.onClick.AddListener(searchRoom);

        Button btnQenter = transform.Find("bg_room/bt_quickenter").GetComponent<Button>();
        btnQenter.onClick.AddListener(quickEnterRoom);
    }

    void Awake()
    {
        initControl();

        // Handlers are bound by method name, so renaming these public methods silently breaks
        // delivery; OnDestroy removes all four at once.
        KBEngine.Event.registerOut("onRefreshTableList", this, "onRefreshTableList");
        KBEngine.Event.registerOut("onQuitTable", this, "onQuitTable");
        KBEngine.Event.registerOut("onJoinTableFailed", this, "onJoinTableFailed");
        KBEngine.Event.registerOut("eventSearchTableRst", this, "onSearchTableRst");
    }

    void Start()
    {
        // Moving to first sibling makes every later sibling, such as the room panel created beside
        // it, draw on top of the hall.
        transform.SetAsFirstSibling();
        // The short delay defers the table-info request until after the first frames of startup.
        StartCoroutine(checkRoomInfoData());

        if (ChatManager.instance)
        {
            ChatManager.instance.updateGameUseItems();
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    private IEnumerator onTimerLoop()
    {
        // Skips one frame so the first check runs after enabling has finished.
        yield return null;

        while (true)
        {
            // Polls once per second but only requests when over ten seconds have passed; a manual
            // refresh resets the clock through requestTableList.
            if (Time.time - lastRoomListFlush > 10f)
                requestTableList();
            yield return new WaitForSeconds(1f);
        }
    }

    private void requestTableList()
    {
        KBEngine.Event.fireIn("refreshTableList");

        lastRoomListFlush = Time.time;
    }

    private void requestTableInfo()
    {
        KBEngine.Event.fireIn("refreshTableInfo");
    }

    /**
     * 检查房间信息数据.
     */
    private IEnumerator checkRoomInfoData()
    {
        yield return new WaitForSeconds(0.1f);

        requestTableInfo();
    }

    /**
     * 刷新房间列表.
     */
    public void onRefreshTableList(Dictionary<string, object> roomsInfo)
    {
        roomInfoList.Clear();

        // Each entry is a dictionary of fields. The numeric ones arrive boxed as int and are cast
        // to uint, except createTime, which is unboxed directly as uint and so must arrive boxed
        // as uint.
        List<object> infoList = (List<object>)roomsInfo["values"];
        foreach (object roomInfo in infoList)
        {
            Dictionary<string, object> info = (Dictionary<string, object>)roomInfo;

            roomListData data = new roomListData();
            data.id = (int)info["id"];
            data.name = (string)info["name"];
            data.state = (int)info["state"];
            data.num = (uint)((int)info["playerNum"]);
            data.sumNum = (uint)((int)info["maxPlayerNum"]);
            // Any positive needPwd value marks the room as password protected.
            data.hasPwd = ((int)info["needPwd"]) > 0;
            data.scoreLow = (uint)((int)info["minpoint"]);
            data.scoreHigh = (uint)((int)info["maxpoint"]);
            data.createTime = (uint)info["createTime"];

            roomInfoList.Add(data);
        }

        refreshRoomList();
    }

    private void refreshRoomList()
    {
        // The first six rooms in received order are taken and only those are sorted by createTime;
        // with eight rooms, the last two are never considered.
        List<roomListData> roomList = roomInfoList.Take(roomMaxCount).OrderBy(a => a.createTime).ToList();

        if (roomItemObj == null)
        {
            // The template loads asynchronously. The null check inside the callback handles two
            // refreshes that both started a load: the later arrival is destroyed, but both still
            // redraw with their own captured list.
            ResourceLoader.loadUIResource("Main/room_item", (GameObject go) =>
            {
                if (roomItemObj == null)
                {
                    roomItemObj = go.AddComponent<RoomItem>();
                    // Parented under room_list while inactive, so it takes no layout space until
                    // updateRooms dequeues and shows it.
                    roomItemObj.transform.SetParent(roomListObj.transform);
                    roomItemObj.transform.localScale = Vector3.one;
                    roomItemObj.gameObject.SetActive(false);
                    roomItemObj.clickEvent += roomItemCallback;

                    cacheRoomItemQueue.Enqueue(roomItemObj);
                }
                else
                {
                    Destroy(go);
                }

                updateRooms(roomList);
            });
        }
        else
        {
            updateRooms(roomList);
        }
    }

    private void updateRooms(List<roomListData> roomList)
    {
        // Example: five rows shown and three rooms received gives roomCount 3; rows 3 and 4 are
        // hidden, pooled and trimmed, and rows 0 to 2 are updated in place.
        roomCount = Mathf.Min(roomList.Count, roomMaxCount);

        int tCount = curRoomItemList.Count;
        if (tCount > roomCount)
        {
            for (int i = roomCount; i < tCount; i++)
            {
                RoomItem tRoomItem = curRoomItemList[i];

                tRoomItem.gameObject.SetActive(false);
                cacheRoomItemQueue.Enqueue(tRoomItem);
            }
            curRoomItemList.RemoveRange(roomCount, tCount - roomCount);

            tCount = curRoomItemList.Count;
        }

        // Indices below tCount reuse existing rows; beyond that, pooled rows are taken first, then
        // clones. Six rooms over three rows fill indices 3 to 5 this way.
        for (int i = 0; i < roomCount; i++)
        {
            roomListData data = roomList[i];

            if (i < tCount)
            {
                RoomItem tRoomItem = curRoomItemList[i];
                tRoomItem.UpdateInfo(data);
            }
            else
            {
                if (curRoomItemList.Count > roomCount)
                    break;
                if (cacheRoomItemQueue.Count > 0)
                {
                    RoomItem roomItem = cacheRoomItemQueue.Dequeue();
                    roomItem.gameObject.SetActive(true);
                    roomItem.UpdateInfo(data);

                    addRoomItem(roomItem);
                }
                else
                {
                    if (roomItemObj == null)
                    {
                        break;
                    }

                    // Instantiate on a component clones its whole GameObject, so the clone needs
                    // its own parent, scale, activation and click subscription.
                    RoomItem roomItem = Instantiate(roomItemObj);
                    roomItem.transform.SetParent(roomListObj.transform);
                    roomItem.transform.localScale = Vector3.one;
                    roomItem.gameObject.SetActive(true);

                    roomItem.clickEvent += roomItemCallback;
                    roomItem.UpdateInfo(data);

                    addRoomItem(roomItem);
                }
            }
        }
    }


    /**
     * 点击单个房间的回调处理.
     */
    public void roomItemCallback(int id)
    {
        string tPrompt = string.Empty;
        // Casting to the nullable type lets FirstOrDefault return null for an unknown id instead
        // of a default struct with id zero.
        roomListData? enterRommData = roomInfoList.Where((roomListData a) => a.id == id).Cast<roomListData?>().FirstOrDefault();
        if (enterRommData == null)
        {
            print("enterRommData is null");
            return;
        }

        bool canEnter = true;
        // The score property is read as int and converted to uint for the room's range check.
        uint playerScore = (uint)(int)KBEngine.KBEngineApp.app.player().getDefinedProperty("score");
        if (!(enterRommData.Value.isInRange(playerScore)))
        {
            tPrompt = LocalUtil.getText("Hall.EnterTipScore");
            canEnter = false;
        }

        // Checked after the score test, so a full room shows the full message even when the score
        // is also out of range.
        if (enterRommData.Value.isFull)
        {
            tPrompt = LocalUtil.getText("Hall.EnterTipFull");
            canEnter = false;
        }

        if (canEnter)
        {
            if (enterRommData.Value.hasPwd)
            {
                // The id travels as the input panel's args, so the OK callback receives (id, typed
                // password) in onRealyJoinTable's parameter order.
                activeInputPanel(LocalUtil.getText("Hall.EnterPassword"), InputField.ContentType.Password, LocalUtil.getText("Hall.InputRoomPwd"), id.ToString(), (p1, p2) => onRealyJoinTable(p1, p2));
            }
            else
            {
                onRealyJoinTable(id.ToString(), string.Empty);
            }
        }
        else
        {
            // Only a fallback, because both failing checks above always set their own prompt.
            if (tPrompt == string.Empty)
            {
                tPrompt = LocalUtil.getText("Hall.EnterRoomFail");
            }
            MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Yes"), LocalUtil.getText("Common.Tip"), tPrompt, null, null);

            //重新刷新桌面信息
            requestTableList();
        }
    }

    /// <summary>
    /// Ignores destroyed or null items and items already listed, so a row is never counted twice.
    /// </summary>
    private void addRoomItem(RoomItem item)
    {
        if (!item) return;

        if (curRoomItemList.Contains(item)) return;

        curRoomItemList.Add(item);
    }

    /**
     * 加载房间面板.
     */
    public void loadRoomPanel()
    {
        // Only one room panel ever exists: an open one is kept, and one already under the UI
        // manager's base layer is adopted before a new instance is made.
        if (roomInfoObj)
            return;

        RoomInfoPanelCtrl targetObj = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
        if (targetObj != null)
        {
            roomInfoObj = targetObj.gameObject;
            return;
        }

        roomInfoObj = GameObject.Instantiate(roomPanelPerfab);
        roomInfoObj.SetActive(false);

        roomInfoObj.name = roomPanelPerfab.name;
        // Placed under the hall's parent with zero offsets so it stretches to the same area. It
        // stays hidden until onUpdateTableInfo shows it.
        roomInfoObj.transform.SetParent(transform.parent);

        RectTransform rectTransform = roomInfoObj.transform as RectTransform;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;
    }

    /**
     * 已获得房间信息 跳转到房间界面.
     */
    public void onUpdateTableInfo()
    {
        // Only switches when the hall is visible, so repeated table-info updates while already in
        // a room do nothing here.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        gameObject.SetActive(false);

        loadRoomPanel();

        // Fired before the room panel is shown and entered, so listeners refresh room data first.
        KBEngine.Event.fireOut("onRefreshRoom", true);

        roomInfoObj.SetActive(true);
        RoomInfoPanelCtrl roomPanel = roomInfoObj.GetComponent<RoomInfoPanelCtrl>();
        if (roomPanel)
        {
            roomPanel.enabled = true;
            roomPanel.onEnterRoom();
        }

        if (createRoomObj)
        {
            createRoomObj.SetActive(false);
        }

        if (roomInputCtrl)
        {
            roomInputCtrl.gameObject.SetActive(false);
        }

        // mainPanel is cached here; onQuitTable uses it only if this method has already found it.
        if (!mainPanel)
            mainPanel = UIManager.instance.getPanelInMain<MainPanelCtrl>();
        if (mainPanel)
            mainPanel.enterMainPanel(roomInfoObj, false);
    }

    /**
     * 退出房间.
     */
    public void onQuitTable()
    {
        if (roomInfoObj != null)
        {
            //退出房间处理
            RoomInfoPanelCtrl panel = roomInfoObj.GetComponent<RoomInfoPanelCtrl>();
            if (panel != null)
            {
                panel.onLeaveRoom();
            }

            roomInfoObj.SetActive(false);
        }

        // Shows the hall again, which restarts the refresh timer through OnEnable, and also
        // requests the list right away below.
        gameObject.SetActive(true);

        FriendPanelCtrl friendCtrl = UIManager.instance.getPanelInTip<FriendPanelCtrl>();
        if (friendCtrl != null)
        {
            friendCtrl.gameObject.SetActive(false);
        }

        RoomInfoMgr.Instance.onQuitRoom();
        requestTableList();

        if (mainPanel)
            mainPanel.enterMainPanel(gameObject, true);
    }

    /**
     * 进入桌子失败.
     */
    public void onJoinTableFailed()
    {
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Yes"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Hall.EnterRoomFail"), null, null);

        //重新刷新桌面信息
        requestTableList();
    }

    private void onJoinTable(int tableID, int needPwd)
    {
    }

    /**
     * 进入桌子.
     */
    public void onRealyJoinTable(string tableID, string password)
    {
        // tableID carries the table id as text. An empty id means the input was cancelled or blank.
        // int.Parse throws on any other non-numeric text.
        if (tableID.Length == 0)
        {
            return;
        }

        // Only the id is validated here; the server result arrives through onJoinTableFailed or
        // the table-info path.
        int id = int.Parse(tableID);
        KBEngine.Event.fireIn("joinTable", id, password);
        // Preloads the room panel while the join reply is pending.
        StartCoroutine(afterMsgEnterTable());

    }

    /**
     * 创建房间.
     */
    private void createRoom()
    {
        // Reuses a create-room panel already under the tip layer before building one from the
        // prefab; either way onInitRoomInfo resets it on every open.
        if (createRoomObj == null)
        {
            CreateRoomPanelCtrl createRoomCtrl = UIManager.instance.getPanelInTip<CreateRoomPanelCtrl>();
            if (createRoomCtrl != null)
            {
                createRoomObj = createRoomCtrl.gameObject;
            }
            else
            {
                createRoomObj = Instantiate(createRoomPerfab);
                createRoomObj.name = createRoomPerfab.name;
                createRoomObj.transform.SetParent(UIManager.instance.getTipUIRoot());
                createRoomObj.transform.localPosition = Vector3.zero;
                createRoomObj.transform.localScale = Vector3.one;

                RectTransform rectTransform = createRoomObj.transform as RectTransform;
                rectTransform.offsetMax = Vector2.zero;
                rectTransform.offsetMin = Vector2.zero;

                // The component is added at runtime.
                createRoomObj.AddComponent<CreateRoomPanelCtrl>();
            }
        }

        createRoomObj.SetActive(true);
        createRoomObj.transform.GetComponent<CreateRoomPanelCtrl>().onInitRoomInfo();
    }

    /**
     *搜索房间.
     */
    private void searchRoom()
    {
        activeInputPanel(LocalUtil.getText("Hall.EnterRoomNum"), InputField.ContentType.IntegerNumber, LocalUtil.getText("Hall.InputRoomID"), string.Empty, (p1, p2) => onSearchInputOK(p1, p2));
    }

    /**
     * 搜索房间输入回调.
     */
    public void onSearchInputOK(string args, string roomNumber)
    {
        // args is unused; only the typed room number matters, and empty or non-numeric input is
        // dropped without a message.
        if (roomNumber.Length == 0)
        {
            return;
        }

        int id;
        if (!int.TryParse(roomNumber, out id))
        {
            return;
        }
        KBEngine.Event.fireIn("searchTable", id);
        StartCoroutine(afterMsgEnterTable());
    }

    /**
     *快速加入.
     */
    private void quickEnterRoom()
    {
        // roomconfig is a JSON string in a player property; the raw text is searched for
        // "roomname" before that key is read from the parsed data.
        string tRoomConfig = (string)KBEngine.KBEngineApp.app.player().getDefinedProperty("roomconfig");
        JsonData tConfig = JsonMapper.ToObject(tRoomConfig);
        string roomName = string.Empty;
        if (tRoomConfig.Contains("roomname"))
        {
            roomName = (string)tConfig["roomname"];
        }

        // With no configured name, the room is named after the player plus a localized suffix; if
        // there is no player entity, only the suffix is sent.
        if (string.IsNullOrEmpty(roomName))
        {
            KBEngine.Entity playerEntity = KBEngine.KBEngineApp.app.player();
            if (playerEntity != null)
            {
                roomName = playerEntity.getDefinedProperty("name").ToString();
            }

            roomName += LocalUtil.getText("Room.Room", string.Empty);
        }

        KBEngine.Event.fireIn("quickJoinTable", roomName);
        StartCoroutine(afterMsgEnterTable());
    }

    /**
     * 消息发送后.
     */
    IEnumerator afterMsgEnterTable()
    {
        // The brief wait lets the request go out before the room panel is instantiated.
        yield return new WaitForSeconds(0.01f);

        loadRoomPanel();
    }

    /**
     *搜索加入房间的回调.
     */
    public void onSearchTableRst(uint tableID, uint rst)
    {
        // Result codes: 0 means the join continues and table info will follow, 1 means a password
        // is needed, and 2 and 3 both show the not-found message and refresh.
        if (rst == 0)
        {
            //等待桌子消息
        }
        else if (rst == 1)
        {
            //需要密码
            activeInputPanel(LocalUtil.getText("Hall.EnterPassword"), InputField.ContentType.Password, LocalUtil.getText("Hall.InputRoomPwd"), tableID.ToString(), (p1, p2) => onRealyJoinTable(p1, p2));
        }
        else if (rst == 2)
        {
            //未查找到该房间
            MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Yes"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Hall.CantFindRoom"), null, null);

            //重新刷新桌面信息
            requestTableList();
        }
        else if (rst == 3)
        {
            MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Yes"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Hall.CantFindRoom"), null, null);

            //重新刷新桌面信息
            requestTableList();
        }
    }


    void activeInputPanel(string desc, InputField.ContentType inType, string placeHold, string args, UnityAction<string, string> callOK = null, UnityAction callCancle = null)
    {
        // A single input panel is shared by search and password entry, so each call overwrites the
        // previous callbacks and prompt.
        onBtnCreateInput().onInitDataInfo(desc, inType, placeHold, args, callOK, callCancle);
    }

    /**
     * 创建输入框.
     */
    public RoomInputCtrl onBtnCreateInput()
    {
        // An existing panel is only reactivated; a new one is built from the prefab under the tip
        // layer and its RoomInputCtrl cached.
        if (roomInputCtrl)
            roomInputCtrl.gameObject.SetActive(true);
        else
        {
            GameObject panelTmp = GameObject.Instantiate(inputPerfab);
            panelTmp.transform.SetParent(UIManager.instance.getTipUIRoot());
            panelTmp.transform.localPosition = Vector3.zero;
            panelTmp.transform.localScale = Vector3.one;
            roomInputCtrl = panelTmp.GetComponent<RoomInputCtrl>();
        }
        return roomInputCtrl;
    }
}
