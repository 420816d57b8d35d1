/*
 * Clears the current render target's colour to black, leaving depth untouched, each time this
 * component is enabled.
 */
using UnityEngine;

public class OpenGLClear : MonoBehaviour {


	void OnEnable ()
    {
        clear();
	}
	
	void clear()
    {
        GL.Clear(false, true, Color.black);
    }
}
