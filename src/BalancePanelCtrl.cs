/*
 * Shows the end-of-match result table and then leaves the match. onBalanceResult stores the result
 * list, activates the panel and builds one row per player from a prefab, after clearing the old
 * rows. Enabling the panel starts a 25-second timer that calls onClose, and the close button calls
 * it too. onClose fires "exitGame" and starts one coroutine that fires it again, resets the
 * KBEngine app and switches to the login state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using KBEngine;

/// <summary>
/// Inspector sprites choose each row's status icon, score-change arrow and background. infoListObj
/// is the parent that holds all rows.
/// </summary>
public class BalancePanelCtrl : MonoBehaviour {
    public GameObject balanceInfoPerfab = null;
    GameObject infoListObj;
    /// <summary>
    /// One entry per player, each a Dictionary&lt;string, object&gt; with the keys read in
    /// showResult.
    /// </summary>
    List<object> result;

    public Sprite statusWin;
    public Sprite statusLost;
    public Sprite statusGaming;

    public Sprite upArraw;
    public Sprite EqualArraw;
    public Sprite downArraw;

    public Sprite bgA;
    public Sprite bgB;
    public Sprite bgSelf;

    /// <summary>
    /// Holds the exit coroutine once started, so further onClose calls do not start a second one.
    /// </summary>
    Coroutine coroutExit;

    void Awake()
    {
        // The panel hides itself at the end of Awake, so it stays hidden until onBalanceResult
        // activates it.
        infoListObj = transform.Find("bg_panel/info_list").gameObject;

        UnityEvent onClick = transform.Find("bt_close").GetComponent<Button>().onClick;
        onClick.AddListener(onClose);
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Closes the panel on its own 25 seconds after each activation, even if the close button
        // is never pressed.
        Invoke("onClose", 25f);
    }
    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        if (IsInvoking("onExitGame"))
        {
            CancelInvoke("onExitGame");
        }
        KBEngine.Event.deregisterOut(this);
    }


    /// <summary>
    /// Activating before building the rows runs OnEnable, so the auto-close timer begins when the
    /// result arrives.
    /// </summary>
    public void onBalanceResult(List<object> result, bool guide = false)
    {       
        this.result = result;
        gameObject.SetActive(true);
        showResult(guide);
    }

    /// <summary>
    /// Rebuilds the list from scratch, so calling it twice does not duplicate rows.
    /// </summary>
    void showResult(bool guide)
    {
        clear();
        int bgIndex = 0;
        foreach (Dictionary<string, object> itemData in result)
        {
            // The row is built while it has no parent, then reparented under the list and its
            // scale reset to 1 at the end.
            GameObject balanceInfo = GameObject.Instantiate(balanceInfoPerfab);
            // The casts require each value to be boxed as exactly int or ulong; any other boxed
            // type throws InvalidCastException.
            int status = (int)itemData["isWin"];
            balanceInfo.transform.Find("img_status").GetComponent<Image>().sprite = getStatusSprite(status);
            TankDataInfo tankData = ResourceHelper.instance.getTankDataInfo((int)itemData["tankID"]);
            Image imgID = balanceInfo.transform.Find("img_tank_id").GetComponent<Image>();
            // The icon arrives through a callback, so the sprite may be set after this method has
            // returned.
            ResourceHelper.instance.getTankIcon(tankData.tankSelectIcon, (Sprite sp) =>
            {
                imgID.sprite = sp;
            });
            
            balanceInfo.transform.Find("txt_name").GetComponent<Text>().text = itemData["name"].ToString();
            int score = (int)itemData["score"];
            balanceInfo.transform.Find("txt_score").GetComponent<Text>().text = score.ToString();
            Image imgScore = balanceInfo.transform.Find("img_score").GetComponent<Image>();
            ResourceHelper.instance.getScoreIcon(score, (Sprite sp) =>
            {
                imgScore.sprite = sp;
            });
            
            int deltaScore = (int)itemData["deltaScore"];
            // The arrow shows direction and the text shows magnitude: deltaScore -15 gives the
            // down arrow and "15", and 0 gives the equal arrow and "0".
            Sprite scoreSprite = deltaScore == 0 ? EqualArraw : deltaScore > 0 ? upArraw : downArraw;
            balanceInfo.transform.Find("img_delta_score").GetComponent<Image>().sprite = scoreSprite;
            balanceInfo.transform.Find("txt_delta_score").GetComponent<Text>().text = Mathf.Abs(deltaScore).ToString();
            balanceInfo.transform.Find("txt_delta_exp").GetComponent<Text>().text = "+" + itemData["deltaExp"].ToString();
            balanceInfo.transform.Find("txt_delta_coins").GetComponent<Text>().text = "+" + itemData["deltaCoins"].ToString();
            ulong dbid = (ulong)itemData["dbID"];

            // The button is hidden when the row is the local player, an existing friend, or when
            // guide is true.
            Button addFriendBtn = TransformUtil.findChild<Button>(balanceInfo.transform, "btn_add_friend");
            //自己、已是好友或新手模式则不需要加好友按钮
            if (ChatManager.instance.isFriend(dbid) || ChatManager.instance.isSelf(dbid) || guide)
            {
                addFriendBtn.gameObject.SetActive(false);
            }
            else
            {
                //需要添加
                Debug.Log("显示添加好友按钮： dbid:"+dbid + "  isFriend:" + ChatManager.instance.isFriend(dbid) +"   isSelf:" + ChatManager.instance.isSelf(dbid) + "   guide:" + guide);
                addFriendBtn.onClick.AddListener(() =>
                {
                    // Disabling the button first limits each row to one request, since a disabled
                    // button does not raise onClick again.
                    addFriendBtn.interactable = false;
                    // A dbID of 0 sends no request, but the "ready to send" message box still
                    // appears.
                    if (dbid > 0)
                    {
                        KBEngine.Event.fireIn("addFriend", dbid, (uint)0);
                    }
                    MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Firend.ReadySend"), null, null);
                });
            }

            // The counter is incremented before use, so the first row gets 1 and bgA, the second
            // gets 2 and bgB, and so on; the local player's row always gets bgSelf.
            bgIndex++;
            balanceInfo.transform.Find("bg_balance_info").GetComponent<Image>().sprite = getDBSprite(bgIndex, dbid);
            balanceInfo.transform.SetParent(infoListObj.transform);
            balanceInfo.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    Sprite getStatusSprite(int isWin)
    {
       
        // 1 means a win and -1 a loss. Any other value, such as 0, shows the in-progress sprite.
        if (isWin == 1)
        {
            return statusWin;
        }
        else if (isWin == -1)
        {
            return statusLost;
        }
        else
        {
            return statusGaming;
        }
    }

    void clear()
    {
        while(infoListObj.transform.childCount != 0)
        {
            GameObject child = infoListObj.transform.GetChild(0).gameObject;
            // Detaching before DestroyImmediate lowers childCount on each pass, so the loop ends
            // once the list is empty.
            child.transform.SetParent(null);
            GameObject.DestroyImmediate(child);
        }
    }

    void onClose()
    {
        //新手时上报点击“关闭”
        if (RoomManager.instance.isGuideMode())
        {
            string guide_event = "guide_event_close_balance";

            GuideSectionManager.instance.fireOutGuideEvent(guide_event);
        }
        // "exitGame" fires once right away and once more from the coroutine 3 seconds later.
        KBEngine.Event.fireIn("exitGame");
        if (coroutExit == null)
        {
            coroutExit = StartCoroutine(onDisconnent());
        }
    }

    IEnumerator onDisconnent()
    {
        yield return new WaitForSeconds(3f);
        KBEngine.Event.fireIn("exitGame");
        yield return new WaitForSeconds(2f);
        // After 5 seconds in total the client connection is reset and the game returns to the
        // login state, whatever the server replied.
        KBEngineApp.app.reset();
        GameStateManager.instance.changeState(GameState.Login);
    }

    void onExitGame()
    {
        KBEngine.Event.fireOut("onExitGame", (uint)0);
    }

    /// <summary>
    /// lineNum starts at 1, so odd rows get bgA and even rows get bgB.
    /// </summary>
    Sprite getDBSprite(int lineNum, ulong dbID)
    {
        if (ChatManager.instance.isSelf(dbID))
        {
            return bgSelf;
        }
        else if(lineNum % 2 == 0) {
            return bgB;
        }
        return bgA;
    }
}
