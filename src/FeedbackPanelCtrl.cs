/*
 * Drives a feedback panel that is hidden rather than destroyed. Awake finds its children, wires
 * the close actions, the send button and a social-link button, and registers for the
 * onFeedbackSuccess server callback, which OnDestroy deregisters. While the panel is enabled, the
 * main panel's AI guide tip is cancelled; it is scheduled again when the panel is disabled.
 * Sending passes both the email and the content through ChatManager.replaceDirty before firing
 * sendFeedback into KBEngine.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackPanelCtrl : MonoBehaviour
{
    private const string facebookURL = "https://www.facebook.com/sample-game-page/";
    private const string weiboURL = "samplegame";

    private GameObject maskBackground;
    private Button closeBtn;
    private InputField emailInput;
    private InputField contentInput;
    private Button sendBtn;
    private Button facebookBtn;
    private Text msgText;
    private MainPanelCtrl mainPanel;

    void Awake()
    {
        maskBackground = transform.FindChild("MaskBackground").gameObject;
        // Clicking the mask behind the dialog closes it, the same as the close button.
        EventTriggerListener.Get(maskBackground).onClick += delegate (GameObject go)
        {
            close();
        };

        closeBtn = TransformUtil.findChild<Button>(transform,"CloseBtn");
        closeBtn.onClick.AddListener(close);
        emailInput = TransformUtil.findChild<InputField>(transform,"EmailInputField");

        Transform trans = transform.FindChild("Scroll View");
        // The listener is attached before contentInput is assigned. This works because the
        // delegate reads the field only when clicked, which is after Awake has finished.
        EventTriggerListener.Get(trans.gameObject).onClick += delegate(GameObject gameO)
        {
            contentInput.ActivateInputField();
        };
        contentInput = TransformUtil.findChild<InputField>(trans,"Viewport/ContentInputField");
        msgText = TransformUtil.findChild<Text>(transform, "txt_QQ");
        msgText.text = PlayerInfoMgr.Instance.msgInfo;
        sendBtn = TransformUtil.findChild<Button>(transform,"SendBtn");
        sendBtn.onClick.AddListener(delegate()
            {
                string _content = contentInput.text;
                // Only empty content is rejected; an empty email is still sent.
                if(string.IsNullOrEmpty(_content))
                {
                    MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"),LocalUtil.getText("Common.Tip"), LocalUtil.getText("Feedback.ContentIsNull"), null, null);
                    return ;
                }
                string _email = emailInput.text;
                _content = ChatManager.instance.replaceDirty(_content);
                _email = ChatManager.instance.replaceDirty(_email);
                KBEngine.Event.fireIn("sendFeedback",_email,_content);
                // The success message appears right after firing, without waiting for the server;
                // its confirm callback clears and hides the panel.
                MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Tip"), LocalUtil.getText("Feedback.SeedSuccess"), delegate()
                    {
                        close();
                    }, null);
                }
                );
        
        facebookBtn = TransformUtil.findChild<Button>(transform,"FacebookBtn");
        facebookBtn.onClick.AddListener(delegate(){
            // en_US opens one social page, and every other language opens the other.
            if(GlobalConfig.instance.Language == LanguageType.en_US)
                AppLauncher.LaunchFacebook(facebookURL);
            else
                AppLauncher.LaunchWeibo(weiboURL);
        });
        gameObject.AddComponent<DisableEasytouch>();
        KBEngine.Event.registerOut("onFeedbackSuccess", this, "onFeedbackSuccess");
    }

    void OnEnable()
    {
        // mainPanel is looked up once and cached; if the lookup returns null, it is tried again on
        // the next enable.
        if (mainPanel == null)
        {
            mainPanel = UIManager.instance.getPanelInMain<MainPanelCtrl>();
        }
        if (mainPanel != null)
        {
            mainPanel.cancelShowAIGuideTip();
        }
    }

    void OnDisable() 
    {
        // If the main panel was never found, no tip is rescheduled.
        if (mainPanel != null)
        {
            mainPanel.delayShowAIGuideTip();
            
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void close()
    {
        // Inputs are cleared before hiding so that the next opening starts empty.
        emailInput.text = string.Empty;
        contentInput.text = string.Empty;
        this.gameObject.SetActive(false);
    }

    public void onFeedbackSuccess()
    {
        // Only logs; the user already saw the success message when sending.
        print("onFeedbackSuccess");
    }

}
