/*
 * Counts how many UI panels a scene still has to load or refresh, using events that name each
 * finished panel, and reports the finished share to the loading panel. When every task is done, it
 * destroys its own object.
 */
using System.Collections.Generic;
using UnityEngine;

public class InitBase : MonoBehaviour
{
    protected List<string> preLoadPanel = new List<string>();
    protected List<string> updatePanelInfo = new List<string>();

    protected int totalTask = 0;
    protected int completedTask = 0;
    private int backupCompletedTask = 0;

    private LoadingPanelCtrl loadingPanel;

    /// <summary>
    /// Subclasses must fill both lists before this base Awake runs, because the total is fixed
    /// here; with empty lists the object reports full progress and destroys itself at the first
    /// FixedUpdate.
    /// </summary>
    protected virtual void Awake(){
        KBEngine.Event.registerOut("loadUIEnd", this, "loadUIEnd");
        KBEngine.Event.registerOut("updatePanelInfoComplete", this, "updatePanelInfoComplete");
        totalTask += preLoadPanel.Count;
        totalTask += updatePanelInfo.Count;
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    void FixedUpdate(){
		if (!loadingPanel) {
            GameObject go = GameObject.Find("LoadingPanel");
            if(go){
                loadingPanel = go.GetComponent<LoadingPanelCtrl>();
            }
		}

		if (totalTask <= 0) {
			if(loadingPanel){
                loadingPanel.updateProgressForLoadUI(1);
			}
			Destroy(gameObject);
			return;
		}

		// Progress is sent only when the count has changed; with 4 tasks and 1 done, the panel
		// receives 0.25.
		if (backupCompletedTask == completedTask) {
			return;
		}

		if (loadingPanel) {
            loadingPanel.updateProgressForLoadUI((float)completedTask/(float)totalTask);
		}

		backupCompletedTask = completedTask;

		if (completedTask >= totalTask) {
			Destroy(gameObject);
		}
    }


	public void loadUIEnd(string uiName){
        for (int i = 0; i < preLoadPanel.Count; ++i)
        {
            // The match is a case-insensitive substring test, and only the first matching entry is
            // removed, so one event counts once.
            if (uiName.ToLower().Contains(preLoadPanel[i].ToLower()))
            {
				loadUIComplete(uiName);
				completedTask ++;
				preLoadPanel.RemoveAt(i);
                break;
            }
        }
	}

    public void updatePanelInfoComplete(string name){
        if (updatePanelInfo == null || updatePanelInfo.Count == 0)
        {
            return;
        }

        for (int i = 0; i < updatePanelInfo.Count; ++i)
        {
            if (name.ToLower().Contains(updatePanelInfo[i].ToLower()))
            {
				completedTask ++;
                updatePanelInfo.RemoveAt(i);
                break;
            }
        }
    }

    protected virtual void loadUIComplete(string uiName)
    {
    }
}
