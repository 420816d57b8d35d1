/*
 * Moves a tank smoothly toward positions set through destPosition and plays falls. Update runs
 * either a straight-line step at the player's move speed or a free-fall step that writes
 * Movable.touchPos. onDropBegin and onDropEnd switch between the two modes, and a drop cancels any
 * movement still pending. Setting direction rotates the body child and tells Movable which way the
 * tank faces.
 */
using UnityEngine;
using KBEngine;

public class SmoothMove : MonoBehaviour {

    private Transform body = null;
    private Movable mover;
    private Player player;
    private Vector3 _destPosition = new Vector3();
    private Vector3 moveDirection;
    private float leftMoveTime;

    private bool isDrop = false;
    private float dropBeginTime;
    private Vector3 dropBeginPos = new Vector3();
    private float dropDist;

    public Vector3 destPosition
    {
        get { return _destPosition; }
        set
        {
            _destPosition = value;
            float dist = Vector3.Distance(_destPosition, transform.position);
            // Tiny and large jumps snap at once. For example, a distance of 0.5 teleports, while
            // 0.1 at speed 2 interpolates over 0.05 seconds.
            if (dist <= 0.00001f || dist > 0.2f) //距离过大直接传送
            {
                leftMoveTime = 0f;
                transform.position = _destPosition;
            }
            else
            {
                float speed = player.getMoveSpeed();
                // A speed of 0 would make the duration infinite, so 0.5 is used as the divisor
                // instead.
                speed = speed == 0f ? 0.5f : speed;
                leftMoveTime = dist / speed;
                moveDirection = (_destPosition - transform.position).normalized;
            }
        }
    }

    public Vector3 direction
    {
        get { return body.rotation.eulerAngles; }
        set
        {
            if(body != null)
            {
                body.rotation = Quaternion.Euler(value);
                // A yaw of +180 or -180 means the tank faces backward; every other yaw counts as
                // forward.
                if (Mathf.Abs(value.y) == 180)
                {
                    mover.setForwardDir(false);
                }
                else
                {
                    mover.setForwardDir(true);
                }
            }
        }
    }
    void Awake()
    {
        body = transform.FindChild("body");
        mover = GetComponent<Movable>();
        player = GetComponent<Player>();
    }

	void Start () {
        
	}

    private void moveStep()
    {
        // Exactly 0 means nothing is pending; the setter, the final step and onDropBegin all store
        // exactly 0f.
        if(leftMoveTime == 0f)
        {
            return;
        }
        if(leftMoveTime > Time.deltaTime)
        {
            leftMoveTime -= Time.deltaTime;
            transform.position = transform.position + moveDirection * Time.deltaTime * player.getMoveSpeed();
        }
        else
        {
            leftMoveTime = 0f;
            // This reads the getter, so it lands exactly on the target without running the
            // setter's timing logic again.
            transform.position = destPosition;
        }
    }

    float getAcc()
    {
        return 9.8f;
    }

    private void dropStep()
    {        
        float dropTime = Time.time - dropBeginTime;
        // Free fall from rest, h = 0.5·g·t². For example, at t = 0.5 s the drop is 0.5·9.8·0.25 =
        // 1.225, clamped to dropDist.
        float dropHeight = 0.5f * getAcc() * dropTime * dropTime;
        if(dropHeight >= dropDist)
        {
            dropHeight = dropDist;
        }
        Vector3 endPos = dropBeginPos;
        endPos.y -= dropHeight;
        mover.touchPos = endPos;
    }

    void Update () {
        if(isDrop)
        {
            dropStep();
        }
        else
        {
            moveStep();
        }
    }

    public void onDropBegin(Vector3 pos, float dist)
    {
        // A drop that is already running is not restarted, so its start time and origin stay as
        // they were.
        if(isDrop)
        {
            return;
        }
        isDrop = true;
        leftMoveTime = 0f;

        dropBeginTime = Time.time;
        mover.touchPos = pos;
        dropBeginPos = pos;
        dropDist = dist;
    }

    public void onDropEnd(Vector3 pos, float dist)
    {
        isDrop = false;
        mover.touchPos = pos;
        // Ending the drop notifies the player, which is where the end of movement is handled.
        mover.player.OnEndMove();
    }
}
