/*
 * Hides its own GameObject as soon as the event system reports it was deselected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerSelectCtrl : MonoBehaviour, IDeselectHandler
{

    public void OnDeselect(BaseEventData eventData)
    {
        gameObject.SetActive(false);
    }

}
