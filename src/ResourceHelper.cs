/*
 * Caches sprites and tank prefabs loaded through ResourceLoader, with one dictionary per category
 * keyed by asset name, and preloads or drops them as game states are entered and left. Every get
 * method follows one pattern: on a cache hit the callback runs at once; on a miss the asset is
 * loaded, the first arrival is stored, and the callback gets the cached value. Entering Start
 * preloads table-driven icons and tank prefabs, and leaving it destroys the prefabs and empties
 * most caches. Score ranks come from a list sorted by score that is built lazily from
 * ScoreDataTable.
 */
using UnityEngine;
using System;
using System.Collections;
using KBEngine;
using System.Collections.Generic;
using LitJson;

public class ResourceHelper : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake, so the last ResourceHelper to wake becomes the instance.
    /// </summary>
    public static ResourceHelper instance;

    /// <summary>
    /// Built once by initScoreData and not cleared by any method here.
    /// </summary>
    List<ScoreDataInfo> scoreSortData = new List<ScoreDataInfo>();

    /// <summary>
    /// No method here clears this cache, so friend images stay across all state changes.
    /// </summary>
    Dictionary<string, Sprite> dictFriendSprite = new Dictionary<string, Sprite>();

    Dictionary<string, Sprite> dictScoreSprite = new Dictionary<string, Sprite>();
    /// <summary>
    /// Holds inactive template objects parented under this object; callers receive Instantiate
    /// clones, never these templates.
    /// </summary>
    Dictionary<string, GameObject> dictTankObj = new Dictionary<string, GameObject>();
    Dictionary<string, Sprite> dictTankSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictCampSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictItemSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictSceneSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictTankNameSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictShopTankBGSprite = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> dictResIconSprite = new Dictionary<string, Sprite>();
    /// <summary>
    /// Emptied only on leaving Gaming, unlike the caches that are emptied on leaving Start.
    /// </summary>
    Dictionary<string, Sprite> dictFightSprite = new Dictionary<string, Sprite>();

	// Use this for initialization
	void Awake () 
    {
        instance = this;
	}
	
    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void initScoreData()
    {
        // Returns early once built, so the table is read and sorted a single time.
        if (scoreSortData.Count != 0)
        {
            return;
        }

        Dictionary<int, object> dict = TableDataManager.instance.getTableData("ScoreDataTable");
        List<int> listScore = new List<int>();

        foreach (object o in dict.Values)
        {
            ScoreDataInfo info = (ScoreDataInfo)o;
            listScore.Add(info.score);
        }
        listScore.Sort();
        // Scores are used as keys back into the table, so each row must be keyed by its own score.
        // Rows stored under keys 300, 0 and 100 with matching scores come out in the order 0, 100,
        // 300.
        for (int i = 0; i < listScore.Count; i++)
        {
            if (dict.ContainsKey(listScore[i]))
            {
                scoreSortData.Add((ScoreDataInfo)dict[listScore[i]]);
            }
        }
    }

    /// <summary>
    /// Other managers are told first, then the resources for the state are loaded. Tank prefabs
    /// load in a coroutine, so they arrive after this call returns.
    /// </summary>
    public void onSceneEnter(GameState gamestate)
    {
        updateOtherEnter(gamestate);
        if (gamestate == GameState.Start)
        {
            loadStartRes();
            tryLoadGlobalData();
            StartCoroutine(loadTankAnim());
        }
        else if (gamestate == GameState.Gaming)
        {
            loadGameingRes();
            tryLoadGlobalData();
        }
    }

    /// <summary>
    /// Leaving any state other than Start or Gaming only notifies the other managers.
    /// </summary>
    public void onSceneLeave(GameState gamestate)
    {
        updateOtherLeave(gamestate);
        if (gamestate == GameState.Start)
        {
            clearStartRes();
        }
        else if (gamestate == GameState.Gaming)
        {
            clearGameingRes();
        }
        else
        {
        }
    }

    void updateOtherEnter(GameState gamestate)
    {
        // Entering Login resets chat, task and player data. ChatManager is checked first because
        // its instance may not exist.
        if (gamestate == GameState.Login)
        {
            if (ChatManager.instance)
            {
                ChatManager.instance.clearData();
            }
            TaskInfoMgr.Instance.clearData();
            PlayerInfoMgr.Instance.clearData();
        }
        else if(gamestate == GameState.Gaming)
        {
            RoomManager.instance.enterGaming();
        }
    }

    void updateOtherLeave(GameState gamestate)
    {
        if (gamestate == GameState.Start)
        {
        }
        else if(gamestate == GameState.Gaming)
        {
            RoomManager.instance.leaveGameing();
        }
    }

    void clearStartRes()
    {
        // The templates are destroyed before the dictionary is cleared; otherwise they would stay
        // as inactive children of this object.
        foreach (GameObject go in dictTankObj.Values)
        {
            Destroy(go);
        }
        dictShopTankBGSprite.Clear();
        dictTankNameSprite.Clear();
        dictSceneSprite.Clear();
        dictItemSprite.Clear();
        dictCampSprite.Clear();
        dictTankSprite.Clear();
        dictResIconSprite.Clear();
        dictScoreSprite.Clear();
        dictTankObj.Clear();
    }

    void clearGameingRes()
    {
        dictFightSprite.Clear();
    }

    void tryLoadGlobalData()
    {
        if (dictFriendSprite.Count == 0)
        {
            
        }
        // Score icons are preloaded only while their cache is empty, so after clearStartRes
        // empties it, the next Start or Gaming entry loads them again.
        if (dictScoreSprite.Count == 0)
        {
            getScoreData();
            foreach (ScoreDataInfo info in scoreSortData)
            {
                // A null callback only fills the cache, so later lookups hit at once.
                getScoreIcon(info.icon, null);
            }
        }
    }

    /// <summary>
    /// Every request here passes a null callback, so this method only warms the tank, name, shop
    /// background, item and scene caches.
    /// </summary>
    void loadStartRes()
    {
        Dictionary<int, object> dictTank = TableDataManager.instance.getTableData("TankDataInfoTable");
        foreach (object o in dictTank.Values)
        {
            TankDataInfo info = (TankDataInfo)o;
            getTankIcon(info.tankSelectIcon, null);
        }
        Dictionary<int, object> dictTankData = TableDataManager.instance.getTableData("TankDataBuyTable");

        foreach (object o in dictTankData.Values)
        {
            tankDataBuyInfo info = (tankDataBuyInfo)o;
            getTankNameImg(info.imgName, null);
            getTankBG(info.activeBG, null);
        }

        Dictionary<int, object> dictItem = TableDataManager.instance.getTableData("ItemDataTable");

        foreach (object o in dictItem.Values)
        {
            ItemDataInfo info = (ItemDataInfo)o;
            getItemIcon(info.strIcon, null);
        }
        Dictionary<int, object> dictScene = TableDataManager.instance.getTableData("ScenesTable");
        foreach (KeyValuePair<int, object> pair in dictScene)
        {
            SceneDataInfo info = (SceneDataInfo)pair.Value;
            getSceneIcon(info.icon, null);
        }
        
    }
    IEnumerator loadTankAnim()
    {
        // Waits one frame before requesting the prefabs.
        yield return null;
        Dictionary<int, object> tankDataInfoDict = TableDataManager.instance.getTableData("TankDataInfoTable");

        foreach (object o in tankDataInfoDict.Values)
        {
            TankDataInfo info = (TankDataInfo)o;
            getTankAnim(info.tankAnimotion, null);
        }
    }
    void loadGameingRes()
    {

    }



    public List<ScoreDataInfo> getScoreData()
    {
        // initScoreData returns early when the list is already built, so this only triggers the
        // first build.
        if (scoreSortData.Count == 0)
        {
            initScoreData();
        }
        return scoreSortData;
    }

    /// <summary>
    /// Tank id 0 or an unknown id resolves to the animation name of a default TankDataInfo.
    /// </summary>
    public void getTankAnim(int tank, Action<GameObject> action)
    {
        string strTank = getTankAnimotion(tank);
        getTankAnim(strTank, action);
    }

    /// <summary>
    /// On a cache hit the template is cloned, named after strTank, activated and handed over; the
    /// caller owns the clone. With a null callback a hit does nothing.
    /// </summary>
    public void getTankAnim(string strTank, Action<GameObject> action)
    {
        if (dictTankObj.ContainsKey(strTank))
        {
            if (null != action)
            {
                var temp = Instantiate(dictTankObj[strTank]);
                temp.transform.name = strTank;
                temp.SetActive(true);
                action(temp);
            }
            return;
        }
        ResourceLoader.loadResource("Prefabs/UI/Main/UI_Tanks/" + strTank + ".prefab", typeof(GameObject), (object go) =>
        {
            GameObject temp = (GameObject)go;
            // A missing prefab ends the request without calling the callback.
            if (temp == null)
            {
                return;
            }
            // The first arrival becomes the template, with its child SpriteRenderer enabled and
            // the object deactivated. If two misses overlapped, the later copy is destroyed and
            // both callbacks clone the stored template.
            if (!dictTankObj.ContainsKey(strTank))
            {
                temp.transform.SetParent(this.transform);

                SpriteRenderer render = temp.GetComponentInChildren<SpriteRenderer>();
                if (render != null)
                {
                    render.enabled = true;
                }
                
                temp.SetActive(false);
                dictTankObj.Add(strTank, temp);
            }
            else
            {
                Destroy(temp);
            }
            if (null != action)
            {
                var tankObj = Instantiate(dictTankObj[strTank]);
                tankObj.transform.name = strTank;
                tankObj.SetActive(true);
                action(tankObj);
            }

        });
    }
    public void getTankIcon(int tank, Action<Sprite> action)
    {
        TankDataInfo info = getTankDataInfo(tank);
        getTankIcon(info.tankIcon, action);
    }

    /// <summary>
    /// Id 0 silently returns a fresh default TankDataInfo; an id missing from the table logs an
    /// error and returns the same kind of default.
    /// </summary>
    public TankDataInfo getTankDataInfo(int tank)
    {
        TankDataInfo info = new TankDataInfo();
        if (tank == 0)
        {
            return info;
        }

        Dictionary<int, object> dict = TableDataManager.instance.getTableData("TankDataInfoTable");
        if (!dict.ContainsKey(tank))
        {
            Debug.LogError("错误的坦克编号");
            return info;
        }
        object temp;
        if (dict.TryGetValue(tank, out temp))
        {
            return (TankDataInfo)temp;
        }
        return info;
    }

    /// <summary>
    /// If the loaded object is not a Sprite, null is cached under the name, and later calls get
    /// null without reloading.
    /// </summary>
    public void getTankIcon(string strPath, Action<Sprite> action)
    {
        if (dictTankSprite.ContainsKey(strPath))
        {
            if (null != action)
            {
                action(dictTankSprite[strPath]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + strPath + ".png", typeof(Sprite), (object go) =>
        {
            // Only the first result is stored for a name, so overlapping loads never replace the
            // cached sprite, and every callback receives that sprite.
            if (!dictTankSprite.ContainsKey(strPath))
            {
                dictTankSprite.Add(strPath, go as Sprite);
            }
            if (null != action)
            {
                action(dictTankSprite[strPath]);
            }
        });
    }

    public string getTankAnimotion(int tank)
    {
        TankDataInfo info = getTankDataInfo(tank);
        return info.tankAnimotion;
    }

    /// <summary>
    /// Ranges are inclusive at both ends and scanned in full, so if ranges overlap the last match
    /// wins. If nothing matches, the rank at index 0, which has the lowest score, is used. With
    /// ranges 0–99 and 100–199, 150 gives index 1 and -5 gives index 0.
    /// </summary>
    public string getNameByScoreNum(int score)
    {
        initScoreData();
        if (scoreSortData.Count == 0)
        {
            return string.Empty;
        }
        int sort = 0;
        for (int i = 0; i < scoreSortData.Count; i++)
        {
            if (score >= scoreSortData[i].score && score <= scoreSortData[i].scoreHigh)
            {
                sort = i;
            }
        }
        return scoreSortData[sort].icon;
    }

    public void getScoreIcon(int score, Action<Sprite> action)
    {
        string icon = getNameByScoreNum(score);
        // An empty name means the score table is empty; the callback is then never called.
        if (string.IsNullOrEmpty(icon))
        {
            return;
        }
        getScoreIcon(icon, action);
    }

    public void getScoreIcon(string scoreName, Action<Sprite> action)
    {
        if (dictScoreSprite.ContainsKey(scoreName))
        {
            if (null != action)
            {
                action(dictScoreSprite[scoreName]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + scoreName + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictScoreSprite.ContainsKey(scoreName))
            {
                dictScoreSprite.Add(scoreName, go as Sprite);
            }
            if (null != action)
            {
                action(dictScoreSprite[scoreName]);
            }
        });
    }

    /// <summary>
    /// Not cached; each call loads again, and path is a full resource path.
    /// </summary>
    public void loadSpriteIcon(string path, Action<Sprite> action = null)
    {
        ResourceLoader.loadResource(path, typeof(Sprite), (object go) =>
        {
            if (null != action)
            {
                action(go as Sprite);
            }
        });
    }

    public void getCampIcon(int camp, Action<Sprite> action)
    {
        Dictionary<int, object> dict = TableDataManager.instance.getTableData("CampDataTable");
        // An unknown camp logs an error and returns without calling the callback. Camp icons come
        // from the iconSmall column and load from the UI root rather than the Icons folder.
        if (!dict.ContainsKey(camp))
        {
            Debug.LogError("错误的队伍编号");
            return;
        }
        object temp;
        if (dict.TryGetValue(camp, out temp))
        {
            CampDataInfo info = (CampDataInfo)temp;
            string strCamp = info.iconSmall;
            if (dictCampSprite.ContainsKey(strCamp))
            {
                if (null != action)
                {
                    action(dictCampSprite[strCamp]);
                }
                return;
            }

            ResourceLoader.loadResource("Art/UI/" + strCamp + ".png", typeof(Sprite), (object go) =>
            {
                if (!dictCampSprite.ContainsKey(strCamp))
                {
                    dictCampSprite.Add(strCamp, go as Sprite);
                }
                if (null != action)
                {
                    action(dictCampSprite[strCamp]);
                }
            });
        }
    }
   

    public void getItemIcon(int itemID, Action<Sprite> action)
    {
        Dictionary<int, object> dict = TableDataManager.instance.getTableData("ItemDataTable");
        // An unknown item id or a null row returns without calling the callback or logging
        // anything.
        if (dict.ContainsKey(itemID))
        {
            object temp = dict[itemID];
            if (temp != null)
            {
                ItemDataInfo itemInfo = (ItemDataInfo)temp;
                getItemIcon(itemInfo.strIcon, action);
                return;
            }
        }
    }

    public void getItemIcon(string strItem, Action<Sprite> action)
    {
        if (dictItemSprite.ContainsKey(strItem))
        {
            if (null != action)
            {
                action(dictItemSprite[strItem]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + strItem + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictItemSprite.ContainsKey(strItem))
            {
                dictItemSprite.Add(strItem, go as Sprite);
            }
            if (null != action)
            {
                action(dictItemSprite[strItem]);
            }
        });
    }
    public string getSceneName(int sceneID)
    {
        // Scene 0 stands for a random map, so it returns localised text instead of a table row.
        if (sceneID == 0)
        {
            return LocalUtil.getText("Map.Random");
        }

        Dictionary<int, object> dict = TableDataManager.instance.getTableData("ScenesTable");
        // The match is on each row's sceneID field rather than the dictionary key, so this scans
        // the rows one by one; no match returns an empty string.
        foreach (KeyValuePair<int, object> pair in dict)
        {
            SceneDataInfo info = (SceneDataInfo)pair.Value;
            if (info.sceneID == sceneID)
            {
                return info.name;
            }
        }
        return string.Empty;
    }
    public void getSceneIcon(int sceneID, Action<Sprite> action)
    {
        // A random map (id 0) has no icon, and the callback is not called. An id with no matching
        // row likewise returns without a callback.
        if (sceneID == 0)
        {
            return;
        }

        Dictionary<int, object> dict = TableDataManager.instance.getTableData("ScenesTable");
        foreach (KeyValuePair<int, object> pair in dict)
        {
            SceneDataInfo info = (SceneDataInfo)pair.Value;
            if (info.sceneID == sceneID)
            {
                getSceneIcon(info.icon, action);
                return;
            }
        }
    }
    public void getSceneIcon(string strScene, Action<Sprite> action)
    {
        if (dictSceneSprite.ContainsKey(strScene))
        {
            if (null != action)
            {
                action(dictSceneSprite[strScene]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + strScene + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictSceneSprite.ContainsKey(strScene))
            {
                dictSceneSprite.Add(strScene, go as Sprite);
            }
            if (null != action)
            {
                action(dictSceneSprite[strScene]);
            }
        });
    }

    /// <summary>
    /// Cached in dictTankNameSprite, which is preloaded from TankDataBuyTable on entering Start and
    /// emptied on leaving it.
    /// </summary>
    public void getTankNameImg(string tankName, Action<Sprite> action)
    {
        if (dictTankNameSprite.ContainsKey(tankName))
        {
            if (null != action)
            {
                action(dictTankNameSprite[tankName]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + tankName + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictTankNameSprite.ContainsKey(tankName))
            {
                dictTankNameSprite.Add(tankName, go as Sprite);
            }
            if (null != action)
            {
                action(dictTankNameSprite[tankName]);
            }
        });
    }

    /// <summary>
    /// Loads from the shop folder. The cache is preloaded on entering Start and emptied on leaving
    /// it.
    /// </summary>
    public void getTankBG(string tankBG, Action<Sprite> action)
    {
        if (dictShopTankBGSprite.ContainsKey(tankBG))
        {
            if (null != action)
            {
                action(dictShopTankBGSprite[tankBG]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Main/Shop/" + tankBG + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictShopTankBGSprite.ContainsKey(tankBG))
            {
                dictShopTankBGSprite.Add(tankBG, go as Sprite);
            }
            if (null != action)
            {
                action(dictShopTankBGSprite[tankBG]);
            }
        });
    }

    /// <summary>
    /// Nothing preloads this cache, but leaving Start still empties it, so icons are loaded again
    /// on first use afterwards.
    /// </summary>
    public void getResIcon(string resIcon, Action<Sprite> action)
    {
        if (dictResIconSprite.ContainsKey(resIcon))
        {
            if (null != action)
            {
                action(dictResIconSprite[resIcon]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Icons/" + resIcon + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictResIconSprite.ContainsKey(resIcon))
            {
                dictResIconSprite.Add(resIcon, go as Sprite);
            }
            if (null != action)
            {
                action(dictResIconSprite[resIcon]);
            }
        });
    }
    /// <summary>
    /// Fight images persist through Start and are dropped only when Gaming is left.
    /// </summary>
    public void getFightImg(string imgName, Action<Sprite> action)
    {
        if (dictFightSprite.ContainsKey(imgName))
        {
            if (null != action)
            {
                action(dictFightSprite[imgName]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Fight/" + imgName + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictFightSprite.ContainsKey(imgName))
            {
                dictFightSprite.Add(imgName, go as Sprite);
            }
            if (null != action)
            {
                action(dictFightSprite[imgName]);
            }
        });
    }
    /// <summary>
    /// Friend images load from the common Friend folder into the only sprite cache that no state
    /// change empties.
    /// </summary>
    public void getFriendImg(string imgName, Action<Sprite> action)
    {
        if (dictFriendSprite.ContainsKey(imgName))
        {
            if (null != action)
            {
                action(dictFriendSprite[imgName]);
            }
            return;
        }

        ResourceLoader.loadResource("Art/UI/Common/Friend/" + imgName + ".png", typeof(Sprite), (object go) =>
        {
            if (!dictFriendSprite.ContainsKey(imgName))
            {
                dictFriendSprite.Add(imgName, go as Sprite);
            }
            if (null != action)
            {
                action(dictFriendSprite[imgName]);
            }
        });
    }
}
