/*
 * Runs the create-room dialog: the player picks a low and a high score tier from ResourceHelper's
 * tier list, enters a room name and a password, and sends a createTable request. Start looks up
 * the controls, wires the buttons and calls onInitRoomInfo, which seeds the two tier indices and
 * the name from the player's roomconfig JSON. The +/- handlers move one index, drag the other
 * along so low never exceeds high, clamp both, then refresh the tier icons and button states.
 * onCreateTable turns the indices into score bounds, fires the request, then reloads the hall's
 * room panel and destroys this panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using KBEngine;
using System.Collections.Generic;
using LitJson;

public class CreateRoomPanelCtrl : MonoBehaviour
{
    private Text roomNameTxt;
    private Image imgLow;
    private Image imgHigh;

    private GameObject goLowAdd;
    private GameObject goLowReduce;
    private GameObject goHighAdd;
    private GameObject goHighReduce;

    /// <summary>
    /// Indices into scoreSortData, not score values: the low tier supplies the table's minimum, the
    /// high tier its maximum. checkValidatScore keeps both within 0..Count-1.
    /// </summary>
    private int curScoreLow = 0;
    private int curScoreHigh = 0;
    /// <summary>
    /// Score tiers, each with a lower bound score and an upper bound scoreHigh. Loaded from
    /// ResourceHelper on the first init only.
    /// </summary>
    private List<ScoreDataInfo> scoreSortData = new List<ScoreDataInfo>();

    void Awake()
    {
        gameObject.AddComponent<DisableEasytouch>();
    }

	void Start ()
    {
        roomNameTxt = transform.Find("bg_notice/room_name/Text").GetComponent<Text>();
        imgLow = transform.Find("bg_notice/img_scorelow").GetComponent<Image>();
        imgHigh = transform.Find("bg_notice/img_scorehigh").GetComponent<Image>();

        transform.Find("bg_notice/bt_create").GetComponent<Button>().onClick.AddListener(onCreateTable);
        transform.Find("bg_notice/bt_close").GetComponent<Button>().onClick.AddListener(onClose);
        // A click on the panel root, outside the notice, closes the dialog just as bt_close does.
        transform.GetComponent<Button>().onClick.AddListener(onClose);

        goLowAdd = transform.Find("bg_notice/bt_lowadd").gameObject;
        goLowReduce = transform.Find("bg_notice/bt_lowreduce").gameObject;
        goHighAdd = transform.Find("bg_notice/bt_highadd").gameObject;
        goHighReduce = transform.Find("bg_notice/bt_highreduce").gameObject;

        goLowAdd.transform.GetComponent<Button>().onClick.AddListener(() => { onChangeScoreLow(1); });
        goLowReduce.transform.GetComponent<Button>().onClick.AddListener(() => { onChangeScoreLow(0); });
        goHighAdd.transform.GetComponent<Button>().onClick.AddListener(() => { onChangeScoreHigh(1); });
        goHighReduce.transform.GetComponent<Button>().onClick.AddListener(() => { onChangeScoreHigh(0); });

        onInitRoomInfo();
	}

    public void onInitRoomInfo()
    {
        initScoreInfo();
        // imgLow is only set in Start, so a call made before Start updates the indices and the
        // name but leaves the icons and buttons to Start's own call.
        if (imgLow != null)
        {
            checkValidatScore();
            updateLowImage();
            updateHighImage();
            checkBtnActive();
        }
    }

    private void initScoreInfo()
    {
        if (scoreSortData.Count == 0)
        {
            scoreSortData = ResourceHelper.instance.getScoreData();
        }

        string roomConfig = (string)KBEngineApp.app.player().getDefinedProperty("roomconfig");
        JsonData jsonData = JsonMapper.ToObject(roomConfig);
        // Checked on the raw JSON text, so a config without the key is never indexed.
        bool hasRoomName = roomConfig.Contains("roomname");
        string roomName = string.Empty;
        if (hasRoomName)
        {
            roomName = (string)jsonData["roomname"];
        }
        string roomWord = LocalUtil.getText("Room.Room", string.Empty);
        // An empty name, or one equal to the bare localized room word, becomes the player's name
        // followed by that word.
        if (roomName.Length == 0 || roomWord.Equals(roomName))
        {
            roomName = KBEngineApp.app.player().getDefinedProperty("name").ToString() + roomWord;
        }
        if (transform != null)
        {
            transform.Find("bg_notice/room_name").GetComponent<InputField>().text = roomName;
        }
        int scoreLow = (int)jsonData["minpoint"];
        int scoreHigh = (int)jsonData["maxpoint"];
        
        curScoreLow = 0;
        // Maps each bound to the tier whose range contains it. There is no break, so if tiers
        // overlap the last match wins; a bound inside no tier leaves curScoreLow at 0 and
        // curScoreHigh at its earlier value. Example: with tiers 0-99, 100-499 and 500-999, a
        // minpoint of 150 gives index 1.
        for (int i = 0; i < scoreSortData.Count; ++i)
        {
            if (scoreSortData[i].score <= scoreLow && scoreLow <= scoreSortData[i].scoreHigh)
            {
                curScoreLow = i;
            }
            if (scoreSortData[i].score <= scoreHigh && scoreHigh <= scoreSortData[i].scoreHigh)
            {
                curScoreHigh = i;
            }
        }
        // A maxpoint of 0 selects the top tier, which is index 2 for the three tiers above.
        if (scoreHigh == 0)
        {
            curScoreHigh = scoreSortData.Count - 1;
        }
    }

    private void onCreateTable()
    {
        checkValidatScore();
        int tbScoreLow = 0;
        int tbScoreHigh = 0;
        if (curScoreLow < 0)
        {
            curScoreLow = 0;
        }
        if (curScoreHigh < 0)
        {
            curScoreHigh = 0;
        }
        // Low uses the lower bound of its tier and high uses the upper bound of its tier. Example:
        // indices 1 and 2 over the tiers above send 100 and 999.
        if (curScoreLow < scoreSortData.Count)
        {
            tbScoreLow = scoreSortData[curScoreLow].score;
        }
        if (curScoreHigh < scoreSortData.Count)
        {
            tbScoreHigh = scoreSortData[curScoreHigh].scoreHigh;
        }
        // A tier with an upper bound of 0 falls back to the last tier's bound, and then to a fixed
        // 99999.
        if (tbScoreHigh == 0)
        {
            tbScoreHigh = scoreSortData[scoreSortData.Count - 1].scoreHigh;
        }
        if (tbScoreHigh == 0)
        {
            tbScoreHigh = 99999;
        }
        string tbPwd = transform.Find("bg_notice/input_pwd").GetComponent<InputField>().text;
        string tbName = transform.Find("bg_notice/room_name").GetComponent<InputField>().text.Trim();
        string roomWord = LocalUtil.getText("Room.Room", string.Empty);
        if (tbName.Length == 0 || roomWord.Equals(tbName))
        {
            tbName = KBEngineApp.app.player().getDefinedProperty("name").ToString() + roomWord;
        }
        // On rejection the inputs are kept, so the player can edit the name and retry.
        if (ChatManager.instance.checkHasDirty(tbName))
        {
            MsgboxManager.instance.
                setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Common.Alert"),
                LocalUtil.getText("Common.InputInvalidChar"));
            return ;
        }
        
        KBEngine.Event.fireIn("createTable", tbName, ((uint)tbScoreLow), ((uint)tbScoreHigh), tbPwd);

        // Inputs are cleared only after the request has been fired.
        transform.Find("bg_notice/room_name").GetComponent<InputField>().text = string.Empty;
        transform.Find("bg_notice/input_pwd").GetComponent<InputField>().text = string.Empty;
        StartCoroutine(afterCreate());
    }

    IEnumerator afterCreate()
    {
        // The hall panel is refreshed after a brief wait, and only if it is active; then this
        // panel is destroyed.
        yield return new WaitForSeconds(0.01f);
        HallPanelCtrl hallPanelCtrl = UIManager.instance.getPanelInBase<HallPanelCtrl>();
        if (hallPanelCtrl != null && hallPanelCtrl.gameObject.activeInHierarchy)
        {
            hallPanelCtrl.loadRoomPanel();
        }
        Destroy(gameObject);
    }

    private void onClose()
    {
        // Only hides the panel, so indices and inputs survive; call onInitRoomInfo to reseed them
        // from the config.
        gameObject.SetActive(false);
    }

    //-- 低分增加减少
    public void onChangeScoreLow(uint addFlag)
    {
        if (scoreSortData.Count == 0)
        {
            return;
        }
        // Any nonzero flag steps up and zero steps down. The high index is then pushed up to match
        // before clamping. Example: low 2, high 2, add gives 3 and 3.
        curScoreLow += addFlag > 0 ? 1 : -1;
        checkHighScore();
        checkValidatScore();
        updateLowImage();

        checkBtnActive();
    }

    public void onChangeScoreHigh(int addFlag)
    {
        if (scoreSortData.Count == 0)
        {
            return;
        }
        // Lowering high pulls low down with it through checkLowScore, so the range never inverts.
        curScoreHigh += addFlag > 0 ? 1 : -1;
        checkLowScore();
        checkValidatScore();
        updateHighImage();

        checkBtnActive();
    }

    //-- 更新低分icon
    private void updateLowImage()
    {
        checkValidatScore();
        // Both icons are keyed by the lower bound of their tier. The index is clamped first, so it
        // is in range whenever the list is non-empty.
        ResourceHelper.instance.getScoreIcon(scoreSortData[curScoreLow].score, (Sprite sp) =>
        {
            imgLow.sprite = sp;
        });
    }

    private void updateHighImage()
    {
        checkValidatScore();
        ResourceHelper.instance.getScoreIcon(scoreSortData[curScoreHigh].score, (Sprite sp) =>
        {
            imgHigh.sprite = sp;
        });
    }

    private void checkLowScore()
    {
        if (curScoreLow > curScoreHigh)
        {
            curScoreLow = curScoreHigh;
            updateLowImage();
        }
    }

    private void checkHighScore()
    {
        // Uses >= so that equal indices also refresh the high icon after low moves up.
        if (curScoreLow >= curScoreHigh)
        {
            curScoreHigh = curScoreLow;
            updateHighImage();
        }
    }

    private void checkBtnActive()
    {
        // goLowAdd is set in Start; before that there are no buttons to update.
        if (null == goLowAdd)
        {
            return;
        }
        // Each add button is enabled below the last index and each reduce button above 0.
        goLowAdd.GetComponent<Button>().interactable = curScoreLow < scoreSortData.Count - 1;
        goLowReduce.GetComponent<Button>().interactable = curScoreLow > 0;
        goHighAdd.GetComponent<Button>().interactable = curScoreHigh < scoreSortData.Count - 1;
        goHighReduce.GetComponent<Button>().interactable = curScoreHigh > 0;
    }

    private void checkValidatScore()
    {
        // Upper clamp first, then lower: with an empty list both indices end up at 0.
        if (curScoreLow >= scoreSortData.Count)
        {
            curScoreLow = scoreSortData.Count - 1;
        }
        if (curScoreLow < 0)
        {
            curScoreLow = 0;
        }
        if (curScoreHigh >= scoreSortData.Count)
        {
            curScoreHigh = scoreSortData.Count - 1;
        }
        if (curScoreHigh < 0)
        {
            curScoreHigh = 0;
        }
    }
}
