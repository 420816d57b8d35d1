/*
 * Drives the turn UI during a match from KBEngine events. It shows a two-second banner for your
 * own, a teammate's or an enemy's turn. On the local player's own turn it runs a countdown that
 * fires "nextTurn" when it runs out. On a balance result it hides the turn UI and shows a victory
 * or defeat banner with music, then opens the BalancePanel that Start loads. countDownCorotine
 * holds the running countdown so that turnEnd, powerButtonPressed or a result can cancel it, and
 * showRound blocks further turn UI once a result has arrived.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using KBEngine;
using Event = KBEngine.Event;

public class RoundPanelCtrl : MonoBehaviour
{
    private GameObject myselfTurnTip;
    private GameObject mateTurnTip;
    private GameObject enemyTurnTip;
    private GameObject turnEndSucceed;
    private GameObject turnEndFailed;
    private GameObject balanceObj;
    private Text countDownText;
    private Coroutine countDownCorotine;

    /// <summary>
    /// Set back to true at each turn start of the local player and cleared by powerButtonPressed.
    /// </summary>
    private bool showCountDown = true;

    /// <summary>
    /// Set to false once a balance result arrives and never set back, so later turn events show no
    /// banner and start no countdown.
    /// </summary>
    private bool showRound = true;

    void Awake()
    {
        myselfTurnTip = transform.Find("turn_begin/myself").gameObject;
        mateTurnTip = transform.Find("turn_begin/mate").gameObject;
        enemyTurnTip = transform.Find("turn_begin/enemy").gameObject;
        turnEndSucceed = transform.Find("turn_end_succeed").gameObject;
        turnEndFailed = transform.Find("turn_end_failed").gameObject;
        turnEndSucceed.SetActive(false);
        turnEndFailed.SetActive(false);
        countDownText = transform.Find("txt_countdown").GetComponent<Text>();
        // The third argument names the public method on this object that handles the event, so
        // these handlers must keep their names.
        Event.registerOut("turnStartMoveEnd", this, "turnStartMoveEnd");
        Event.registerOut("turnStart", this, "turnStart");
        Event.registerOut("turnEnd", this, "turnEnd");
        Event.registerOut("powerButtonPressed", this, "powerButtonPressed");

        // A result cached before this panel woke up is handled at once and then cleared so it is
        // not replayed. In that case the onBalanceResult event is never registered.
        if (RoomManager.instance.cacheResult.HasValue)
        {
            BalanceResultInfo tempResult = RoomManager.instance.cacheResult.Value;
            onBalanceResult(tempResult.isWin, tempResult.result);
            RoomManager.instance.cacheResult = null;
        }
        else
        {
            Event.registerOut("onBalanceResult", this, "onBalanceResult");
        }
    }

    void Start()
    {
        // The load finishes asynchronously. balancing waits until balanceObj is set, so a result
        // handled in Awake still reaches the panel.
        ResourceLoader.loadUIResource("Fight/BalancePanel", (GameObject go) =>
        {
            balanceObj = go;
            balanceObj.transform.SetParent(UIManager.instance.getTipUIRoot(), false);
            balanceObj.SetActive(false);
        });
    }

    void OnDestroy()
    {
        Event.deregisterOut(this);
    }

    public void turnStartMoveEnd(int id)
    {
        if (RoomManager.instance.IsWatcher)
        {
            return;
        }
        if (!showRound)
        {
            return;
        }
        StartCoroutine(startTurnTip(id));
    }

    public void turnStart(int id)
    {
        if (RoomManager.instance.IsWatcher)
        {
            return;
        }
        if (!showRound)
        {
            return;
        }
        // Only the local player's own turn gets a countdown. Other players' turns get only the
        // banner from turnStartMoveEnd.
        if (KBEngineApp.app.entity_id == id)
        {
            showCountDown = true;
            countDownCorotine = StartCoroutine(startCountDown());
        }
    }

    IEnumerator startCountDown()
    {
        int leftSecs = RoomManager.instance.turnTime;
        countDownText.gameObject.SetActive(true);
        // Five seconds are taken off the turn time, with 2 used if the result is negative. For
        // example, turnTime 30 gives 25 ticks, turnTime 3 gives -2 and so 2, and turnTime 5 gives
        // 0, so the loop is skipped and nextTurn fires at once.
        leftSecs -= 5;
        if (leftSecs < 0)
        {
            leftSecs = 2;
        }
        for (int i = 0; i < leftSecs; i++)
        {
            if (showCountDown)
            {
                // Shows leftSecs down to 1, one value per second.
                countDownText.text = (leftSecs - i).ToString();
            }
            yield return new WaitForSeconds(1);
        }

        // This point is reached only if the countdown was not stopped. The local player's entity
        // id is then passed with nextTurn.
        countDownText.text = string.Empty;
        Entity mainRole = KBEngineApp.app.player();
        Event.fireIn("nextTurn", mainRole.id, 0f);
    }

    public void turnEnd(int id)
    {
        stopCountDown();
    }

    IEnumerator startTurnTip(int id)
    {
        // getTurnTip returns null when there is no player entity or the id is unknown, and then no
        // banner appears.
        GameObject tip = getTurnTip(id);
        if (tip)
        {
            tip.SetActive(true);
            yield return new WaitForSeconds(2);
            tip.SetActive(false);
        }
    }

    private GameObject getTurnTip(int id)
    {
        Entity mainRole = KBEngineApp.app.player();
        if (mainRole == null)
        {
            return null;
        }
        Entity turnRole;
        if (!KBEngineApp.app.entities.TryGetValue(id, out turnRole))
        {
            return null;
        }

        if (mainRole == turnRole)
        {
            return myselfTurnTip;
        }

        // Both camp properties are unboxed as byte. Equal camps mark the turn owner as a teammate.
        if ((byte)mainRole.getDefinedProperty("camp") == (byte)turnRole.getDefinedProperty("camp"))
        {
            return mateTurnTip;
        }

        return enemyTurnTip;
    }

    public void onBalanceResult(bool isWin, List<object> result)
    {
        showRound = false;
        // The countdown is cancelled before the result banner so that it cannot fire nextTurn
        // afterwards.
        stopCountDown();
        StartCoroutine(balancing(isWin, result));
    }

    IEnumerator balancing(bool isWin, List<object> result)
    {
        if (RoomManager.instance.IsWatcher)
        {
            // Watchers always get the victory banner and music.
            isWin = true;//观战胜利
        }

        myselfTurnTip.SetActive(false);
        mateTurnTip.SetActive(false);
        enemyTurnTip.SetActive(false);
        GameObject resultTip = null;
        if (isWin)
        {
            resultTip = turnEndSucceed;
            AkSoundEngine.PostEvent("Music_Victory", gameObject);
        }
        else
        {
            resultTip = turnEndFailed;
            AkSoundEngine.PostEvent("Music_Defeat", gameObject);
        }
        resultTip.SetActive(true);
        
        yield return new WaitForSeconds(2);
        resultTip.SetActive(false);
        // Polls once per frame until the asynchronous load in Start has set balanceObj.
        while (!balanceObj)
        {
            yield return null;
        }
        
        balanceObj.SetActive(true);
        balanceObj.GetComponent<BalancePanelCtrl>().onBalanceResult(result, false);
    }

    public void powerButtonPressed()
    {
        // Hides the digits and, through stopCountDown, ends the coroutine so this countdown never
        // fires nextTurn.
        showCountDown = false;
        stopCountDown();

    }

    private void stopCountDown()
    {
        // With no countdown running, only the text is cleared and hidden.
        if (countDownCorotine != null)
        {
            StopCoroutine(countDownCorotine);
            countDownCorotine = null;
        }
        countDownText.text = string.Empty;
        countDownText.gameObject.SetActive(false);
    }
}
