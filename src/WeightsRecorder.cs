/*
 * Adds one use of prefabName to WeightsMgr each time this component is enabled, if the name is set
 * and the manager exists.
 */
using UnityEngine;

public class WeightsRecorder : MonoBehaviour {

    public string prefabName;

    private void OnEnable()
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            return;
        }
        if (!WeightsMgr.instance)
        {
            return;
        }
        WeightsMgr.instance.recordPrefab(prefabName);
    }
}
