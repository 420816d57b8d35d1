using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 受伤/回血飘字 (hit_tip 实例), 由 AutoDestroy 销毁.
/// </summary>
public class HurtFlutter : MonoBehaviour
{
    //sub: 扣血为 true, 回血为 false; critical: 暴击时字放大
    public void showFlutter(bool sub, int hp, bool critical, uint attackID, uint sufferID)
    {
        Text text = TransformUtil.findChild<Text>(transform, "txt_hurt");
        text.text = sub ? "<color=#FF4A4AFF>-" + hp + "</color>" : "<color=#8CFF4AFF>+" + hp + "</color>";
        if (critical)
        {
            transform.localScale *= 1.5f;
        }
        transform.DOLocalMove(transform.localPosition + Vector3.up, 1f);
    }
}
