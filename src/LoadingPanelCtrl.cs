/*
 * Shows a loading bar that survives scene changes and splits its range at a random point, valve:
 * scene loading fills 0..valve and UI loading fills valve..1. A coroutine started on each enable
 * creeps the bar forward between reported updates. Once the bar is full, it waits up to five
 * seconds for the UI load to finish and then hides, and hiding resets all flags.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class LoadingPanelCtrl : MonoBehaviour
{
    Slider slider;
    LocalText tip;
    bool loadSceneComplete;
    bool loadUIComplete;
    /// <summary>
    /// Chosen once in Awake between 0.2 and 0.7; clear keeps it.
    /// </summary>
    float valve;
    bool progressing;

    void Awake()
    {
        slider = transform.findChild<Slider>("Slider");
        tip = transform.findChild<LocalText>("Tip");
        DontDestroyOnLoad(gameObject);
        valve = Random.Range(0.2f, 0.7f);
    }

    void OnEnable()
    {
        StartCoroutine(checkProgress());
    }

    void updateProgress(float value)
    {
        if (slider)
        {
            // The bar only moves forward, so a lower value is ignored.
            if (slider.value >= value)
            {
                return;
            }
            slider.DOKill();
            progressing = true;
            // progressing stays true for the 0.3 s tween, which pauses the creep in checkProgress.
            slider.DOValue(value, 0.3f).OnComplete(()=>{progressing = false;});
        }
    }

    IEnumerator checkProgress()
    {
        if (!slider)
        {
            yield break;
        }
        while (slider.value < 1)
        {
            if (progressing)
            {
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                // Creeps 0.001 per 0.05 s, about 0.02 per second, so an idle bar still reaches 1
                // in roughly 50 s.
                slider.value += 0.001f;
            }
            yield return new WaitForSeconds(0.05f);
        }
        float timer = 0;
        // Checks once per frame for up to 5 s after the bar is full; the panel hides either way.
        while (!loadUIComplete)
        {
            timer += Time.deltaTime;
            if (timer > 5)
            {
                hide();
                yield break;
            }
            yield return null;
            
        }
        hide();
    }

    public void updateProgressForLoadScene(float value)
    {
        value = Mathf.Clamp01(value);
        if (value == 1 && !loadSceneComplete)
        {
            loadSceneComplete = true;
        }
        // Example: valve 0.4 and scene progress 0.5 move the bar to 0.2.
        updateProgress(value * valve);
    }

    public void updateProgressForLoadUI(float value)
    {
        // UI reports that arrive before the scene has finished are dropped. Example: valve 0.4 and
        // UI progress 0.5 give 0.5 * 0.6 + 0.4 = 0.7.
        if (!loadSceneComplete)
        {
            return;
        }
        value = Mathf.Clamp01(value);
        if (value == 1)
        {
            loadUIComplete = true;
        }
        updateProgress(value * (1 - valve) + valve);
    }

    public void updateTip(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        if (!tip)
        {
            return;
        }
        tip.updateTextByKey(key);
    }

    public void show()
    {
        gameObject.SetActive(true);
    }

    public void hide()
    {
        gameObject.SetActive(false);
        clear();
    }

    public void clear()
    {
        if (slider)
        {
            slider.value = 0;
        }
        loadSceneComplete = false;
        progressing = false;
        loadUIComplete = false;
    }

}
