/*
 * Drives a reusable message box: setMsgboxInfo fills the title, the text and one or two buttons,
 * then shows the panel. A button click runs the matching callback and then hides the panel.
 * setItemIcon, called before setMsgboxInfo, puts a diamond or gold icon beside the confirm label
 * for that one showing. setTimeCountDown, called after setMsgboxInfo, counts down in the title and
 * closes the box when time runs out. Hiding through setPanelActive also stops the countdown and
 * clears its callback and the button icons.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class MsgboxPanelCtrl : MonoBehaviour
{
    Text txtTitle;
    Text txtDesc;
    GameObject btnOK;
    GameObject btnYes;
    GameObject btnCancel;
    GameObject btnClose;

    GameObject imgIconOK;
    GameObject imgIconYes;
    GameObject imgIconCancel;

    UnityEngine.Events.UnityAction onCallbackOK;
    UnityEngine.Events.UnityAction onCallbackYes;
    UnityEngine.Events.UnityAction onCallbackCancel;
    UnityEngine.Events.UnityAction onCallbackCountDown;

    public Sprite spDiamond;
    public Sprite spGold;

    int curIconType = 0;    //0,normal 1 Diamond 2 gold
    Coroutine coroutineCountHandle = null;
    uint timeCountDown = 0;
    string strTitle;

    public MsgboxPanelCtrl()
    {
    }

    private void Awake()
    {
        gameObject.AddComponent<DisableEasytouch>();
        AutoSortLayer sortLayer = GetComponent<AutoSortLayer>();
        if (sortLayer == null)
        {
            gameObject.AddComponent<AutoSortLayer>();
        }

        // The child paths in initControl are fixed; a missing child throws a
        // NullReferenceException during Awake.
        initControl();
    }

    private void initControl()
    {
        txtTitle = transform.Find("img_bg/txt_title").GetComponent<Text>();
        txtDesc = transform.Find("img_bg/txt_desc").GetComponent<Text>();
        btnOK = transform.Find("img_bg/bt_ok").gameObject;
        btnYes = transform.Find("img_bg/bt_ensure").gameObject;
        btnCancel = transform.Find("img_bg/bt_cancle").gameObject;
        btnClose = transform.Find("img_bg/bt_close").gameObject;
        imgIconOK = transform.Find("img_bg/bt_ok/img_icon").gameObject;
        imgIconYes = transform.Find("img_bg/bt_ensure/img_icon").gameObject;
        imgIconCancel = transform.Find("img_bg/bt_cancle/img_icon").gameObject;

        imgIconOK.SetActive(false);
        imgIconYes.SetActive(false);
        imgIconCancel.SetActive(false);

        btnOK.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnOK();
        });
        btnYes.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnYes();
        });
        btnCancel.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnCancel();
        });
        // The close button, the cancel button and a click on the panel's own background Button all
        // go through onBtnCancel, so each of them runs the cancel callback.
        btnClose.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnCancel();
        });
        gameObject.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            onBtnCancel();
        });
    }

    /// <summary>
    /// Resets the icon sprites and all countdown state whenever the panel hides, so the next
    /// showing starts without them.
    /// </summary>
    void setPanelActive(bool bAct)
    {
        gameObject.SetActive(bAct);
        imgIconOK.GetComponent<Image>().sprite = null;
        imgIconYes.GetComponent<Image>().sprite = null;
        imgIconCancel.GetComponent<Image>().sprite = null;

        closeCountDownCoroutine();
        onCallbackCountDown = null;
        timeCountDown = 0;
    }

    void closeCountDownCoroutine()
    {
        if (coroutineCountHandle != null)
        {
            StopCoroutine(coroutineCountHandle);
            coroutineCountHandle = null;
        }
    }

    public void onBtnOK()
    {
        // The callback runs while the panel is still active, so anything it shows on this same
        // panel is hidden by the setPanelActive call that follows.
        if (onCallbackOK != null)
        {
            onCallbackOK();
        }
        setPanelActive(false);
    }
    public void onBtnYes()
    {
        if (onCallbackYes != null)
        {
            onCallbackYes();
        }
        setPanelActive(false);
    }
    public void onBtnCancel()
    {
        if (onCallbackCancel != null)
        {
            onCallbackCancel();
        }
        // 关闭交互层
		setPanelActive(false);
	}
    /// <summary>
    /// Hides the panel without running any callback; initControl wires no button to it.
    /// </summary>
    public void onBtnClose()
    {
        setPanelActive(false);
    }

    public void setMsgboxInfo(string strBtn, string title, string desc,
        UnityEngine.Events.UnityAction cbEnsure = null, UnityEngine.Events.UnityAction cbCancel = null)
    {
        if (string.IsNullOrEmpty(desc))
        {
            Debug.Log("desc is null");
        }

        txtTitle.text = title;
        txtDesc.text = desc;
        strTitle = title;

        // One label shows the single OK button; two labels split on ':', such as "Yes:No", show
        // the confirm and cancel buttons. Any labels after the second are ignored.
        string[] btnStrs = strBtn.Split(':');
        if (btnStrs.Length == 1)
        {
            btnOK.transform.Find("Text").GetComponent<Text>().text = btnStrs[0];

            btnOK.SetActive(true);
            btnYes.SetActive(false);
            btnCancel.SetActive(false);
            imgIconOK.SetActive(false);
        }
        else
        {
            btnYes.transform.Find("Text").GetComponent<Text>().text = btnStrs[0];
            btnCancel.transform.Find("Text").GetComponent<Text>().text = btnStrs[1];

            btnOK.SetActive(false);
            btnYes.SetActive(true);
            btnCancel.SetActive(true);
            imgIconYes.SetActive(false);
            imgIconCancel.SetActive(false);
        }

        // OK and confirm share cbEnsure, so in either layout the first button runs it.
        onCallbackOK = cbEnsure;
        onCallbackYes = cbEnsure;
        onCallbackCancel = cbCancel;

        // Applies an icon chosen earlier through setItemIcon, then clears that choice.
        updateItemIcon();

        gameObject.transform.SetAsLastSibling();
        gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();

        // A countdown still running from an earlier showing is stopped here, so setTimeCountDown
        // must come after this call.
        closeCountDownCoroutine();
    }

    public void setItemIcon(int iconType = 0)
    {
        // Values other than 1 and 2 are ignored, leaving any earlier choice in place.
        if (iconType <= 0 || iconType > 2)
            return;

        curIconType = iconType;
    }

    //setMsgboxInfo 以后设置
    void updateItemIcon()
    {
        if (curIconType <= 0 || curIconType > 2)
            return;

        Sprite sp = spDiamond;
        if (curIconType == 2)
            sp = spGold;

        // The cancel button never gets an icon; only the OK or confirm button, whichever is
        // active, does.
        if (curIconType > 0 && btnOK.activeSelf)
        {
            Image img = imgIconOK.GetComponent<Image>();
            if (img.sprite == null || img.sprite.name != sp.name)
            {
                img.sprite = sp;
            }
            imgIconOK.SetActive(true);
            // The icon goes right of centre at half the label's preferred width plus the icon
            // width, plus 10. A label 80 wide and an icon 40 wide give x = 70.
            float width = btnOK.transform.Find("Text").GetComponent<Text>().preferredWidth;
            width += imgIconOK.GetComponent<RectTransform>().sizeDelta.x;
            Vector3 pos = imgIconOK.transform.localPosition;
            imgIconOK.transform.localPosition = new Vector3(width * 0.5f + 10, pos.y, pos.z);
        }

        if (curIconType > 0 && btnYes.activeSelf)
        {
            Image img = imgIconYes.GetComponent<Image>();
            if (img.sprite == null || img.sprite.name != sp.name)
            {
                img.sprite = sp;
            }
            imgIconYes.SetActive(true);
            float width = btnYes.transform.Find("Text").GetComponent<Text>().preferredWidth;
            width += imgIconYes.GetComponent<RectTransform>().sizeDelta.x;
            Vector3 pos = imgIconYes.transform.localPosition;
            imgIconYes.transform.localPosition = new Vector3(width * 0.5f + 10, pos.y, pos.z);
        }
        // Reset so the icon applies to one showing only; setItemIcon must be called again for the
        // next one.
        curIconType = 0;
    }

    // try close after pass countDown
    public void setTimeCountDown(uint timeCount, UnityEngine.Events.UnityAction cbFunc = null)
    {
        // timeCount is unsigned, so this only rejects 0.
        if (timeCount <= 0)
            return;
        onCallbackCountDown = cbFunc;

        timeCountDown = timeCount;
        closeCountDownCoroutine();
        coroutineCountHandle = StartCoroutine("updateCountDown");
    }
    private IEnumerator updateCountDown()
    {
        while (txtTitle == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (timeCountDown > 0)
        {
            // The post-decrement shows the value before counting down. Starting from 3, the title
            // reads "title: 3s", then "2s", then "1s", and the box closes about 3 seconds after
            // the start.
            txtTitle.text = string.Format("{0}: {1}s", strTitle, timeCountDown--);
            yield return new WaitForSeconds(1f);
        }
        // When time runs out, only the countdown callback runs; the OK, confirm and cancel
        // callbacks do not.
        if (onCallbackCountDown != null)
        {
            onCallbackCountDown();
        }
        setPanelActive(false);
    }
}
