using UnityEngine;
using UnityEngine.UI;

public class MainBtnTipCtrl : MonoBehaviour {
    
    void Start()
    {
        transform.GetComponent<Button>().onClick.AddListener(onBtnClose);
    }

    public void setTipsType(int iType, string args, float posX)
    {
        string text = string.Empty;
        switch (iType)
        {
            case 0:
                text = "Main.Score";
                break;
            case 1:
                if (!string.IsNullOrEmpty(args) && args== "1")
                    text = "Main.BoxFull";
                else
                    text = "Main.Box";
                break;
            case 2:
                text = "Main.Gold";
                break;
            case 3:
                text = "Main.Diamond";
                break;
            default:
                text = "Main.LV";
                break;
        }
        Transform trans = transform.FindChild("img_bg");
        trans.localPosition = new Vector2(posX, trans.localPosition.y);
        transform.FindChild("img_bg/Text").GetComponent<Text>().text = LocalUtil.getText(text);
    }

    public void onBtnClose()
    {
        GameObject.Destroy(gameObject);
    }
}
