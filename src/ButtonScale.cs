/*
 * While a pointer is held down, the object grows from 1 to scale over duration seconds of real
 * time; on release it shrinks back to 1. Each change runs as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonScale : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{
    Transform trans;                // 变换组件
    public float duration = 0.1f;       // 动作持续时间
    public float scale = 1.05f;

    void Awake()
    {
        trans = transform;

        // With duration 0, the loop in playScale never runs and the final snap sets the end scale
        // at once.
        if(duration < 0.0f)
        {
            duration = 0.0f;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Stops the running animation first so a press and a release don't both drive localScale.
        StopAllCoroutines();
        StartCoroutine(playScale(true));
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StopAllCoroutines();
        StartCoroutine(playScale(false));
    }

    IEnumerator playScale(bool scaleOut)
    {
        float timer = Time.realtimeSinceStartup;
        float timeOffset = 0.0f;
        float scaleOffst = 0;
        while(timeOffset < duration)
        {
            timeOffset = Time.realtimeSinceStartup - timer;

            if ( scaleOut )
            {
                // The scale rises linearly with elapsed time. With scale 1.05 and duration 0.1, at
                // 0.05 s it is 1 + 0.5 × 0.05 = 1.025. A release always runs from scale down to 1.
                scaleOffst = 1.0f + (timeOffset / duration) * (scale - 1.0f);
            }
            else
            {
                scaleOffst = 1.0f + (1.0f - timeOffset / duration) * (scale - 1.0f);
            }

            trans.localScale = Vector3.one * scaleOffst;
            yield return null;
        }

        // The last frame usually passes duration, so the value overshoots; the exact end scale is
        // set here.
        if( false == scaleOut)
        {
            if(scaleOffst != 1.0f)
            {
                trans.localScale = Vector3.one;
            }
        }
        else
        {
            if ( scaleOffst != scale )
            {
                trans.localScale = Vector3.one * scale;
            }
        }
    }
}
