/*
 * A map picker that builds its entries the first time it is enabled. It loads one map item prefab
 * and adds an entry for each row of ScenesTable, plus a final random-map entry, marking the one
 * whose sceneID matches the current room. Picking a different entry fires "changeSceneid", and any
 * pick closes the picker, as does a click on the panel's own Button. itemList also serves as the
 * built flag, so the entries are built at most once per instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectMapCtrl : MonoBehaviour
{
    private Dictionary<int, object> sceneDataDict;
    private List<MapItem> itemList;
    private ScrollRect scrollRect;
    private MapItem selectedItem;

    void Awake ()
    {
        sceneDataDict = TableDataManager.instance.getTableData("ScenesTable");
	    GetComponent<Button>().onClick.AddListener(() =>
	    {
	        gameObject.SetActive(false);
	    });
	    scrollRect = GetComponentInChildren<ScrollRect>();
	}

	void OnEnable()
	{
	    updateSceneMap();
	}

    /// <summary>
    /// 初始化地图
    /// </summary>
	private void updateSceneMap()
    {
        // itemList stops being null once any entry is added, so later enables reuse the entries
        // already built.
        if (itemList != null)
        {
            return;
        }
        ResourceLoader.loadUIResource("Main/Map_item", (GameObject go) =>
        {
            // If the picker was closed before loading finished, the loaded object is discarded and
            // the list is built on the next enable; so is a second load once the first built it.
            if (!gameObject.activeInHierarchy || itemList != null)
            {
                Destroy(go);
                return;
            }
            // Runs backwards because detaching a child shifts the indices of the children after
            // it.
            for (int i = scrollRect.content.childCount - 1; i >= 0; i--)
            {
                Transform child = scrollRect.content.transform.GetChild(i);
                if (child != null)
                {
                    // 在父节点中把这个child抹去
                    child.SetParent(null);
                    // 删去从父节点中抹去，但是引用还存在的child
                    Destroy(child.gameObject);
                }
            }

            // The loaded object becomes the template. It is cloned once per scene and then itself
            // used last as the random-map entry.
            MapItem mapItemPrefab = go.AddComponent<MapItem>();
            mapItemPrefab.transform.SetParent(scrollRect.content);
            mapItemPrefab.transform.localScale = Vector3.one;
            int curSceneID = RoomInfoMgr.Instance.curRoomInfo.sceneID;
            foreach (SceneDataInfo sceneData in sceneDataDict.Values)
            {
                updateItemInfo(Instantiate(mapItemPrefab), sceneData, curSceneID);
            }

            // Added last, after every table entry, with an icon key from LocalImgUtil and a name
            // from LocalUtil.
            updateItemInfo(mapItemPrefab,
                new SceneDataInfo() { icon = LocalImgUtil.getText("Map.randomMap"), name = LocalUtil.getText("Map.Random") },
                curSceneID);
        });
	}

    private void updateItemInfo(MapItem mapItem, SceneDataInfo sceneInfo, int curSceneID)
    {
        mapItem.transform.SetParent(scrollRect.content);
        mapItem.transform.localScale = Vector3.one;
        mapItem.updateInfo(sceneInfo);
        // Each entry subscribes only once because the entries are built only once.
        mapItem.seletedEvent += onEventSelect;
	    if (curSceneID == sceneInfo.sceneID)
	    {
	        mapItem.selected();
	        selectedItem = mapItem;
	    }
	    else
	    {
	        mapItem.unselected();
	    }
	    if (itemList == null)
	    {
	        itemList = new List<MapItem>();
        }
        itemList.Add(mapItem);
        
        // 当前item显示在第两列，增加一行的高度
	    if (itemList.Count%2 == 0)
	    {
	        scrollRect.content.sizeDelta += new Vector2(0, 140);
	    }
    }

    public void onEventSelect(MapItem item)
    {
        // Picking the entry that is already selected fires nothing and only closes the picker.
        if (selectedItem)
        {
            if (selectedItem.id != item.id)
            {
                KBEngine.Event.fireIn("changeSceneid", item.id);
                selectedItem.unselected();
            }
        }
        else
        {
            KBEngine.Event.fireIn("changeSceneid", item.id);
        }
        selectedItem = item;
        gameObject.SetActive(false);
    }
}
