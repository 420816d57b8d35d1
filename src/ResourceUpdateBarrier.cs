/*
 * Suspends a yielding coroutine for as long as updating stays true.
 */
using UnityEngine;

public class ResourceUpdateBarrier : CustomYieldInstruction
{
    public bool updating;

    public override bool keepWaiting
    {
        get { return updating; }
    }
}
