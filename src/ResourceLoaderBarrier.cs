/*
 * Suspends a yielding coroutine until the public count is exactly zero.
 */
using UnityEngine;

public class ResourceLoaderBarrier : CustomYieldInstruction
{
    //wait request count
    public int count;

    public override bool keepWaiting 
    {
        get { return count != 0; }
    }
}
