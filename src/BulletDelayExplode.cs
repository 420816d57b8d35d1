/*
 * Ends a bullet's skill when it meets terrain. Entering a DestroyedObject stores it and calls
 * terminalSkilll at once, and FixedUpdate then checks the detect points against it, setting stop
 * on the first touch. Fire and wind pillar colliders are ignored. Touching any part of a Player
 * calls touchCollider at the bullet's position.
 */
using UnityEngine;

public class BulletDelayExplode : BulletAction
{

    public BulletDelayExplode()
    { }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        //////子弹火柱使能判断
        if (isFirePillar(other))
            return;
        //////子弹风柱使能判断
        if (isWindPillar(other))
            return;

        DestroyedObject destroyedObject = other.GetComponent<DestroyedObject>();
        if (destroyedObject != null)
        {
            // terminalSkilll runs here on entry, and can run once more from detectTouchObject.
            detectedObject = destroyedObject;
            terminalSkilll();
        }
        else
        {
            Player player = other.GetComponentInParent<Player>();
            if (player == null)
            {
                return;
            }
            touchCollider(transform.position);
        }
    }

    void FixedUpdate()
    {
        detectTouchObject();
    }

    void detectTouchObject()
    {
        // stop is set by the first touching point, so termination from this check happens at most
        // once.
        if (detectedObject == null || stop)
            return;
        foreach (Transform point in detectPoints)
        {
            if (detectedObject.isTouch(point.position))
            {
                stop = true;
                terminalSkilll();
                break;
            }
        }
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }
}
