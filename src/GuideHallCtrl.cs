/*
 * Drives the guide-mode hall screen. Awake caches the room list and create-room button, and
 * OnEnable/OnDisable attach and detach the click handler. Start loads the room info panel half a
 * second later, adds one practice room entry while GuideSectionManager.showPracticeRoom is true,
 * and hides the loading screen after a second. The create-room and room-info panels are reused
 * when found in the base UI; otherwise they are instantiated beside this object under its parent.
 * Progress is reported by firing named guide events through GuideSectionManager, and clicking the
 * practice room hands a fixed map and mode to RoomInfoMgr.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KBEngine;

/*
 * 引导场景
 */

public class GuideHallCtrl : MonoBehaviour 
{
    // 创建自定义房间预制
    public GameObject createRoomPerfab;
    public GameObject roomPanelPerfab;
    /// <summary>
    /// Template for the practice entry: addGuideTable needs a Button on its root and children named
    /// txt_name, txt_bg, img_state, txt_num, img_lock, img_scorelow, img_scorehigh and img_to, or
    /// FindChild returns null and the call after it throws.
    /// </summary>
    public GameObject roomItemPerfab;

    private GameObject createRoomObj;
    private GameObject roomInfoObj;
    private GameObject roomListObj;

    private Button createRoomBtn;                 // 创建自定义房间按键

    /// <summary>
    /// Finds the room list in Awake so it exists before Start calls addGuideTable, which parents
    /// the practice room under it, and the create-room button before OnEnable listens to it.
    /// </summary>
    private void Awake() 
    {
        roomListObj = transform.Find("bg_room/room_list").gameObject;
        createRoomBtn = transform.Find("bg_room/bt_createroom").GetComponent<Button>();
    }

    void OnEnable()
    {
        createRoomBtn.onClick.AddListener(createGuideRoom);
    }

    void Start () 
    {
        // Invoked by method name, so renaming loadRoomPanel silently stops the panel from loading.
        Invoke("loadRoomPanel", 0.5f);

        if(GuideSectionManager.instance.showPracticeRoom)
        {
            addGuideTable();
        }

        StartCoroutine(delayHideLoading());
    }

    IEnumerator delayHideLoading()
    {
        // 延迟一秒
        yield return new WaitForSeconds(1f);
        // GameObject.Find only returns active objects, so a loading screen that is already hidden
        // gives null and is skipped.
        GameObject load = GameObject.Find("loading");
        if (load != null)
        {
            load.SetActive(false);
        }

        // 界面加载成功
        string eventName = "guide_event_load_guide_hall_succeed";
        GuideSectionManager.instance.fireOutGuideEvent(eventName);
    }

    void OnDisable()
    {
        // Removes the listener added in OnEnable so a disabled hall does not keep opening the
        // create-room panel.
        createRoomBtn.onClick.RemoveListener(createGuideRoom);
    }

    void createGuideRoom()
    {
        print("createGuideRoom");

        // Only searches or instantiates while nothing is cached; a destroyed panel compares equal
        // to null in Unity, so it is looked up again.
        if (createRoomObj == null)
        {
            Transform baseUIRoot = UIManager.instance.getBaseUIRoot();
            Transform panelTrans = baseUIRoot.Find("CreateRoomPanel");
            if(panelTrans != null)
            {
                createRoomObj = panelTrans.gameObject;
            }
            else
            {
                // Naming the clone after the prefab drops Unity's "(Clone)" suffix, so name-based
                // lookups can match it.
                createRoomObj = GameObject.Instantiate(createRoomPerfab);
                createRoomObj.name = createRoomPerfab.name;
                createRoomObj.transform.SetParent(transform.parent);
                createRoomObj.transform.localPosition = Vector3.zero;
                createRoomObj.transform.localScale = Vector3.one;
            }
        }
        createRoomObj.SetActive(true);
    }

    /// <summary>
    /// 添加进入游戏的练习房间
    /// </summary>
    void addGuideTable()
    {
        // 首先创建游戏房间
        GameObject practiceRoom = GameObject.Instantiate(roomItemPerfab);
        practiceRoom.transform.SetParent(roomListObj.transform);

        // 设置名称
        string tableName = "Practice Room";
        practiceRoom.transform.name = tableName;
        // SetParent above kept the world transform, which can leave a non-unit local scale under
        // the list; this resets it.
        practiceRoom.transform.localScale = new Vector3(1f, 1f, 1f);

        if(GlobalConfig.instance != null)
        {
            if(GlobalConfig.instance.Language == LanguageType.zh_CN)
            {
                tableName = "练习房间";
            }
        }
        // Names longer than 30 characters keep only their first 30; both names set above are
        // shorter.
        practiceRoom.transform.FindChild("txt_name").GetComponent<Text>().text = (tableName.Length > 30) ? tableName.Substring(0, 30) : tableName;

        practiceRoom.transform.FindChild("txt_bg").gameObject.SetActive(false);
        practiceRoom.transform.FindChild("img_state").gameObject.SetActive(false);
        practiceRoom.transform.FindChild("txt_num").gameObject.SetActive(false);
        practiceRoom.transform.FindChild("img_lock").gameObject.SetActive(false);

        practiceRoom.transform.FindChild("img_scorelow").gameObject.SetActive(false); 

        practiceRoom.transform.FindChild("img_scorehigh").gameObject.SetActive(false);

        practiceRoom.transform.FindChild("img_to").gameObject.SetActive(false);

        Button roomButton = practiceRoom.GetComponent<Button>();
        roomButton.onClick.RemoveAllListeners();
        roomButton.onClick.AddListener(() => 
        {
            onJoinGuideRoom();
        });

        StartCoroutine(delayCreatePracticeEvent());
    }

    IEnumerator delayCreatePracticeEvent()
    {
        // 延迟半秒
        yield return new WaitForSeconds(0.5f);
        string eventName = "guide_event_create_practice_room_succeed";
        GuideSectionManager.instance.fireOutGuideEvent(eventName);
    }

    void loadRoomPanel()
    {
        if (roomInfoObj != null)
        {
            return;
        }

        // 判断当前场景是否已经存在
        RoomInfoPanelCtrl panel = UIManager.instance.getPanelInBase<RoomInfoPanelCtrl>();
        // Unity's bool conversion treats a destroyed component as false, so only a live panel is
        // reused.
        if(panel)
        {
            roomInfoObj = panel.gameObject;
            return;
        }

        roomInfoObj = GameObject.Instantiate(roomPanelPerfab);
        roomInfoObj.name = roomPanelPerfab.name;
        roomInfoObj.transform.SetParent(transform.parent);
        roomInfoObj.SetActive(false);
        RectTransform rectTransform = roomInfoObj.transform as RectTransform;
        // Zero offsets make the panel's rect fill exactly the area spanned by its anchors within
        // the parent.
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;
    }

    void onJoinGuideRoom()
    {
        // 固定地图信息
        int mapId = 5;
        int gameMode = 1;
        RoomInfoMgr.Instance.simulateGuidePlayerData(mapId, gameMode);
    }
}
