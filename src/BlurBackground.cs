using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlurBackground : MonoBehaviour
{
	private MainPanelCtrl mainPanelCtrl = null;

    private void Awake()
    {
        // May still be null if the main panel does not exist yet; OnEnable waits for it.
        mainPanelCtrl = UIManager.instance.getPanelInMain<MainPanelCtrl>();
    }

    private void OnEnable()
    {
		if(mainPanelCtrl == null)
		{
			// Waits for the main panel, then turns the blur on.
			StartCoroutine(enableBlurBackgroundAsync());
			return;
		}
		
        enableBlurBackground(true);
    }

    private IEnumerator enableBlurBackgroundAsync()
    {
		while(mainPanelCtrl == null)
		{
			mainPanelCtrl = UIManager.instance.getPanelInMain<MainPanelCtrl>();
			Debug.Log(gameObject.name + "enableBlurBackgroundAsync while ");
			yield return null;
		}
		
		enableBlurBackground(true);
    }

    void OnDisable()
    {
        StopAllCoroutines();
        enableBlurBackground(false);
    }

    void OnDestroy()
    {
		StopAllCoroutines();
        enableBlurBackground(false);
    }

    void enableBlurBackground(bool isEnable)
    {
		// Without the main panel the blur is silently skipped, both when turning it on and when
		// turning it off.
		if(mainPanelCtrl != null)
		{
			mainPanelCtrl.enableBlurBG(isEnable);
		}
	}
}
