/*
 * Drops an object straight down from its Start position onto the ground below, under a constant
 * gravity of 9.8, and snaps it onto the landing point once the fall distance is covered. The
 * landing point comes from DestroyedObject.getScenePosition, or from a downward raycast onto the
 * terrain layer when that call returns zero or one. If no landing point is found, the object never
 * moves.
 */
using UnityEngine;

public class BulletFreeFallPath:MonoBehaviour
{
    float startFallTime;
    float fallDist=0;
    Vector2 fallBeginPos;
    Vector2 targetPos=Vector2.zero;
    /// <summary>
    /// Starts true, so updatePath does nothing unless init finds a landing point.
    /// </summary>
    bool fallEnd = true;

    void Start()
    {
        init();
    }

    void init()
    {
        targetPos = calFreeFallPos();
        Debug.Log("target pos  " +targetPos);
        // Vector2.zero and Vector2.one both mean "no position" here and in calFreeFallPos.
        if (targetPos == Vector2.zero || targetPos==Vector2.one)
        {
            return;
        }
        fallBeginPos = transform.position;
        startFallTime = Time.time;
        fallEnd = false;
        fallDist = Mathf.Abs(fallBeginPos.y - targetPos.y);
    }

    Vector2 calFreeFallPos()
    {
        Vector2 backupPos = DestroyedObject.getScenePosition(transform.position, 0);
        if (backupPos == Vector2.zero || backupPos == Vector2.one)
        {
            backupPos = Vector2.zero;
            Vector2 rayStart = (Vector2)transform.position + new Vector2(0, -0.5f);
            RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, new Vector2(0, -1), 1000, 1 << LayerMask.NameToLayer("Terrian"));
            // Of all terrain hits with a non-zero touch point, the one with the highest y is kept,
            // so the object lands on the topmost surface below it.
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null||hit.collider.GetComponent<DestroyedObject>()==null)
                {
                    continue;
                }
                DestroyedObject destroyedObject = hit.collider.GetComponent<DestroyedObject>();
                Vector2 pos= destroyedObject.getTouchPoint(hit.point);
                if (pos == Vector2.zero)
                    continue;
                if (backupPos == Vector2.zero || backupPos.y < pos.y)
                {
                    backupPos = pos;
                }
            }
        }
        return backupPos;
    }

    void updatePath()
    {
        if (fallEnd)
            return;
        if (targetPos == Vector2.zero)
            return;

        float currentFallTime = Time.time - startFallTime;
        // The distance fallen from rest is ½·g·t², so a fallDist of 4.9 is reached at t = 1 s.
        float totalFallDist = 0.5f * 9.8f * currentFallTime * currentFallTime;

        if (totalFallDist >= fallDist)
        {
            fallEnd = true;
            // Snapping onto the target keeps the object from passing below the landing point.
            transform.position = targetPos;
            return;
        }
        transform.position = new Vector2(fallBeginPos.x, fallBeginPos.y - totalFallDist);
    }

    void Update()
    {
        updatePath();
    }
}
