/*
 * Runs a three-tab in-game shop (tanks, items, gold/diamonds) on one Unity panel. Start registers
 * KBEngine events and wires each tab's button, page and ScrollGridMgr; each grid's adapter closure
 * calls a per-cell update method that reads config tables from TableDataManager and player state
 * from the KBEngine player entity. Choosing a tab goes through toggleShopInfo or onBtnShopItem,
 * and both end in updateCurShop, which shows one page, swaps the tab sprites and rebuilds that
 * page's list. Purchases pass money checks and confirmation dialogs before "buyItem" or "sellItem"
 * is fired to the server, and pack and currency events then refresh the visible page. The tab enum
 * value is used as an index into storeTypeObj, typeTabObj and spriteNormal.
 */
using KBEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanelCtrl : MonoBehaviour
{
    //商店主页面的保存一点信息
    private const string keyWord_hidebuy = "hidebuy";
    //背包的格子数量
    private const int buyItemMax = 4;
    /// <summary>
    /// Templates assigned to each ScrollGridMgr's cellTemplate in the init methods; the adapters
    /// clone them whenever the grid asks for a new cell.
    /// </summary>
    public GameObject tankPrefab;
    public GameObject itemPrefab;
    public GameObject goldPrefab;
    /// <summary>
    /// Instantiated by updateItemDetail only when UIManager has no ItemDetailCtrl panel open yet.
    /// </summary>
    public GameObject ItemDetailPrefab;
    //各个按钮
    private Sprite spriteItemSelect;
    /// <summary>
    /// Highlight sprites for the selected tab, loaded asynchronously in Awake; until the load
    /// callback runs they stay null and updateCurShop keeps the tab's current sprite.
    /// </summary>
    private Sprite spriteTankSelect;
    private Sprite spriteGoldSelect;
    public Material taskMaterial;
    private GameObject[] storeTypeObj = new GameObject[3];//当前商品
    private GameObject[] typeTabObj = new GameObject[3];//上方栏目按钮
    private Sprite[] spriteNormal = new Sprite[3];//上方栏目按钮背景
    /// <summary>
    /// Also read by onDelayFlush so a pack change rebuilds whichever tab is open.
    /// </summary>
    private ShopTabType currentTab;//当前的栏目

    //坦克子页面
    private Toggle toggleHideTank;//隐藏已有的坦克
    /// <summary>
    /// Cached detail popup, found or created on the first onBtnTankDetail call and reused after
    /// that.
    /// </summary>
    private GameObject tankAttrObj;
    public GameObject tankAttrPrefab;
    //放缓存坦克ID
    public ScrollGridMgr scrollTankView;
    /// <summary>
    /// IDs of tanks the player owns, rebuilt by updateOwnerTank from the player entity; both the
    /// hide filter and the owned/unowned cell look depend on it.
    /// </summary>
    private List<int> ownerTankList = new List<int>();
    /// <summary>
    /// Starts false and is loaded from PlayerPrefs in initTankCtrl; when true, owned tanks are left
    /// out of the tank grid.
    /// </summary>
    private bool bHideBuyTank;
    //道具子页面
    private List<int> tankIDList = new List<int>();//坦克配置表里排序
    public ScrollGridMgr scrollItemView;
    private Toggle toggleAutoBuy;

    //自动首添加UI更新
    private BuyedItemInfo[] listBuyedItem = new BuyedItemInfo[buyItemMax];//当前背包显示

    /// <summary>
    /// Replaced wholesale by the table from TableDataManager, so it is the same dictionary the
    /// manager returns.
    /// </summary>
    private Dictionary<int, object> itemDataObj = new Dictionary<int, object>();//道具表的配置数据
    public ScrollGridMgr scrollGoldView;
    private List<int> itemIDList = new List<int>();//道具表的道具ID列表已排序
    private List<int> goldIDList = new List<int>();//钻石和金币的配置表里的信息
    /// <summary>
    /// Makes updateItemPanel sync the auto-buy toggle only on its first run.
    /// </summary>
    private bool isCheckAutoBuy = false;


    /// <summary>
    /// Image loading starts in Awake so it can finish before the first tab is drawn in Start.
    /// </summary>
    void Awake()
    {
        //读取图片配置表里的默认文件内容
        loadLocalImage();
    }

    void Start()
    {
        // registerOut binds by method name, so onPackChange, onRefreshDiamond and onRefreshGold
        // must keep these exact public names and parameter lists.
        KBEngine.Event.registerOut("eventPackChange", this, "onPackChange");
        KBEngine.Event.registerOut("onRefreshDiamond", this, "onRefreshDiamond");
        KBEngine.Event.registerOut("onRefreshGold", this, "onRefreshGold");
        // Order matters: initShopCtrl fills storeTypeObj, which initTankCtrl and initItemCtrl read
        // at slots 0 and 1.
        initShopCtrl();//商店主UI
        initTankCtrl();//初始化坦克坦克界面
        initItemCtrl();//初始化道具部分
        //初始化钻石和金币按钮切换
        initGoldCtrl();//金币切换部分里
        // currentTab may already have been set by an earlier toggleShopInfo call, which only
        // stores the tab while storeTypeObj is still empty; this call then opens that tab.
        toggleShopInfo(currentTab);
    }

    void OnEnable()
    {
        // Cancels any pending delayed refresh or delayed message box left from an earlier
        // activation.
        StopAllCoroutines();
    }

    /// <summary>
    /// Each of the three tab highlight sprites is loaded only if its image key maps to a non-empty
    /// name; the callbacks fill the sprite fields later.
    /// </summary>
    private void loadLocalImage()
    {
        string imgString = LocalImgUtil.getText("Shop.btnTankSelect");
        if (!string.IsNullOrEmpty(imgString))
        {
            ResourceLoader.loadResource("Art/UI/" + imgString + ".png", typeof(Sprite), delegate (object go)
            {
                spriteTankSelect = go as Sprite;
            });
        }
        imgString = LocalImgUtil.getText("Shop.btnItemSelect");
        if (!string.IsNullOrEmpty(imgString))
        {
            ResourceLoader.loadResource("Art/UI/" + imgString + ".png", typeof(Sprite), delegate (object go)
            {
                spriteItemSelect = go as Sprite;
            });
        }
        imgString = LocalImgUtil.getText("Shop.btnGoldSelect");
        if (!string.IsNullOrEmpty(imgString))
        {
            ResourceLoader.loadResource("Art/UI/" + imgString + ".png", typeof(Sprite), delegate (object go)
            {
                spriteGoldSelect = go as Sprite;
            });
        }
    }

    //初始化金币和钻石UI界面
    private void initGoldCtrl()
    {
        // The template and adapter must be set before updateGoldList sets cellsCount and reloads
        // the grid.
        scrollGoldView.initData();//初始化
        scrollGoldView.cellTemplate.node = goldPrefab;//设置采购每条道具预制
        //用闭包实现更新cell的数据,特定。
        if (scrollGoldView.onDataSourceAdapterHandler == null)
        {
            // The grid passes null when it has no recycled cell, so a new cell is cloned from the
            // template; a recycled cell is only refilled with the data for idx.
            scrollGoldView.onDataSourceAdapterHandler = (ScrollGridCell cell, int idx) =>
            {
                if (cell == null)
                {
                    cell = new ScrollGridCell();
                    cell.node = GameObject.Instantiate(scrollGoldView.cellTemplate.node);
                }
                //更新金币cell数据
                updateGoldCell(cell.node, idx);
                return cell;
            };
        }
    }

    //初始化shop界面背景图
    private void initShopCtrl()
    {

        // Tab indexes 0, 1 and 2 must match the numeric values of the tank, item and gold members
        // of ShopTabType, because updateCurShop indexes these arrays with the enum.
        uint tankTab = 0;
        uint itemTab = 1;
        uint goldTab = 2;

        typeTabObj[tankTab] = transform.Find("bt_type_tank").gameObject;
        typeTabObj[itemTab] = transform.Find("bt_type_item").gameObject;

        typeTabObj[goldTab] = transform.Find("bt_type_gold").gameObject;//新增金币状态
        typeTabObj[tankTab].GetComponent<Button>().onClick.AddListener(() =>
        {
            onBtnShopItem(ShopTabType.ShopTabType_tank);
        });
        typeTabObj[itemTab].GetComponent<Button>().onClick.AddListener(() =>
        {
            onBtnShopItem(ShopTabType.ShopTabType_item);
        });

        typeTabObj[goldTab].GetComponent<Button>().onClick.AddListener(() =>
        {
            onBtnShopItem(ShopTabType.ShopTabType_gold);
        });




        // The sprites the tab buttons have in the scene are saved here so updateCurShop can put
        // them back when a tab is deselected.
        spriteNormal[tankTab] = typeTabObj[tankTab].GetComponent<Image>().sprite;
        spriteNormal[itemTab] = typeTabObj[itemTab].GetComponent<Image>().sprite;
        spriteNormal[goldTab] = typeTabObj[goldTab].GetComponent<Image>().sprite;//新增金币状态




        storeTypeObj[tankTab] = transform.Find("bg_storeTank").gameObject;

        storeTypeObj[itemTab] = transform.Find("bg_storeItem").gameObject;

        storeTypeObj[goldTab] = transform.Find("bg_storeGold").gameObject;//新增金币状态




    }


    //初始化坦克界面
    private void initTankCtrl()
    {
        //一些缓存
        string saveString = PlayerPrefs.GetString(keyWord_hidebuy);
        // A missing key gives an empty string and leaves bHideBuyTank false; a stored "1" turns
        // hiding on and "0" leaves it off.
        if (saveString.Length > 0)
        {
            int bHideBuy = int.Parse(saveString);
            bHideBuyTank = (bHideBuy == 0) ? false : true;
        }

        GameObject tankType = storeTypeObj[0];
        //是否隐藏已拥有的，有缓存
        toggleHideTank = tankType.transform.FindChild("ScrollView/toggle_hide").GetComponent<Toggle>();
        // isOn is set before the listener is added, so restoring the saved state does not call
        // onToggleHideTank or write PlayerPrefs again.
        toggleHideTank.isOn = bHideBuyTank;
        toggleHideTank.onValueChanged.AddListener(onToggleHideTank);

        //初始化scrollTankView
        scrollTankView.initData();//初始化
        scrollTankView.cellTemplate.node = tankPrefab;//初始化坦克cell预制，坦克预制里带自动加载坦克3D模型
        //用闭包实现更新cell的数据
        if (null == scrollTankView.onDataSourceAdapterHandler)
        {
            scrollTankView.onDataSourceAdapterHandler = (ScrollGridCell cell, int idx) =>
            {
                if (null == cell)
                {
                    cell = new ScrollGridCell();
                    cell.node = GameObject.Instantiate(scrollTankView.cellTemplate.node);
                }
                //更新坦克cell数据
                updateTankCell(cell.node, idx);
                return cell;
            };
        }
    }
    //初始化道具界面
    private void initItemCtrl()
    {
        GameObject itemType = storeTypeObj[1];
        itemType.transform.Find("bt_autobuy").GetComponent<Button>().onClick.AddListener(onBtnAutobuyDesc);
        toggleAutoBuy = itemType.transform.Find("toggle_autobuy").GetComponent<Toggle>();
        toggleAutoBuy.onValueChanged.AddListener(onToggleAutoBuy);
        // buyItemMax is 4, so slots item_0 to item_3 are wired here.
        for (uint i = 0; i < buyItemMax; i++)
        {
            // A copy is taken because the loop variable is shared by every iteration; without it
            // each button's closure would see the final value 4.
            uint btnID = i;
            string strPath = "item_" + i.ToString();
            GameObject go = itemType.transform.Find(strPath).gameObject;
            go.GetComponent<Button>().onClick.AddListener(() =>
            {
                onBtnSellItem(btnID);
            });
            GameObject goIcon = go.transform.Find("icon_item").gameObject;
            goIcon.SetActive(false);
            // Icons start hidden; updatePackItem shows them once a slot holds an item.
            listBuyedItem[i].go = goIcon;
        }

        //初始化scrollItemView
        scrollItemView.initData();//初始化
        scrollItemView.cellTemplate.node = itemPrefab;//初始化道具cell预制
        //用闭包实现更新cell的数据
        if (null == scrollItemView.onDataSourceAdapterHandler)
        {
            scrollItemView.onDataSourceAdapterHandler = (ScrollGridCell cell, int idx) =>
            {
                if (null == cell)
                {
                    cell = new ScrollGridCell();
                    cell.node = GameObject.Instantiate(scrollItemView.cellTemplate.node);
                }
                //更新道具cell数据
                onUpdateItem(cell.node, idx);
                return cell;
            };
        }
    }

    private void OnDestroy()
    {
        // Removes every event this component registered in Start, so the server events stop
        // calling into a destroyed object.
        KBEngine.Event.deregisterOut(this);//注销本脚本注册的事件

        // Both the free pool and the cells in use are cleared for each of the three grids.
        scrollTankView.removeAllFromFreed();//清空Node
        scrollTankView.removeAllFromUsed();
        scrollItemView.removeAllFromFreed();//清空Node
        scrollItemView.removeAllFromUsed();

        scrollGoldView.removeAllFromFreed();//清空Node
        scrollGoldView.removeAllFromUsed();
    }



    public void onBtnClose()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// All pages are hidden when the panel closes. onBtnShopItem ignores a click on the tab that is
    /// already current, so showing a page again after re-enabling goes through toggleShopInfo.
    /// </summary>
    void OnDisable()
    {
        for (int i = 0; i < storeTypeObj.Length; i++)
        {
            if (storeTypeObj[i] != null)
            {
                storeTypeObj[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called when the diamond balance changes; only the visible page's prices are recolored.
    /// </summary>
    public void onRefreshDiamond(ulong diamond)
    {
        refreshByPrice();
    }

    public void onRefreshGold(ulong gold)
    {
        refreshByPrice();
    }

    //刷新 钻石和金币价格
    private void refreshByPrice()
    {
        // Only pages that are active are refreshed; forceUpdateUsecell redraws the cells in use,
        // which runs getPriceText again and updates the red or white price color.
        for (int i = 0; i < storeTypeObj.Length; i++)
        {
            if (storeTypeObj[i] != null && storeTypeObj[i].activeSelf)
            {
                if (i == 0)//坦克
                {
                    if (null != scrollTankView)
                    {
                        scrollTankView.forceUpdateUsecell();
                    }
                }
                else if (i == 1)//道具
                {
                    if (null != scrollItemView)
                    {
                        scrollItemView.forceUpdateUsecell();
                    }
                }
                else if (i == 2)//金币
                {
                    if (null != scrollGoldView)
                    {
                        scrollGoldView.forceUpdateUsecell();
                    }
                }
            }
        }
    }

    /// <summary>
    /// verticalNormalizedPosition 1 is the top of the list; onDelayFlush passes the saved position
    /// so a refresh does not jump the list.
    /// </summary>
    public void toggleShopInfo(ShopTabType iType, float verticalNormalizedPosition = 1)
    {
        currentTab = iType;
        // Before initShopCtrl has run, only the tab is stored and nothing is drawn.
        if (storeTypeObj.Length == 0 || storeTypeObj[0] == null)
        {
            return;
        }
        setScrollRectVerticalPosition(iType, verticalNormalizedPosition);
        updateCurShop();
    }

    //用新方法处理界面逻辑
    private void updateCurShop()
    {
        // Walks every tab value: shows only the current page and resets the other tab buttons to
        // their normal sprite. The bound check stops the loop if the enum has more members than
        // there are page slots.
        for (ShopTabType eItem = ShopTabType.ShopTabType_tank; eItem < ShopTabType.ShopTabType_max; eItem += 1)
        {
            if (eItem >= (ShopTabType)storeTypeObj.Length)
            {
                break;
            }
            storeTypeObj[(int)eItem].SetActive(eItem == currentTab);
            if (eItem != currentTab)
            {
                typeTabObj[(int)eItem].GetComponent<Image>().sprite = spriteNormal[(int)eItem];
            }
        }

        // Each branch sets the selected sprite, if loaded, and then rebuilds that tab's list.
        if (currentTab == ShopTabType.ShopTabType_tank)
        {
            //cos：坦克图片
            if (spriteTankSelect != null)
            {
                typeTabObj[(int)currentTab].GetComponent<Image>().sprite = spriteTankSelect;
            }
            updateTankList();
        }
        else if (currentTab == ShopTabType.ShopTabType_item)
        {
            //cos：道具图片
            if (spriteItemSelect != null)
            {
                typeTabObj[(int)currentTab].GetComponent<Image>().sprite = spriteItemSelect;
            }
            updateItemPanel();
        }
        else if (currentTab == ShopTabType.ShopTabType_gold)
        {
            //cos：金币图片
            if (spriteGoldSelect != null)
            {
                typeTabObj[(int)currentTab].GetComponent<Image>().sprite = spriteGoldSelect;
            }
            updateGoldList();
        }
    }

    private void setScrollRectVerticalPosition(ShopTabType type, float verticalNormalizedPosition)
    {
        // The includeInactive argument lets this find the ScrollRect even while the page is still
        // hidden, which happens when switching tabs because the page is shown only later in
        // updateCurShop.
        ScrollRect mScrollRect = storeTypeObj[(int)type].GetComponentInChildren<ScrollRect>(true);
        if (mScrollRect != null)
        {
            mScrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
        }
    }

    public void onBtnShopItem(ShopTabType iType)
    {
        if (storeTypeObj.Length == 0 || storeTypeObj[0] == null)
        {
            return;
        }
        // A click on the tab that is already open does nothing, so the scroll position is kept.
        if (currentTab == iType)
        {
            return;
        }

        currentTab = iType;
        setScrollRectVerticalPosition(iType, 1f);
        updateCurShop();
    }

    public void onToggleHideTank(bool isOn)
    {
        this.bHideBuyTank = isOn;

        // Saved as "1" or "0", the same format initTankCtrl reads back.
        string saveText = (this.bHideBuyTank) ? "1" : "0";
        PlayerPrefs.SetString(keyWord_hidebuy, saveText);

        updateTankList();
        setScrollRectVerticalPosition(ShopTabType.ShopTabType_tank, 1f);
    }


    /// <summary>
    /// 加载坦克数据
    /// </summary>
    private void loadTankData()
    {
        // The list is built only once; later calls keep the cached order even if the tables
        // change.
        if (tankIDList.Count > 0)
        {
            return;
        }

        tankIDList.Clear();
        // Distinct tank group IDs are collected first so the grid can list tanks by ascending
        // group. Within a group, tanks keep the table's enumeration order, and tanks with no entry
        // in TankDataBuyTable are left out.
        List<int> listGroup = new List<int>();
        Dictionary<int, object> tankInfoOjb = TableDataManager.instance.getTableData("TankDataInfoTable");
        foreach (var item in tankInfoOjb)
        {
            TankDataInfo info = (TankDataInfo)item.Value;
            bool isListed = listGroup.Exists(id => id == info.tankGroup);
            if (!isListed)
            {
                listGroup.Add(info.tankGroup);
            }
        }
        listGroup.Sort();//配置的坦克组ID顺排序

        Dictionary<int, object> buyOjb = TableDataManager.instance.getTableData("TankDataBuyTable");
        foreach (var group in listGroup)
        {
            foreach (var item in tankInfoOjb)
            {
                TankDataInfo info = (TankDataInfo)item.Value;
                if (group != info.tankGroup)
                {
                    continue;
                }
                if (!buyOjb.ContainsKey(info.tankID))
                {
                    continue;
                }
                tankIDList.Add(info.tankID);
            }
        }
    }

    /// <summary>
    /// Reads each tank dictionary's "tankID" from the KBEngine player; the value is unboxed as
    /// UInt32 before the cast to int, so a different stored type would throw. With no player entity
    /// the list stays empty.
    /// </summary>
    private void updateOwnerTank()
    {
        ownerTankList.Clear();
        KBEngine.Entity entity = KBEngineApp.app.player();
        if (entity != null)
        {
            KBEngine.Player infoData = (KBEngine.Player)entity;
            foreach (var item in infoData.tanks.Values)
            {
                int iTankID = (int)(System.UInt32)item["tankID"];
                ownerTankList.Add(iTankID);
            }
        }
    }

    public bool isOwnerTank(int tankID)
    {
        return ownerTankList.Exists(id => id == tankID);
    }

    //TankList
    private void updateTankList()
    {
        // The owned count before and after the refresh is compared so that buying a tank forces a
        // reload even when the cell count does not change.
        loadTankData();
        int curOwnerCount = ownerTankList.Count;
        updateOwnerTank();
        bool bUpdate = (curOwnerCount != ownerTankList.Count) ? true : false;
        // With hiding on, the cell count is the listed tanks minus the owned ones among them. For
        // example, 10 listed and 3 of them owned gives 7 cells; an owned tank that is not listed
        // takes no cell away.
        int itemCount = (this.bHideBuyTank)
            ? tankIDList.Count - tankIDList.Count(isOwnerTank)
            : tankIDList.Count;
        // The clamp keeps cellsCount from going negative.
        if (itemCount < 0)
        {
            itemCount = 0;
        }
        // reloadData runs only when the owned count or the cell count changed; otherwise
        // updateCellGrids just lays out the existing cells again.
        int curCellNum = scrollTankView.cellsCount;
        scrollTankView.cellsCount = itemCount;
        bUpdate = (bUpdate || (curCellNum != scrollTankView.cellsCount)) ? true : false;
        if (bUpdate)
        {
            scrollTankView.reloadData();
        }
        scrollTankView.updateCellGrids();
    }

    //用新方法实现cell的数据更新  坦克列表的
    private void updateTankCell(GameObject node, int idx)
    {
        if (node == null || idx < 0)
        {
            return;
        }
        int tankID = 0;
        //隐藏已有的情况特殊处理坦克ID
        if (this.bHideBuyTank == true)
        {
            int unownedIdx = 0;
            for (int i = 0; i < tankIDList.Count; i++)
            {
                bool isOwner = ownerTankList.Exists(id => id == tankIDList[i]);
                if (isOwner)
                {
                    continue;
                }
                if (idx == unownedIdx)
                {
                    tankID = tankIDList[i];
                    break;
                }
                else
                {
                    unownedIdx++;
                }
            }
        }
        else
        {
            tankID = (idx < tankIDList.Count) ? tankIDList[idx] : 0;
        }

        // 0 means no tank maps to this index, and the cell is left as it is.
        if (tankID == 0)
        {
            return;
        }

        Dictionary<int, object> buyObj = TableDataManager.instance.getTableData("TankDataBuyTable");
        bool bOwner = isOwnerTank(tankID);
        //隐藏已有坦克
        if ((this.bHideBuyTank == true) && (bOwner == true))
        {
            return;
        }

        if (!buyObj.ContainsKey(tankID))
        {
            return;
        }

        tankDataBuyInfo info = (tankDataBuyInfo)buyObj[tankID];
        Image imgName = node.transform.FindChild("img_name").GetComponent<Image>();
        // Name images are requested only when the sprite name differs, so recycled cells that
        // already show this tank skip the load.
        if ((imgName.sprite == null) || (imgName.sprite.name != info.imgName))
        {
            ResourceHelper.instance.getTankNameImg(info.imgName, delegate (Sprite sp)
            {
                imgName.sprite = sp;
            });
        }

        Image imgBGName = node.transform.FindChild("img_iconBG").GetComponent<Image>();
        // Owned tanks use the active background and unowned ones the inactive background.
        string imgBGPath = bOwner ? info.activeBG : info.deactBG;
        if ((imgBGName.sprite == null) || (imgBGName.sprite.name != imgBGPath))
        {
            ResourceHelper.instance.getTankBG(bOwner ? info.activeBG : info.deactBG, delegate (Sprite sp)
            {
                imgBGName.sprite = sp;
            });
        }

        GameObject goTank = node.transform.FindChild("img_tank").gameObject;
        Image tankImage = goTank.GetComponent<Image>();
        // The static image is hidden first; owned tanks then show the animation, and unowned ones
        // show the disabled icon once it is loaded.
        tankImage.enabled = false;
        if (bOwner == true)
        {
            updateTankAnim(goTank, info.anim);
        }
        else
        {
            // Any animation left from an owned tank in a recycled cell is removed before the
            // static icon is shown.
            for (; goTank.transform.childCount > 0;)
            {
                GameObject.DestroyImmediate(goTank.transform.GetChild(0).gameObject);
            }
            if ((tankImage.sprite == null) || (tankImage.sprite.name != info.iconDisable))
            {
                ResourceHelper.instance.getTankIcon(info.iconDisable, delegate (Sprite sp)
                {
                    tankImage.sprite = sp;
                    tankImage.enabled = true;
                });
            }
            else
            {
                if (tankImage.enabled == false)
                {
                    tankImage.enabled = true;
                }
            }

            GameObject goPressText = node.transform.FindChild("img_price_bg/txt_price").gameObject;
            // Tank prices are in diamonds, so the text turns red when the player's "cash" is below
            // the price.
            goPressText.GetComponent<Text>().text = getPriceText(info.price, PriceType.PriceType_diamond);
        }
        // Old listeners are cleared because cells are recycled; otherwise one click would open
        // details for every tank this cell has shown.
        node.GetComponent<Button>().onClick.RemoveAllListeners();
        node.GetComponent<Button>().onClick.AddListener(() =>
        {
            onBtnTankDetail(info.tankID);
        });
        // Owned tanks show no price.
        node.transform.FindChild("img_price_bg").gameObject.SetActive(!bOwner);
        node.SetActive(true);
    }

    private void updateTankAnim(GameObject go, string strAnim)
    {
        if (go == null || strAnim.Length == 0)
        {
            return;
        }
        go.GetComponent<Image>().enabled = false;
        go.GetComponent<Image>().sprite = null;
        // If a child named after the animation already exists, the right model is in place and
        // nothing is loaded.
        if (go.transform.FindChild(strAnim) != null)
        {
            return;
        }

        for (; go.transform.childCount > 0;)
        {
            GameObject.DestroyImmediate(go.transform.GetChild(0).gameObject);
        }
        ResourceHelper.instance.getTankAnim(strAnim, delegate(GameObject goTank){
            // Checked again inside the callback because the cell may have been refilled, or the
            // same animation loaded, while this request was pending.
            if (go.transform.FindChild(strAnim) != null)
            {
                return;
            }
            for (; go.transform.childCount > 0;)
            {
                GameObject.DestroyImmediate(go.transform.GetChild(0).gameObject);
            }
            goTank.transform.SetParent(go.transform);
            goTank.transform.name = strAnim;
            // The loaded model is renamed to strAnim so the name checks above can find it, and is
            // moved to the UI layer so the UI camera draws it.
            goTank.transform.localPosition = new Vector3(0, -50, -0.01f);
            goTank.transform.localScale = new Vector3(0.6f, 0.6f, 1);
            goTank.layer = LayerMask.NameToLayer("UI");
        });
    }

    /// <summary>
    /// 点击坦克详情
    /// </summary>
    /// <param name="tankID"></param>
    public void onBtnTankDetail(int tankID)
    {
        // The first call looks for an existing "shop_tank_attr" under the tip root before creating
        // one from the prefab, so only one popup exists.
        if (tankAttrObj == null)
        {
            Transform parentTrans = UIManager.instance.getTipUIRoot();
            if (parentTrans.Find("shop_tank_attr") != null)
            {
                tankAttrObj = parentTrans.Find("shop_tank_attr").gameObject;
            }
            else
            {
                tankAttrObj = GameObject.Instantiate(tankAttrPrefab);
                tankAttrObj.transform.name = tankAttrPrefab.name;
            }
            tankAttrObj.transform.SetParent(parentTrans);
            tankAttrObj.transform.localPosition = new Vector3(0, 0, -1.03f);
            tankAttrObj.transform.localScale = Vector3.one;
            tankAttrObj.SetActive(true);
            ShoptankAttrPanelCtrl scriptTool = tankAttrObj.GetComponent<ShoptankAttrPanelCtrl>();
            scriptTool.showTankAttr(tankID);
        }
        else
        {
            // Later calls toggle visibility: a click while the popup is open hides it, even for
            // another tank, though the data is still refilled.
            bool isActive = tankAttrObj.activeSelf;
            tankAttrObj.SetActive(!isActive);
            ShoptankAttrPanelCtrl scriptTool = tankAttrObj.GetComponent<ShoptankAttrPanelCtrl>();
            scriptTool.showTankAttr(tankID);
        }
    }

    /// <summary>
    /// 加载道具数据
    /// </summary>
    private void loadItemData()
    {
        // Loads only when both the table and the sorted ID list are missing, so one load serves
        // every later refresh.
        if (itemDataObj.Count > 0 && itemIDList.Count > 0)
        {
            return;
        }

        itemDataObj.Clear();
        itemIDList.Clear();
        itemDataObj = TableDataManager.instance.getTableData("ItemDataTable");
        // Item IDs are sorted by each item's itemIndex field, which sets the display order in the
        // grid; cell idx maps to itemIDList[idx].
        itemIDList = itemDataObj.Values.Select((v) => { return new { item = (ItemDataInfo)v }; }).OrderBy(a => a.item.itemIndex).Select(a => (int)a.item.itemID).ToList();
    }

    // ItemList
    public void updateItemPanel()
    {
        // The item table is loaded on the first visit to this tab.
        if (itemIDList.Count == 0)
        {
            loadItemData();
        }
        int curCellNum = scrollItemView.cellsCount;
        scrollItemView.cellsCount = itemIDList.Count;
        if (scrollItemView.cellsCount != curCellNum)
        {
            scrollItemView.reloadData();
        }
        scrollItemView.updateCellGrids();

        // The four slot icons are refreshed on every rebuild of the item page.
        updatePackItem();
        if (isCheckAutoBuy == false)
        {
            isCheckAutoBuy = true;
            checkAutobuy();
        }
    }

    //用新方法实现cell的数据更新
    private void onUpdateItem(GameObject item, int idx)
    {
        if (idx < 0 || idx >= itemIDList.Count)
        {
            return;
        }
        int itemID = itemIDList[idx];
        if (!itemDataObj.ContainsKey(itemID))
        {
            return;
        }
        ItemDataInfo info = (ItemDataInfo)itemDataObj[itemID];
        GameObject txt_price = item.transform.FindChild("txt_price").gameObject;
        // Items are priced in gold (the default PriceType), so the text turns red when "money" is
        // below the price.
        txt_price.GetComponent<Text>().text = getPriceText(info.itemPrice);

        // Both buttons have their listeners cleared because cells are recycled across item
        // indexes.
        item.transform.FindChild("bt_info").GetComponent<Button>().onClick.RemoveAllListeners();
        item.transform.FindChild("bt_info").GetComponent<Button>().onClick.AddListener(
            delegate
            {
                onBtnItemDetail(info.itemID);
            }
            );
        item.GetComponent<Button>().onClick.RemoveAllListeners();
        item.GetComponent<Button>().onClick.AddListener(
            delegate
            {
                onBtnBuyItem(info.itemID);
            }
            );
        // ButtonScale is added only once per cell object.
        if (item.GetComponent<ButtonScale>() == null)
        {
            item.AddComponent<ButtonScale>();
        }

        Image img = item.transform.FindChild("icon_props").GetComponent<Image>();
        // The icon is hidden while a new sprite loads, so a recycled cell does not show the
        // previous item's icon.
        bool bSpriteChange = (img.sprite == null || img.sprite.name != info.strIcon);
        if (bSpriteChange == true)
        {
            img.enabled = false;
            ResourceHelper.instance.getItemIcon(info.strIcon, delegate (Sprite sp)
            {
                img.sprite = sp;
                img.enabled = true;
            });
        }
    }

    /// <summary>
    /// Builds rich text for a price. Returns empty when there is no player. "{0:N0}" adds group
    /// separators, which are swapped for an apostrophe drawn fully transparent; e.g. 12345 gives
    /// "12&lt;color=#00000000&gt;'&lt;/color&gt;345".
    /// </summary>
    public string getPriceText(double money, PriceType moneyType= PriceType.PriceType_gold)
    {
        if (null == KBEngineApp.app.player())
        {
            return string.Empty;
        }

        string text = string.Format("{0:N0}", money);
        // PriceType_none returns the number with no affordability color, as used for amounts
        // received.
        if (moneyType == PriceType.PriceType_none)
        {
            return text.Replace(",", "<color=#00000000>'</color>");
        }
        else if (moneyType == PriceType.PriceType_rmb)
        {
            // RMB prices show two decimals and a currency sign chosen by language, with no
            // comparison against the player's balances.
            text = string.Format("{0:N2}", money);
            string strFlag = (GlobalConfig.instance.Language == LanguageType.en_US) ? "$" : "￥";
            return strFlag + text.Replace(",", "<color=#00000000>'</color>");
        }
        ulong curMoney = 0;
        if (moneyType == PriceType.PriceType_gold)
        {
            // Gold is checked against the "money" property; any other type falls back to "cash",
            // the diamond balance.
            curMoney = (ulong)KBEngineApp.app.player().getDefinedProperty("money");
        }
        else
        {
            //默认钻石
            curMoney = (ulong)KBEngineApp.app.player().getDefinedProperty("cash");
        }

        // White when the balance covers the price, red when it does not.
        if (curMoney >= money)
        {
            return "<color=#FFFFFFFF>" + text.Replace(",", "<color=#00000000>'</color>") + "</color>";

        }
        //金额不足，字体变红
        return "<color=#FF0000FF>" + text.Replace(",", "<color=#00000000>'</color>") + "</color>";
    }

    //get bag 已经购买的道具
    private void updatePackItem()
    {
        // The returned map is slot index to item ID.
        Dictionary<uint, uint> itemObj = ChatManager.instance.getGameUseItems();
        // Every slot is reset to empty first, so a slot missing from the map ends up hidden in the
        // last loop.
        for (int j = 0; j < listBuyedItem.Length; j++)
        {
            listBuyedItem[j].itemID = 0;
        }
        foreach (var item in itemObj)
        {
            uint btnIdx = item.Key;
            // Keys outside slots 0 to 3 and zero item IDs are skipped.
            if (btnIdx >= (uint)listBuyedItem.Length || item.Value <= 0)
            {
                continue;
            }
            uint iItemID = item.Value;
            if (listBuyedItem[btnIdx].itemID == iItemID)
            {
                continue;
            }
            // IDs not in the item table leave the slot at 0, so it is hidden as empty.
            if (!itemDataObj.ContainsKey((int)iItemID))
            {
                continue;
            }

            object value = itemDataObj[(int)iItemID];
            if (null == value)
            {
                continue;
            }
            ItemDataInfo data = (ItemDataInfo)value;
            Image img = listBuyedItem[btnIdx].go.GetComponent<Image>();
            bool spriteChange = (img.sprite == null || img.sprite.name != data.strIcon);
            if (spriteChange == true)
            {
                // The icon is shown only after its sprite arrives; the captured btnIdx is a fresh
                // variable each iteration, so each callback keeps its own slot.
                System.Action<Sprite> finishHandler = delegate (Sprite sp){
                    img.sprite = sp;
                    listBuyedItem[btnIdx].go.SetActive(true);
                };
                ResourceHelper.instance.getItemIcon(data.strIcon, finishHandler);
            }
            // itemID is set now, before the icon loads, so checkBuyItem counts the slot as taken
            // at once.
            listBuyedItem[btnIdx].itemID = iItemID;
        }
        for (int i = 0; i < listBuyedItem.Length; i++)
        {
            if (listBuyedItem[i].itemID == 0)
            {
                listBuyedItem[i].go.GetComponent<Image>().sprite = null;
                listBuyedItem[i].go.SetActive(false);
            }
        }
    }

    //购买道具详情
    public void onBtnItemDetail(uint itemID)
    {
        updateItemDetail(itemID);
    }

    /// <summary>
    /// Opens details for whatever item sits in slot btnID; indexes of 4 or more are ignored.
    /// </summary>
    public void onBtnItemBuyedDetail(uint btnID)
    {
        if (btnID < 0 || btnID >= buyItemMax)
        {
            return;
        }
        updateItemDetail(listBuyedItem[btnID].itemID);
    }

    private void updateItemDetail(uint itemID)
    {
        GameObject itemObj = null;
        // An already open detail panel is reused; otherwise one is made under the tip root and
        // moved to the last sibling so it draws above the other tips.
        ItemDetailCtrl ctrlTool = UIManager.instance.getPanelInTip<ItemDetailCtrl>();
        if (ctrlTool != null)
        {
            itemObj = ctrlTool.gameObject;
        }
        else
        {
            itemObj = Instantiate(ItemDetailPrefab);
            itemObj.name = ItemDetailPrefab.name;
            itemObj.transform.SetParent(UIManager.instance.getTipUIRoot());
            itemObj.transform.localPosition = Vector3.zero;
            itemObj.transform.localScale = Vector3.one;
            itemObj.transform.SetAsLastSibling();
        }
        ItemDetailCtrl itemTool = itemObj.GetComponent<ItemDetailCtrl>();
        itemTool.setCurItem(itemID);
    }

    /// <summary>
    /// Returns the config object for an ID on the given tab, or null when the ID is not in the
    /// table. For the gold tab the ID is a resID from ResDataBuyTable.
    /// </summary>
    private object getItemInfo(ShopTabType itemType, int itemID)
    {
        if (itemType == ShopTabType.ShopTabType_tank)
        {
            Dictionary<int, object> tank_Tbl = TableDataManager.instance.getTableData("TankDataBuyTable");
            if (tank_Tbl.ContainsKey(itemID))
            {
                return tank_Tbl[itemID];
            }
        }
        else if (itemType == ShopTabType.ShopTabType_item)
        {
            // Lets item checks work even before the item tab has loaded its data.
            if (itemDataObj.Count == 0)
            {
                itemDataObj = TableDataManager.instance.getTableData("ItemDataTable");
            }
            if (itemDataObj.ContainsKey(itemID))
            {
                return itemDataObj[itemID];
            }
        }
        else if (itemType == ShopTabType.ShopTabType_gold)
        {
            Dictionary<int, object> buyObj = TableDataManager.instance.getTableData("ResDataBuyTable");//钻石、金币配置表
            if (buyObj.ContainsKey(itemID))//注意itemid传进来的是Resid
            {
                return buyObj[itemID];
            }
        }
        return null;
    }


    /// <summary>
    /// 购买道具
    /// </summary>
    /// <param name="itemID"></param>
    public void onBtnBuyItem(uint itemID)
    {
        // Nothing is sent if the slots are full or the gold is short; checkBuyMoney then shows its
        // own dialog.
        bool canBuy = this.checkBuyItem(itemID);
        if (!canBuy)
        {
            return;
        }
        onReallyBuyItem(itemID, 0, ShopTabType.ShopTabType_item);
    }

    public bool onReallyBuyItem(uint itemID, uint useCash = 0, ShopTabType butType =ShopTabType.ShopTabType_item)
    {
        // Only the request is sent; the result arrives later through onPackChange or the currency
        // refresh events, so the true return value does not mean success. useCash 1 asks to pay
        // the shortfall in diamonds.
        KBEngine.Event.fireIn("buyItem", itemID, useCash, (uint)butType);
        return true;
    }

    public void onBtnSellItem(uint btnID)  //上层层传过来的是btd按钮的id，范围只有0,1,2,3
    {
        uint itemID = btnID + 1;  //而在这里，传给服务器要把范围调成1,2,3,4
        // Only occupied slots send a sell request.
        if (listBuyedItem[btnID].itemID > 0)
        {
            KBEngine.Event.fireIn("sellItem", itemID);
        }
    }



    /// <summary>
    /// 购买道具前检查
    /// </summary>
    /// <returns></returns>
    private bool checkBuyItem(uint itemID)
    {
        int itemCount = 0;
        // Counts occupied slots; once all four hold items the purchase is refused with a message.
        for (int i = 0; i < listBuyedItem.Length; i++)
        {
            if (listBuyedItem[i].itemID > 0)
            {
                itemCount++;
            }
        }
        if (itemCount >= listBuyedItem.Length)
        {
            MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Shop.ItemFull"),
            LocalUtil.getText("Shop.BuyItem", listBuyedItem.Length));
            return false;
        }
        return checkBuyMoney(ShopTabType.ShopTabType_item, (int)itemID);
    }


    /// <summary>
    /// 购买道具或坦克或者金币钻石前检查钱的
    /// </summary>
    /// <returns></returns>
    private bool checkBuyMoney(ShopTabType itemType, int itemID)
    {
        // An unknown ID counts as not affordable and shows no dialog.
        object itemInfo = getItemInfo(itemType, itemID);
        if (itemInfo == null)
        {
            return false;
        }
        uint itemPrice = 0;
        PriceType curMoneyType = PriceType.PriceType_gold;
        // Items cost gold and tanks cost diamonds; gold-tab entries are RMB when buyType is 1 and
        // diamonds otherwise.
        if (itemType == ShopTabType.ShopTabType_item)
        {
            ItemDataInfo itemData = (ItemDataInfo)itemInfo;
            itemPrice = itemData.itemPrice;
        }
        else if (itemType == ShopTabType.ShopTabType_tank)
        {
            tankDataBuyInfo data = (tankDataBuyInfo)itemInfo;
            itemPrice = data.price;
            curMoneyType = PriceType.PriceType_diamond;
        }
        else if (itemType == ShopTabType.ShopTabType_gold)
        {
            //钻石、金币购买类型
            resDataBuyInfo data = (resDataBuyInfo)itemInfo;
            itemPrice = (uint)data.price;
            //         1:RMB购买
            //         2:钻石购买
            //         3:金币购买
            curMoneyType = data.buyType == 1 ? PriceType.PriceType_rmb : PriceType.PriceType_diamond;
        }

        ulong curMoney = 0;
        // RMB purchases skip the balance check.
        if (curMoneyType == PriceType.PriceType_rmb)
        {
            return true;
        }
        else if (curMoneyType == PriceType.PriceType_gold)
        {
            curMoney = (ulong)KBEngineApp.app.player().getDefinedProperty("money");
        }
        else
        {
            //默认钻石
            curMoney = (ulong)KBEngineApp.app.player().getDefinedProperty("cash");
        }

        if (itemPrice > curMoney)
        {
            ulong lessVal = (itemPrice - curMoney);
            ulong diamondNum = 0;
            // For items the gold shortfall is converted to diamonds and the player can pay that
            // instead. Example: price 1500 gold, 500 held, shortfall 1000, offer 120 diamonds.
            if (itemType == ShopTabType.ShopTabType_item)
            {
                diamondNum = goldToDiamond(lessVal);
                MsgboxManager.instance.showIcon(1);
                MsgboxManager.instance.setMsgboxInfo(diamondNum.ToString(), LocalUtil.getText("Shop.NeedMoreGold"),
                LocalUtil.getText("Shop.BuyGold", lessVal), delegate
                {
                    onCallBackBuyDiamond((uint)itemID, diamondNum, itemType);
                });
            }
            else
            {
                // A tank or diamond-priced entry that cannot be afforded offers a jump to the gold
                // tab.
                MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Shop.GoToShop"), LocalUtil.getText("Shop.DiamondInsufficient"),
                    LocalUtil.getText("Shop.BuyDiamond"), delegate
                {
                    toggleShopInfo(ShopTabType.ShopTabType_gold);
                });
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Waits 0.1 seconds before opening the "not enough diamonds" box, so it is opened after the
    /// current message box callback has run.
    /// </summary>
    private System.Collections.IEnumerator enterStore()
    {
        yield return new WaitForSeconds(0.1f);
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Shop.GoToShop"), LocalUtil.getText("Shop.DiamondInsufficient"),
            LocalUtil.getText("Shop.GetMoreDiamond"), delegate
            {
                toggleShopInfo(ShopTabType.ShopTabType_gold);
            });
    }

    public void onCallBackBuyDiamond(uint itemID, ulong diamondNum, ShopTabType itemType)
    {
        // When the diamond balance cannot cover the converted shortfall, nothing is bought and the
        // player is sent toward the gold tab.
        bool isHaveDiamond = checkDiamond(diamondNum);
        if (!isHaveDiamond)
        {
            StartCoroutine(enterStore());
            return;
        }
        // useCash 1 tells the server to cover the missing gold with diamonds.
        onReallyBuyItem(itemID, 1, itemType);
    }

    private ulong goldToDiamond(ulong gold)
    {
        // 120 diamonds per 1000 gold, rounded up. Example: 1001 gold gives 120.12, so 121
        // diamonds.
        ulong result = (ulong)Mathf.CeilToInt(gold * 120 / 1000.0f);
        return result;
    }

    private bool checkDiamond(ulong diamondNum)
    {
        ulong curHaveDia = (ulong)KBEngineApp.app.player().getDefinedProperty("cash");
        return curHaveDia >= diamondNum ? true : false;
    }

    /// <summary>
    /// Sends "userconfig" with autobuy = 1 and shows the explanation only while the player's stored
    /// config has no positive "autobuy" value, so the tip appears until that flag is set. The key
    /// test runs on the raw JSON string before the value is read.
    /// </summary>
    public void onBtnAutobuyDesc()
    {
        string userconfig = (string)KBEngineApp.app.player().getDefinedProperty("userconfig");
        string key = "autobuy";
        JsonData data = JsonMapper.ToObject(userconfig);
        if (data.Count > 0)
        {
            bool isContain = userconfig.Contains(key);
            if (isContain)
            {
                int autoBuyOn = (int)data[key];
                if (autoBuyOn > 0)
                {
                    return;
                }
            }
        }

        KBEngine.Event.fireIn("userconfig", key, (uint)1);
        MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Shop.AutoBuy"), LocalUtil.getText("Shop.AutoBuyTip"));
    }
    /// <summary>
    /// Invoked by the toggle's listener, including when checkAutobuy sets isOn to a new value.
    /// </summary>
    public void onToggleAutoBuy(bool isOn)
    {
        ChatManager.instance.setAutobuyEnable(isOn);//开启或关闭自动购买标识
    }

    public void checkAutobuy()
    {
        // Syncs the toggle with the stored auto-buy state; called once from updateItemPanel.
        bool isOn = ChatManager.instance.checkAutobuy(false);
        toggleAutoBuy.isOn = isOn;
    }

    /// <summary>
    /// 监听事件的回掉函数
    /// </summary>
    public void onPackChange(uint opType, uint opResult)
    {
        // A coroutine cannot be started on an inactive object, so pack changes while the panel is
        // hidden are skipped; the list is rebuilt on the next tab switch.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(onDelayFlush());
    }

    private System.Collections.IEnumerator onDelayFlush()
    {
        // Waits 0.15 seconds and then rebuilds the current tab, passing the saved scroll position
        // clamped to 0..1 so the list stays in place.
        yield return new WaitForSeconds(0.15f);
        ScrollRect mScrollRect = storeTypeObj[(int)currentTab].GetComponentInChildren<ScrollRect>(true);
        float curScrollPos = (mScrollRect != null) ? mScrollRect.verticalNormalizedPosition : 0;
        if (curScrollPos > 1)
        {
            curScrollPos = 1;
        }
        else if (curScrollPos < 0)
        {
            curScrollPos = 0;
        }
        toggleShopInfo(currentTab, curScrollPos);
    }

    //*********金币crtl块*************

    /// <summary>
    /// 加载金币数据
    /// </summary>
    private void loadGoldData()
    {
        //加载gold
        if (goldIDList.Count > 0)
        {
            return;
        }

        goldIDList.Clear();
        // Entries are filtered by language: code 0 shows for all languages, 2 only for en_US and 1
        // only for zh_CN. Any other language sees only code 0.
        LanguageType curLang = GlobalConfig.instance.Language;
        Dictionary<int, object> resInfoOjb = TableDataManager.instance.getTableData("ResDataBuyTable");//读取钻石和金币配置表
        foreach (var item in resInfoOjb)
        {
            resDataBuyInfo info = (resDataBuyInfo)item.Value;
            //         0:所有语言可以购买
            //         1：中文购买，英文不可购买，按钮不显示
            //         2：中文不可购买，英文可以购买，按钮不显示
            if (info.language == 0)
            {
                goldIDList.Add(item.Key);
            }
            else if (curLang == LanguageType.en_US && info.language == 2)
            {
                goldIDList.Add(item.Key);
            }
            else if (curLang == LanguageType.zh_CN && info.language == 1)
            {
                goldIDList.Add(item.Key);
            }
        }
        // Sorted by resID, which sets the display order; the list is cached after the first build,
        // so a later language change does not rebuild it.
        goldIDList.Sort();
    }

    //gold list
    private void updateGoldList()
    {
        // Like updateItemPanel, it reloads only when the cell count changes, then lays out the
        // cells.
        loadGoldData();
        int curCellNum = scrollGoldView.cellsCount;
        scrollGoldView.cellsCount = goldIDList.Count;
        if (curCellNum != scrollGoldView.cellsCount)
        {
            scrollGoldView.reloadData();
        }
        scrollGoldView.updateCellGrids();
    }

    private void updateGoldCell(GameObject node, int idx)
    {
        if (node == null || idx < 0 || idx >= goldIDList.Count)
        {
            return;
        }

        Dictionary<int, object> buyObj = TableDataManager.instance.getTableData("ResDataBuyTable");
        int resID = goldIDList[idx];
        if (!buyObj.ContainsKey(resID))
        {
            return;
        }

        resDataBuyInfo info = (resDataBuyInfo)buyObj[resID];

        Text txt_goldName = node.transform.FindChild("txt_name").GetComponent<Text>();
        txt_goldName.text = info.name;

        Image imgIcon = node.transform.FindChild("img_icon").GetComponent<Image>();
        if (imgIcon.sprite == null || imgIcon.sprite.name != info.icon)
        {
            ResourceHelper.instance.getResIcon(info.icon, delegate (Sprite sp)
            {
                imgIcon.sprite = sp;
                imgIcon.enabled = true;
            });
        }
        else
        {
            if (imgIcon.enabled == false)
            {//默认是有的
                imgIcon.enabled = true;
            }
        }

        Text txt_gold = node.transform.FindChild("txt_num").GetComponent<Text>();
        // The amount received is shown with the hidden separators and no affordability color.
        txt_gold.text = getPriceText(info.getNum, PriceType.PriceType_none);

        // 购买类型
        //         1:RMB购买
        //         2:钻石购买
        //         3:金币购买
        PriceType curMoneyType = (info.buyType == 1) ? PriceType.PriceType_rmb : PriceType.PriceType_diamond;
        GameObject node_goldPrice = node.transform.FindChild("txt_price").gameObject;
        GameObject node_goldIcon = node.transform.FindChild("img_priceIcon").gameObject;
        bool isDiaType = (curMoneyType == PriceType.PriceType_diamond);
        // The diamond icon shows only for diamond prices; RMB prices carry their own currency sign
        // from getPriceText.
        node_goldIcon.gameObject.SetActive(isDiaType);
        node_goldPrice.GetComponent<Text>().text = getPriceText(info.price, curMoneyType);

        if (isDiaType == true)
        {
            // Places the icon just to the right of the centered price text: half of the text width
            // plus half of the icon width, plus 5. Example: text 80 wide and icon 30 wide give an
            // x of 60.
            float offset = (node_goldPrice.GetComponent<Text>().preferredWidth + node_goldIcon.GetComponent<RectTransform>().sizeDelta.x) * 0.50f + 5;
            node_goldIcon.transform.localPosition = new Vector3(offset, node_goldIcon.transform.localPosition.y, node_goldIcon.transform.localPosition.z);
        }

        node.GetComponent<Button>().onClick.RemoveAllListeners();
        node.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The listener is replaced each time because gold cells are recycled too.
            onBtnBuyRes(info.resID);
        });
    }
    //点击购买钻石或金币
    public void onBtnBuyRes(int resID)
    {
        onUpdateBuyEnsure(ShopTabType.ShopTabType_gold, resID);
    }

    /// <summary>
    /// Tanks skip the confirm panel and go straight to the money check. Gold-tab RMB entries go to
    /// the payment SDK with the resID. Everything else opens a confirm panel, reusing one already
    /// shown in the tip layer or loading it from "Main/EnsureBuyPanel".
    /// </summary>
    public void onUpdateBuyEnsure(ShopTabType buyType, int itemID)
    {
        if (buyType == ShopTabType.ShopTabType_tank)
        {
            onBtnBuyItem(buyType, itemID);
            return;
        }
        else if (buyType == ShopTabType.ShopTabType_gold)
        {
            Dictionary<int, object> buyObj = TableDataManager.instance.getTableData("ResDataBuyTable");
            if (buyObj.ContainsKey(itemID))//注意itemid传进来的是Resid
            {
                resDataBuyInfo dateBase = (resDataBuyInfo)buyObj[itemID];//获取道具配置表里的RES信息
                if (dateBase.buyType == 1)//是RMB购买
                {
                    QuickSDKEventHandle.instance.pay(dateBase.resID);
                    return;
                }
            }
        }
        EnsureBuyCtrl ctrlTool = UIManager.instance.getPanelInTip<EnsureBuyCtrl>();
        if (ctrlTool != null)
        {
            ctrlTool.onUpdateBuyEnsure(buyType, itemID);
            return;
        }
        // The panel loads asynchronously; buyType and itemID are captured so the callback fills it
        // once it exists.
        ResourceLoader.loadUIResource("Main/EnsureBuyPanel", delegate (GameObject go)
        {
            Transform parentTrans = UIManager.instance.getTipUIRoot();
            go.transform.SetParent(parentTrans);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);
            EnsureBuyCtrl ctrlTool1 = go.GetComponent<EnsureBuyCtrl>();
            ctrlTool1.onUpdateBuyEnsure(buyType, itemID);
        });
    }
    //不是rmb购买的道具或者金币钻石
    public void onBtnBuyItem(ShopTabType buyType, int itemID)
    {
        bool canBuy = checkBuyMoney(buyType, itemID);
        if (canBuy)
        {
            onReallyBuyItem((uint)itemID, 0, buyType);
        }
    }
    //*********金币crtl块*************
}
