/*
 * Turns off multi-touch input for the whole application when this component awakes.
 */
using UnityEngine;

public class DisableMultiTouch : MonoBehaviour
{
    void Awake()
    {
        Input.multiTouchEnabled = false;
    }
}
