/*
 * Confirm dialog for removing the room password: the title shows the current password, OK fires
 * cancelEnterPwd, and OK, Cancel or a background click destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class DelRoompwdCtrl : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
        transform.Find("img_bg/bt_ok").GetComponent<Button>().onClick.AddListener(onBtnPwdOK);
        transform.Find("img_bg/bt_cancle").GetComponent<Button>().onClick.AddListener(onBtnPwdCancle);
        transform.GetComponent<Button>().onClick.AddListener(onBtnPwdCancle);
        updatePwdInfo();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnDestroy()
    {
    }

    //-- 更新房间密码信息
    private void updatePwdInfo()
    {
        roomInfoData curRoomData = RoomInfoMgr.Instance.curRoomInfo;
        // A room with no password keeps the default title text.
        if (curRoomData.needPwd == 0)
        {
            return;
        }
        //-- 密码描述的
        transform.Find("img_bg/txt_title").GetComponent<Text>().text = LocalUtil.getText("Room.Password", curRoomData.password);
    }

    public void onBtnPwdOK()
    {
        gameObject.SetActive(false);
        // The panel is hidden before the event fires and is destroyed afterwards.
        KBEngine.Event.fireIn("cancelEnterPwd");
        Destroy(gameObject);
    }

    public void onBtnPwdCancle()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
