/*
 * Shows the gift name, diamonds and gold that PlayerInfoMgr holds when the panel starts. A click
 * anywhere on the panel destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 礼包领取成功: 显示 PlayerInfoMgr 记下的礼包名, 钻石和金币; 点击关闭.
/// </summary>
public class GiftBagSuccessPanelCtrl : MonoBehaviour
{
    /// <summary>
    /// The values are read once in Start, so PlayerInfoMgr must hold them before the panel's first
    /// frame.
    /// </summary>
    void Start()
    {
        PlayerInfoMgr info = PlayerInfoMgr.Instance;
        TransformUtil.findChild<Text>(transform, "img_bg/txt_name").text = info.giftName;
        TransformUtil.findChild<Text>(transform, "img_bg/txt_diamond").text = info.giftDiamond.ToString();
        TransformUtil.findChild<Text>(transform, "img_bg/txt_gold").text = info.giftGold.ToString();
        GetComponent<Button>().onClick.AddListener(onBtnClose);
    }

    void onBtnClose()
    {
        Destroy(gameObject);
    }
}
