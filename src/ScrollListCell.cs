/*
 * Holds a cell's index and GameObject; setting the node pins its RectTransform pivot and anchors
 * to bottom-left.
 */
using UnityEngine;

public class ScrollListCell
{
    public int idx;
    protected GameObject _node;
    public GameObject node
    {
        get { return _node; }
        set
        {
            _node = value;
            // Adds a RectTransform if absent, so the writes below have one.
            RectTransform rectTransform = _node.GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                rectTransform = _node.AddComponent<RectTransform>();
            }
            // tableView needs tableviewcell's default anchor is left-bottom
            rectTransform.pivot = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.anchorMin = Vector2.zero;
        }
    }

    /// <summary>
    /// Sets idx to the manager's INVALID_INDEX marker.
    /// </summary>
    public void reset() { idx = ScrollListMgr.INVALID_INDEX; }
}
