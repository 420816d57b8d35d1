/*
 * Shows a short tip bubble for a main-screen button: setTipsType picks a localized text by tip
 * type and moves the bubble horizontally, and a click on the tip's own Button destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using TDTank;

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
            case (int)Main_Btn_Tip_Type.ShowScore:
                text = "Main.Score";
                break;
            case (int)Main_Btn_Tip_Type.ShowStarBox:
                // args "1" selects the full-box text instead of the plain box text.
                if (!string.IsNullOrEmpty(args) && args== "1")
                    text = "Main.BoxFull";
                else
                    text = "Main.Box";
                break;
            case (int)Main_Btn_Tip_Type.ShowMoney:
                text = "Main.Gold";
                break;
            case (int)Main_Btn_Tip_Type.ShowDiamond:
                text = "Main.Diamond";
                break;
            // Any other type shows the level text.
            default:
                text = "Main.LV";
                break;
        }
        Transform trans = transform.FindChild("img_bg");
        // Only x changes; the bubble keeps its y.
        trans.localPosition = new Vector2(posX, trans.localPosition.y);
        transform.FindChild("img_bg/Text").GetComponent<Text>().text = LocalUtil.getText(text);
    }

    public void onBtnClose()
    {
        GameObject.Destroy(gameObject);
    }
}
