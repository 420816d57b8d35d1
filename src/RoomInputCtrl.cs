/*
 * Reusable text-input dialog. onInitDataInfo sets the prompt, content type and placeholder, clears
 * the text, and stores an args string with two callbacks. OK or Cancel hides the dialog and then
 * calls the matching callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 通用输入框 (房间号/房间密码); 确定时回调 (args, 输入内容).
/// </summary>
public class RoomInputCtrl : MonoBehaviour
{
    Text descText;
    Text placeholderText;
    InputField inputField;

    string args;
    UnityAction<string, string> callOK;
    UnityAction callCancel;

    void Awake()
    {
        descText = transform.FindChild("img_bg/txt_desc").GetComponent<Text>();
        inputField = transform.FindChild("img_bg/input_field").GetComponent<InputField>();
        placeholderText = transform.FindChild("img_bg/input_field/Placeholder").GetComponent<Text>();
        transform.FindChild("img_bg/bt_ok").GetComponent<Button>().onClick.AddListener(onBtnOK);
        transform.FindChild("img_bg/bt_cancel").GetComponent<Button>().onClick.AddListener(onBtnCancel);
    }

    /// <summary>
    /// The callers pass args back unchanged to callOK, so they can tell which request the input
    /// answers.
    /// </summary>
    public void onInitDataInfo(string desc, InputField.ContentType type, string placeHold, string args, UnityAction<string, string> callOK, UnityAction callCancel)
    {
        descText.text = desc;
        inputField.contentType = type;
        // Clearing the text on each open keeps the previous entry out of the field.
        inputField.text = string.Empty;
        placeholderText.text = placeHold;
        this.args = args;
        this.callOK = callOK;
        this.callCancel = callCancel;
    }

    void onBtnOK()
    {
        // The dialog is hidden before the callback runs. The text is passed untrimmed and may be
        // empty.
        gameObject.SetActive(false);
        if (callOK != null)
        {
            callOK(args, inputField.text);
        }
    }

    void onBtnCancel()
    {
        gameObject.SetActive(false);
        // Either callback may be null, in which case the button only hides the dialog.
        if (callCancel != null)
        {
            callCancel();
        }
    }
}
