/*
 * Copies a Canvas sorting layer onto every Renderer below this object, after an optional delay or
 * when run from the context menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoSortLayer:MonoBehaviour
{
    public float delayTime = 0.0f;

    /// <summary>
    /// Start runs as a coroutine; when delayTime is 0 or less, the update happens in the first
    /// frame with no wait.
    /// </summary>
    private IEnumerator Start()
    {
        if(delayTime > 0.0f)
        {
            yield return new WaitForSeconds(delayTime);
        }

        updateSortLayer();
    }

    [ContextMenu("updateSortLayer")]
    private void updateSortLayer()
    {
        Canvas canvas = GetComponent<Canvas>();

        if ( canvas == null ) {

            // Uses this object's own Canvas first, otherwise the nearest Canvas up the hierarchy;
            // if neither exists, nothing changes.
            canvas = GetComponentInParent<Canvas>();
        }

        if ( canvas == null ) {

            return;
        } 
        // 获取子节点中的所有renderer 节点
        Renderer[] myrenders = GetComponentsInChildren<Renderer>(true);
        // Inactive children are included, and only the sorting layer is copied, not the order
        // within the layer.
        foreach (Renderer _renderer in myrenders)
        {
            _renderer.sortingLayerID = canvas.sortingLayerID;
        }
    }
}
