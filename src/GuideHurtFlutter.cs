using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 新手引导中的伤害飘字, 向远离攻击者的一侧飘起, 由 AutoDestroy 销毁.
/// </summary>
public class GuideHurtFlutter : MonoBehaviour
{
    //attacker: 攻击者, suffer: 受伤者
    public void showFlutter(int hp, Transform attacker, Transform suffer)
    {
        TransformUtil.findChild<Text>(transform, "txt_hurt").text = "<color=#FF4A4AFF>-" + hp + "</color>";
        float dir = Mathf.Sign(suffer.position.x - attacker.position.x);
        transform.DOLocalMove(transform.localPosition + new Vector3(dir * 0.5f, 1f, 0f), 1f);
    }
}
