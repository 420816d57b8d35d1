/*
 * A reusable tip bar shows a text and counts leftTime down each frame by frame time times speed.
 * When the count reaches zero, it deactivates itself and raises hideEvent. Because Update stops
 * while the object is inactive, the countdown only runs between show and hide. show resets both
 * the timer and the speed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 通知提示条: 显示一段文字, 一定时间后隐藏并发出 hideEvent (UIManager 回收复用).
/// </summary>
public class TipItem : MonoBehaviour
{
    public event Action<TipItem> hideEvent;

    const float showTime = 2f;      //显示时长(秒)
    float leftTime;
    float speed = 1f;               //计时倍速, 新提示出现时加快

    public void show(string text, bool isLocalKey, params object[] args)
    {
        GetComponentInChildren<Text>(true).text = isLocalKey ? LocalUtil.getText(text, args) : text;
        leftTime = showTime;
        speed = 1f;
        gameObject.SetActive(true);
    }

    //加快消失
    public void accelerate()
    {
        speed = 3f;
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        // After accelerate the countdown runs three times as fast, e.g. 1.5 s left hides about 0.5
        // s later.
        leftTime -= Time.deltaTime * speed;
        if (leftTime <= 0)
        {
            hide();
            if (hideEvent != null)
            {
                hideEvent(this);
            }
        }
    }
}
