/*
 * Finds where a bullet hits terrain and reports the exact hit point. On trigger entry, pillar
 * colliders fire skill states on the caster's tank, suspended bullets are ignored, terrain is
 * stored as detectedObject, and any other collider calls touchCollider. Each FixedUpdate then
 * linecasts from the previous position to catch terrain crossed between steps. It also tests every
 * detect point against the stored terrain, both where the point is now and along the segment it
 * moved since the last step. The point positions are saved after each test, so the next step has
 * segments to check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletImmediateExplode : BulletAction
{
    /// <summary>
    /// Kept parallel to detectPoints; holds each point's position from the previous FixedUpdate.
    /// </summary>
    Vector2[] backupDetectPointPositions;
    int detectPointCount = 0;
    /// <summary>
    /// The bullet's position at the previous physics step, used as the start of the linecast.
    /// </summary>
    Vector3 backupTransPosition;

    ///子弹技能火柱ID
    uint firePllarSkillID = 104020104;
    ///子弹技能风柱ID
    uint windPllarSkillID = 104020104;

    public BulletImmediateExplode()
    { }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        if (detectPoints != null)
        {
            detectPointCount = detectPoints.Count;
            if (detectPointCount > 0)
            {
                backupDetectPointPositions= new Vector2[detectPointCount];
                recordDetectPointPosition();
            }
        }
        backupTransPosition = transform.position;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (invalidCollider(other)||isSelfBullet(other))
        {
            return;
        }

        if (isSuspendCollider(other))
            return;

        //////子弹火柱使能判断
        if (isFirePillar(other))
        {
            tankCastSkill.player.GetComponent<TankController>().skillStateTrigger(firePllarSkillID);
            return;
        }

        //////子弹风柱使能判断
        if (isWindPillar(other))
        {
            // The skill state fires only when the skill's ignoreWindPillar flag is set; either way
            // the bullet does nothing else with the wind pillar.
            if(skillData.ignoreWindPillar)
              tankCastSkill.player.GetComponent<TankController>().skillStateTrigger(windPllarSkillID);
            return;
        }
        touchDestroyedObject(other);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Clears the stored terrain only when the collider being left is that same object.
        if (detectedObject == other.GetComponent<DestroyedObject>())
        {
            detectedObject = null;
        }
    }

    void touchDestroyedObject(Collider2D collider)
    {
        if (!collider)
            return;
        DestroyedObject destroyedObject = collider.GetComponent<DestroyedObject>();
        if (destroyedObject == null)
        {
            // With delayCollider set, touchCollider runs 0.2 s later, at wherever the bullet is at
            // that moment.
            if (skillData.delayCollider)
            {
                StartCoroutine(delayTouchCollider());
            }
            else
            {
                touchCollider(transform.position);
            }
            return;
        }
        detectedObject = destroyedObject;
    }

    bool isSuspendCollider(Collider2D collider)
    {
        BulletAction action = collider.GetComponent<BulletAction>();
        if (action == null)
            return false;
        // A bullet whose skill has a nonzero triggerParam counts as suspended, and this bullet
        // ignores it.
        return action.skillData.triggerParam != 0;
    }

    IEnumerator delayTouchCollider()
    {
        yield return new WaitForSeconds(0.2f);
        touchCollider(transform.position);
    }

    void FixedUpdate()
    {
        // Runs only while no terrain is stored, and catches terrain lying between the previous and
        // current positions.
        if (detectedObject == false)
        {
            RaycastHit2D hit = Physics2D.Linecast(backupTransPosition, transform.position, 1 << LayerMask.NameToLayer("Terrian"));
            if (hit.collider)
            {
                touchDestroyedObject(hit.collider);
            }
        }
        detectTouch();
        backupTransPosition = transform.position;
        recordDetectPointPosition();
    }

    void detectTouch()
    {
        if (detectedObject == null||detectPointCount==0)
        {
            return;
        }

        // Skipped while flyDir equals Vector2.right, the starting value BulletPath gives it.
        if (bulletPath.flyDir == Vector2.right)
            return;
        for (int i = 0; i < detectPointCount; i++)
        {
            Vector3 current = detectPoints[i].position;
            if (detectedObject.isTouch(current))
            {
                // When a point is already inside the terrain, the explode position is worked out
                // from the bullet's centre and flight direction rather than from that point.
                Vector2 touchPosition = detectedObject.calculateExplodePosition(transform.position, bulletPath.flyDir);

                touchSuccess(touchPosition);
                return;
            }

            Vector3 backup = backupDetectPointPositions[i];
            // Otherwise the segment from the point's previous position to its current one is
            // tested; null means it crossed nothing.
            Vector2? touchResult = detectedObject.tryGetTouchPosition(backup, current);
            if (touchResult != null)
            {
                touchSuccess(touchResult.Value);
                return;
            }
        }
    }

    void recordDetectPointPosition()
    {
        if (detectPoints == null || backupDetectPointPositions==null)
            return;
        for (int i = 0; i < detectPointCount; i++)
        {
            backupDetectPointPositions[i] = detectPoints[i].position;
        }
    }

    /// <summary>
    /// Clears the stored terrain, the detect points and their saved positions, so detectTouch and
    /// recordDetectPointPosition do no more work and the hit is reported once.
    /// </summary>
    void touchSuccess(Vector3 touchPosition)
    {
        touchCollider(touchPosition);
        KBEngine.Event.fireOut("bulletAdjustPos", new object[] { touchPosition });
        detectedObject = null;
        detectPoints.Clear();
        detectPointCount = 0;
        backupDetectPointPositions = null;
    }

}
