/*
 * While a pointer is held down on this object it grows by the scale factor, and on release it
 * returns to the scale it had when Start ran.
 */
using UnityEngine;

public class PushExpend : MonoBehaviour
{
    public float scale = 1.05f;

    // Use this for initialization
    void Start()
    {
        // The scale is captured once, so release restores it even if other code has changed the
        // scale since; (1,1,1) with 1.05 becomes (1.05,1.05,1.05) while pressed.
        Vector3 normalScale = transform.localScale;
        EventTriggerListener.Get(this.gameObject).onDown += delegate(GameObject go)
        {
            this.transform.localScale = normalScale * scale;
        };
        EventTriggerListener.Get(this.gameObject).onUp += delegate(GameObject go)
        {
            this.transform.localScale = normalScale;
        };
    }
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
