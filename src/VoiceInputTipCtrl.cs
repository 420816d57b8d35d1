/*
 * Shows a recording tip whose slider fills from 0 to 1 over Voice.maxTime seconds. The tip hides
 * itself as soon as no touch remains on screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

	public class VoiceInputTipCtrl : MonoBehaviour
	{
		Slider slider;

		void Awake()
		{
			slider = transform.findChild<Slider>("slider", false);
		}

		void OnDestroy()
		{
			KBEngine.Event.deregisterOut(this);
		}

		IEnumerator recording()
		{
			float timer = 0;
			float maxTime = Voice.maxTime;
			while (timer <= maxTime)
			{
				if (Input.touchCount == 0)
				{
					hide();
					yield break;
				}

				slider.value = timer / maxTime;
				timer += Time.deltaTime;
				yield return null;
			}
		}

        public void show()
		{
			slider.value = 0;
			gameObject.SetActive(true);
			// Stopping first makes a repeated show restart the fill instead of running two timers
			// side by side.
			StopAllCoroutines();
			StartCoroutine(recording());
            transform.SetAsLastSibling();
		}

		public void hide()
		{
			gameObject.SetActive(false);
		}
	}
