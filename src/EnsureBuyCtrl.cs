/*
 * Asks the player to confirm buying a coin pack with diamonds. onUpdateBuyEnsure stores the shop
 * tab and the ResDataBuyTable row, fills in the name, amount, diamond price and icon, and shows
 * the dialog. OK hides the dialog and passes the stored pair to ShopPanelCtrl.onBtnBuyItem. Cancel
 * or a click on the background only hides it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 用钻石购买金币包前的确认; 确定时交给商店购买.
/// </summary>
public class EnsureBuyCtrl : MonoBehaviour
{
    private Text nameText;
    private Text numText;
    private Text priceText;
    private Image iconImage;

    private ShopTabType buyType;
    private int itemID;

    void Awake()
    {
        nameText = TransformUtil.findChild<Text>(transform, "img_bg/txt_name");
        numText = TransformUtil.findChild<Text>(transform, "img_bg/txt_num");
        priceText = TransformUtil.findChild<Text>(transform, "img_bg/txt_price");
        iconImage = TransformUtil.findChild<Image>(transform, "img_bg/img_icon");
        TransformUtil.findChild<Button>(transform, "img_bg/bt_ok").onClick.AddListener(onBtnOK);
        TransformUtil.findChild<Button>(transform, "img_bg/bt_cancel").onClick.AddListener(onBtnCancel);
        // The root Button is the background behind img_bg, so a click outside the dialog also
        // cancels.
        GetComponent<Button>().onClick.AddListener(onBtnCancel);
    }

    //itemID 为 ResDataBuyTable 的 resID
    public void onUpdateBuyEnsure(ShopTabType buyType, int itemID)
    {
        this.buyType = buyType;
        this.itemID = itemID;
        gameObject.SetActive(true);
        // Moving the dialog to the last sibling draws it above the rest of its layer.
        transform.SetAsLastSibling();

        // The cast expects the row for itemID to be a resDataBuyInfo.
        resDataBuyInfo info = (resDataBuyInfo)TableDataManager.instance.getTableData("ResDataBuyTable")[itemID];
        ShopPanelCtrl shop = UIManager.instance.getPanelInBase<ShopPanelCtrl>();
        nameText.text = info.name;
        // The amount goes through the shop's price formatting with PriceType_none, so it uses the
        // same number style as prices but no currency.
        numText.text = shop.getPriceText(info.getNum, PriceType.PriceType_none);
        priceText.text = shop.getPriceText(info.price, PriceType.PriceType_diamond);
        // The icon loads through a callback, so it can appear after the texts.
        ResourceHelper.instance.getResIcon(info.icon, (Sprite sp) =>
        {
            iconImage.sprite = sp;
        });
    }

    void onBtnOK()
    {
        gameObject.SetActive(false);
        // This uses whatever buyType and itemID the last onUpdateBuyEnsure stored.
        UIManager.instance.getPanelInBase<ShopPanelCtrl>().onBtnBuyItem(buyType, itemID);
    }

    void onBtnCancel()
    {
        gameObject.SetActive(false);
    }
}
