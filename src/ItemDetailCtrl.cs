/*
 * Shows a shop item's name, description and icon from ItemDataTable and brings the panel to the
 * front. Clicking the panel hides it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 商店道具详情; 点击任意处关闭.
/// </summary>
public class ItemDetailCtrl : MonoBehaviour
{
    private Text nameText;
    private Text descText;
    private Image iconImage;

    void Awake()
    {
        nameText = TransformUtil.findChild<Text>(transform, "img_bg/txt_name");
        descText = TransformUtil.findChild<Text>(transform, "img_bg/txt_desc");
        iconImage = TransformUtil.findChild<Image>(transform, "img_bg/icon_props");
        GetComponent<Button>().onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void setCurItem(uint itemID)
    {
        Dictionary<int, object> itemDict = TableDataManager.instance.getTableData("ItemDataTable");
        // If the ID is not in the table, nothing changes, including whether the panel is visible.
        if (!itemDict.ContainsKey((int)itemID))
        {
            return;
        }
        ItemDataInfo info = (ItemDataInfo)itemDict[(int)itemID];
        nameText.text = info.name;
        descText.text = info.desc;
        // The icon arrives through a callback, possibly after the panel is already shown.
        ResourceHelper.instance.getItemIcon(info.strIcon, (Sprite sp) =>
        {
            iconImage.sprite = sp;
        });
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }
}
