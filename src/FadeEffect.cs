/*
 * Fades a CanvasGroup in, holds it, fades it out, then raises onComplete and destroys the
 * GameObject. The hold ends stayTime + fadeTime after Awake, measured in real time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class FadeEffect : MonoBehaviour
{
	public CanvasGroup group;
	private float timer = 0f;
	public float fadeTime = 1f;
	public float stayTime = 3f;

	public event UnityAction onComplete;

	void Awake ()
	{
		if (!group)
		{
			group = gameObject.AddComponent<CanvasGroup>();
		}
		// Alpha starts at 0 so the fade-in starts from invisible, even on a group that was already
		// present.
		group.alpha = 0;
		timer = Time.realtimeSinceStartup;
		faceIn();
	}

	void Complete()
	{
		if (onComplete != null)
		{
			onComplete();
		}
	}


	void faceIn()
	{
		group.DOFade(1,fadeTime).OnComplete(() =>
		{
			StartCoroutine(faceOut());
		});
	}
	
	IEnumerator faceOut()
	{
		float waitTime = stayTime + fadeTime;
		while (Time.realtimeSinceStartup - timer < waitTime)
		{
			yield return new WaitForFixedUpdate();
		}

		// The fade-out is shortened by however long the wait overshot. With fadeTime 1 and
		// stayTime 3, a loop that ends at 4.02 s leaves 0.98 s. If nothing is left, the effect
		// completes at once without a tween.
		float faceOutTime = fadeTime - (Time.realtimeSinceStartup - timer - waitTime);
		if(faceOutTime > 0)
		{
			group.DOFade(0,faceOutTime).OnComplete(() =>
			{
				Complete();		
				Destroy(gameObject);
			});
		}
		else
		{
			Complete();		
			Destroy(gameObject);
		}
	}
}
