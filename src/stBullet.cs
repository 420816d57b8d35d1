/*
 * Pairs a bullet GameObject with a start time and a flown-out flag.
 */
using UnityEngine;

public struct stBullet
{
    public GameObject obj;
    public float startTime;
    public bool hasFlyOut;
}
