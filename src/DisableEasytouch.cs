/*
 * Turns EasyTouch off while this component is enabled and restores it afterwards: OnEnable records
 * the prior state, a coroutine disables input one frame later, and OnDisable or OnDestroy
 * re-enables it only if it was on before.
 */
using UnityEngine;
using System.Collections;

public class DisableEasytouch : MonoBehaviour {
    public bool force = false;
    bool defaultIsEnable = false;

    void OnEnable()
    {
        defaultIsEnable = EasyTouch.GetEnabled();
        StartCoroutine(DisableEasytouchDelay());
    }

    IEnumerator DisableEasytouchDelay()
    {
        yield return null;
        if (defaultIsEnable)
        {
            EasyTouch.SetEnabled(false);
        }
    }

    void LateUpdate()
    {
        if (force)
        {
            if(EasyTouch.GetEnabled())
            {
                EasyTouch.SetEnabled(false);
            }
        }
    }

    void OnDisable()
    {
        EnableEasytouch();
    }

    void OnDestroy()
    {
        EnableEasytouch();
    }

    void EnableEasytouch()
    {
        StopAllCoroutines();
        // Skips restoring when no EasyTouch instance exists anymore.
        if (defaultIsEnable && EasyTouch.instance && EasyTouch.GetEnabled() == false)
        {
            EasyTouch.SetEnabled(true);
        }
    }
}
