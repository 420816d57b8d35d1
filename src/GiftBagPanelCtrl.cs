/*
 * Redeems a gift code. OK trims the input and sends it to the server as "getGiftBag"; an empty
 * code sends nothing. The panel destroys itself when the "onGiftBagRes" reply arrives or when
 * close is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 礼包码兑换: 输入礼包码发给服务器, 成功时 (onGiftBagRes) 关闭.
/// </summary>
public class GiftBagPanelCtrl : MonoBehaviour
{
    private InputField codeInput;

    void Awake()
    {
        codeInput = TransformUtil.findChild<InputField>(transform, "img_bg/input_code");
        TransformUtil.findChild<Button>(transform, "img_bg/bt_ok").onClick.AddListener(onBtnOK);
        TransformUtil.findChild<Button>(transform, "img_bg/bt_close").onClick.AddListener(onBtnClose);
        // The reply handler is found by name. OnDestroy deregisters it, so a destroyed panel no
        // longer receives replies.
        KBEngine.Event.registerOut("onGiftBagRes", this, "onGiftBagRes");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void onBtnOK()
    {
        string code = codeInput.text.Trim();
        if (string.IsNullOrEmpty(code))
        {
            return;
        }
        KBEngine.Event.fireIn("getGiftBag", code);
    }

    void onBtnClose()
    {
        Destroy(gameObject);
    }

    public void onGiftBagRes(string giftName, int diamond, int gold)
    {
        Destroy(gameObject);
    }
}
