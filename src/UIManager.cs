/*
 * Keeps a scene-wide singleton that parents UI objects under the layer nodes of the "gui_root"
 * hierarchy (base, main, tip, cover) and finds panels inside those layers. A prefab can be passed
 * in directly, or loaded by partial path in a coroutine that fires "loadUIStart" and "loadUIEnd"
 * through KBEngine.Event when listeners are registered. Tip messages share a list of visible
 * TipItem objects and a queue of hidden ones kept for reuse; a hidden item leaves the list and
 * joins the queue through its hideEvent. Layer roots are looked up with GameObject.Find on every
 * call, and only the GraphicRaycaster is cached.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// UI层级统一管理,统一显示入口
/// </summary>
public class UIManager : MonoBehaviour 
{
    #region 属性
    /// <summary>
    /// Set only in Awake, to the most recently awakened UIManager; it is null until then.
    /// </summary>
    public static UIManager instance { get; private set; }

    private void Awake()
    {
        instance = this;       
    }
    #endregion 

    #region 显示层级及预制体

    /// <summary>
    /// 通用接口：传入预制引用
    /// </summary>
    public void showUI(GameObject ui, Transform parent = null)
    {
        // With no parent given, the base layer is used; if that is missing too, the object is not
        // moved and gets no AutoSortLayer.
        Transform root = parent;
        if (root == null)
        {
            root = this.getBaseUIRoot();
        }
        if (root != null)
        {
            // Passing false keeps the object's local values relative to the new parent instead of
            // its world placement; position and scale are then reset so it sits at the layer
            // origin at unit scale.
            ui.transform.SetParent(root, false);
            ui.transform.localPosition = Vector3.zero;
            ui.transform.localScale = Vector3.one;
            // AutoSortLayer is added only once, so showing the same object again does not stack
            // components.
            if(!ui.GetComponent<AutoSortLayer>())
            {
                ui.AddComponent<AutoSortLayer>();
            }
        }
    }


    /// <summary>
    /// 获取场景主UI(主预制)
    /// </summary>
    public Transform getMainUI()
    {
        // When nothing carries the MainUI tag, reading .transform on the null result throws.
        return GameObject.FindGameObjectWithTag("MainUI").transform;
    }

    /// <summary>
    /// 获取UI根节点
    /// </summary>
    /// <returns></returns>
    public Transform getUIRoot()
    {
        // Also used by GetScreenResolution and the raycaster lookup; a missing gui_root makes this
        // line throw.
        return GameObject.Find("gui_root").transform;
    }

    /// <summary>
    /// 获取base
    /// </summary>
    public Transform getBaseUIRoot()
    {
        // The slash makes Find look for a child named base under a root-level gui_root; Find
        // returns only active objects, so this yields null once hideUIWhenEnterGame has
        // deactivated the layer.
        GameObject obj = GameObject.Find("gui_root/base");
        if(obj != null)
        {
            return obj.transform;
        }
        return null;
    }

    /// <summary>
    /// 获取main
    /// </summary>
    /// <returns></returns>
    public Transform getMainUIRoot()
    {
        GameObject obj = GameObject.Find("gui_root/main");
        if (obj != null)
        {
            return obj.transform;
        }
        return null;
    }


    /// <summary>
    /// 获取 Tip
    /// </summary>
    /// <returns></returns>
    public Transform getTipUIRoot()
    {
        GameObject obj = GameObject.Find("gui_root/tip");
        if (obj != null)
        {
            return obj.transform;
        }
        return null;
    }

    /// <summary>
    /// 获取 cover
    /// </summary>
    /// <returns></returns>
    public Transform getCoverUIRoot()
    {
        GameObject obj = GameObject.Find("gui_root/cover");
        if (obj != null)
        {
            return obj.transform;
        }
        return null;
    }

    /// <summary>
    /// Returns at once; the object is parented only after the coroutine's load completes, so this
    /// overload gives the caller no handle to it.
    /// </summary>
    public void showUI(string path, Transform parent = null)
    {
        StartCoroutine(showingUI(path, parent));
    }

    /// <summary>
    /// 特殊接口: 传入部分路径(不包含Prefabs/UI)
    /// </summary>
    private IEnumerator showingUI(string path, Transform parent)
    {
        string uiName = path;
        // The event receives the path as passed, before the prefix and suffix are added.
        if (KBEngine.Event.hasRegisterOut("loadUIStart"))
        {
            KBEngine.Event.fireOut("loadUIStart", uiName);
        }          
        // Example: "Common/Dialog" becomes "Prefabs/UI/Common/Dialog.prefab"; a path already
        // containing ".prefab" only gets the prefix.
        string fullPath = "Prefabs/UI/" + path;
        string suffix = ".prefab";
        if (!path.Contains(suffix))
        {
            fullPath += suffix;
        }
        ResourceLoader res = new ResourceLoader(fullPath, typeof(GameObject));
        yield return res;

        // When the load fails, nothing is shown and loadUIEnd is not fired, so a loadUIStart can
        // go unmatched.
        if (res.resource != null)
        {
            GameObject go = res.resource as GameObject;
            showUI(go, parent);
            if (KBEngine.Event.hasRegisterOut("loadUIEnd"))
            {
                KBEngine.Event.fireOut("loadUIEnd",uiName);
            } 
        }
    }

    /// <summary>
    /// 获取UI对应的分辨率
    /// </summary>
    public  Vector2 GetScreenResolution()
    {
        // Reads the CanvasScaler on gui_root; a missing root or scaler makes this throw.
        return getUIRoot().GetComponent<CanvasScaler>().referenceResolution;
    }

    /// <summary>
    /// 获取面板
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T getPanelInBase<T>() where T: MonoBehaviour
    {
        Transform root = getBaseUIRoot();
        if (root != null)
        {
            // Searches the layer node and its descendants, inactive ones included, and returns the
            // first match.
            return root.GetComponentInChildren<T>(true);
        }
        return null;
    }

    /// <summary>
    /// main面板
    /// </summary>
    public T getPanelInMain<T>() where T : MonoBehaviour
    {
        Transform root = getMainUIRoot();
        if (root != null)
        {
            return root.GetComponentInChildren<T>(true);
        }
        return null;
    }

    /// <summary>
    /// Tip面板
    /// </summary>
    public T getPanelInTip<T>() where T: MonoBehaviour
    {
        Transform root = getTipUIRoot();
        if (root != null)
        {
            return root.GetComponentInChildren<T>(true);
        }
        return null;
    }

    /// <summary>
    /// Cover面板
    /// </summary>
    public T getPanelInCover<T>() where T : MonoBehaviour
    {
        Transform root = getCoverUIRoot();
        if (root != null)
        {
            return root.GetComponentInChildren<T>(true);
        }
        return null;
    }
    #endregion


    #region 通知提示
    /// <summary>
    /// 通知提示
    /// </summary>
    public void showTip(string text, bool isLocalKey, params object[] args)
    {
        // Every tip already on screen is told to accelerate before the new one appears.
        curTipItemList.ForEach(a => a.accelerate());

        // A queued item is reused before any new one is loaded; the queue is filled only by the
        // hideEvent handler attached below.
        if (cacheTipItemQueue != null && cacheTipItemQueue.Count > 0)
        {
            TipItem tipItem = cacheTipItemQueue.Dequeue();
            if (tipItem != null)
            {
                curTipItemList.Add(tipItem);
                tipItem.show(text, isLocalKey, args);
                return;
            }       
        }

        // If the tip layer is missing when the loaded object arrives, the object is dropped
        // without being parented or tracked.
        ResourceLoader.loadUIResource("Common/TipItem", delegate(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            Transform root = getTipUIRoot();
            if (root == null)
            {
                return;
            }
            // Without the false flag, SetParent keeps the object's world position.
            go.transform.SetParent(root);
            TipItem item = go.AddComponent<TipItem>();
            curTipItemList.Add(item);
            item.show(text, isLocalKey, args);
            // The handler is attached once, when the item is created, so a reused item returns
            // itself to the queue each time it hides.
            item.hideEvent += delegate(TipItem hideItem)
            {
                curTipItemList.Remove(hideItem);
                cacheTipItemQueue.Enqueue(hideItem);
            };
        });        
    }
    #endregion

    #region 屏蔽层
    /// <summary>
    /// 激活 屏蔽层 
    /// </summary>
    public void enableGraphicRaycater()
    {
        // Toggles the GraphicRaycaster on gui_root, which decides whether UI on that canvas
        // receives pointer input.
        if(getGraphicRaycaster() != null)
        {
            getGraphicRaycaster().enabled = true;
        }
    }

    /// <summary>
    /// 屏蔽 屏蔽层
    /// </summary>
    public void disableGraphicRaycater()
    {
        if (getGraphicRaycaster() != null)
        {
            getGraphicRaycaster().enabled = false;
        }
    }
    /// <summary>
    /// Cached after the first successful lookup; a null result is looked up again on the next call.
    /// </summary>
    private GraphicRaycaster graphicRaycaster = null;
    private GraphicRaycaster getGraphicRaycaster()
    {
        if (graphicRaycaster == null)
        {
            Transform root = getUIRoot();
            if (root != null)
            {
                graphicRaycaster = root.GetComponent<GraphicRaycaster>();
            }
        }
        return graphicRaycaster;
    }
    #endregion

    #region 进入游戏后 隐藏UI

    /// <summary>
    /// 进入游戏后 隐藏UI
    /// </summary>
    public void hideUIWhenEnterGame()
    {
        Transform baseRoot = getBaseUIRoot();
        // Unity's bool conversion treats a missing or destroyed object as false; the cover layer
        // is left active.
        if (baseRoot)
        {
            baseRoot.gameObject.SetActive(false);
        }
        Transform mainRoot = getMainUIRoot();
        if (mainRoot)
        {
            mainRoot.gameObject.SetActive(false);
        }
        Transform tipRoot = getTipUIRoot();
        if (tipRoot)
        {
            tipRoot.gameObject.SetActive(false);
        }
    }
    #endregion

    #region 清空所有提示
    /// <summary>
    /// 切角色的时候
    /// </summary>
    public void clearTip()
    {
        foreach (var item in curTipItemList)
        {
            item.hide();
        }
        // After both collections are emptied, earlier items are no longer reused and later tips
        // load fresh ones.
        curTipItemList.Clear();
        cacheTipItemQueue.Clear();
    }
    #endregion

    #region note
    /// <summary>
    /// Hidden TipItem objects waiting for reuse; filled by hideEvent and drained by showTip.
    /// </summary>
    private Queue<TipItem> cacheTipItemQueue = new Queue<TipItem>();
    /// <summary>
    /// TipItem objects currently shown; each one is accelerated when a newer tip arrives.
    /// </summary>
    private List<TipItem> curTipItemList = new List<TipItem>();
    #endregion
}
