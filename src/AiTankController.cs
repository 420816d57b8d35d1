/*
 * Drives a computer-controlled tank from KBEngine events and, on the non-watching client, decides
 * its shots. Registered handlers filter by playerID, then either press and release the inherited
 * move controls or, for a watcher, play the player's move animation. onAiFire aims the first
 * non-player tank at the first player tank, computes a ballistic launch power with random spread,
 * and sends it as "aiFireNotice". The matching onAiFireNotice plays the fire animation and casts
 * half a second later. FixedUpdate reports position changes back through "refreshPos", and gameEnd
 * latches a flag that blocks later move starts and shots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KBEngine;
using Event = KBEngine.Event;

public class AiTankController : TankController
{
    /// <summary>
    /// Both start at zero, so the first FixedUpdate reports unless the tank sits within 0.1 of the
    /// origin.
    /// </summary>
    private Vector3 lastLocalPos = Vector3.zero;
    private Vector3 lastLocalDir = Vector3.zero;

    private bool moveForward = false;
    private bool isGameEnd = false;
    /// <summary>
    /// Latched only once a Movable is found, so a call made before that component exists is retried
    /// on the next call.
    /// </summary>
    private bool isResetEnterWorldPos = false;

    void Start()
    {
        
    }

    protected override void initEvent()
    {
        base.initEvent();

        // Each name is bound to the public method of the same name on this object; onAiMove and
        // onAiCastSkill are not among them.
        Event.registerOut("onAiMoveStart", this, "onAiMoveStart");
        Event.registerOut("onAiMoveStop", this, "onAiMoveStop");
        Event.registerOut("onAiFire", this, "onAiFire");
        Event.registerOut("onAiRefreshDir", this, "onAiRefreshDir");
        Event.registerOut("onAiFireNotice", this, "onAiFireNotice");
        Event.registerOut("gameEnd", this, "gameEnd");
    }

    void FixedUpdate()
    {
        if (RoomManager.instance.IsWatcher)
        {
            return;
        }

        if (RoomManager.instance.isGuideMode())
        {
            return;
        }

        // Thresholds keep "refreshPos" from firing every physics step: more than 0.1 units of
        // travel, or a direction vector that moved more than 1.0.
        bool moveChanged = false;
        if (Vector3.Distance(lastLocalPos, this.transform.position) > 0.1f)
        {
            moveChanged = true;
        }
        bool rotateChanged = false;
        if (Vector3.Distance(lastLocalDir, smoothMover.direction) > 1.0f)
        {
            rotateChanged = true;
        }

        if (moveChanged || rotateChanged)
        {
            Event.fireIn("refreshPos", new object[] { this.playerID, this.transform.position, smoothMover.direction });
            lastLocalPos = this.transform.position;
            lastLocalDir = smoothMover.direction;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Event.deregisterOut(this);
    }

    public void updateEnterWorldPos()
    {
        if (isResetEnterWorldPos)
        {
            return;
        }

        Movable movable = GetComponent<Movable>();

        if (movable != null)
        {
            movable.delayPutOnGround();
            isResetEnterWorldPos = true;
        }
       
    }

    public override bool isPlayer()
    {
        return false;
    }

    public void onAiMoveStart(Int32 entityID, byte moveforward, Vector3 pos)
    {
        if (entityID != playerID)
        {
            return;
        }

        if (isGameEnd)
        {
            return;
        }

        // Any nonzero byte counts as forward, which maps to the left-key press below and backward
        // to the right-key press.
        if (moveforward == 0)
        {
            moveForward = false;
        }
        else
        {
            moveForward = true;
        }

        if (RoomManager.instance.IsWatcher)
        {
            // Watchers only animate; the local controls and position reporting are left to the
            // non-watching client.
            player.OnBeginMove();
        }
        else
        {
            if (moveForward)
            {
                moveLeftDown();
            }
            else
            {
                moveRightDown();
            }
        }
    }

    public void onAiMoveStop(Int32 entityID)
    {
        if (playerID != entityID)
        {
            return;
        }

        if (RoomManager.instance.IsWatcher)
        {
            player.OnEndMove();
        }
        else
        {
            if (moveForward)
            {
                moveLeftUp();
            }
            else
            {
                moveRightUp();
            }
        }

        // After stopping, the AI tank is turned to face the player so a following shot starts from
        // the right side.
        GameObject aiCaster = getAiCaster();
        GameObject suffer = getSuffer();
        if (aiCaster == null || suffer == null)
        {
            return;
        }
        adjustCasterDir(aiCaster, suffer);
    }

    public void onAiRefreshDir(Int32 entityID, Vector3 dir)
    {
        // Only watchers take the direction pushed from outside; elsewhere FixedUpdate is the
        // source of direction.
        if (!RoomManager.instance.IsWatcher)
        {
            return;
        }

        if (playerID != entityID)
        {
            return;
        }

        if (gameObject == null)
        {
            return;
        }

        smoothMover.direction = dir;
    }

    public void gameEnd(byte win)
    {
        mover.moveState = 0;
        // Checked by move start, fire and cast handlers and again after the fire delay, so a shot
        // queued before the end is dropped.
        isGameEnd = true;
    }

    private GameObject getAiCaster()
    {
        Dictionary<int, TankController> players = RoomManager.instance.players;
        // Returns the first non-player tank in dictionary enumeration; with several AI tanks the
        // choice follows that order.
        foreach (TankController p in players.Values)
        {
            if (!p.isPlayer())
            {
                return p.gameObject;
            }
        }

        return null;
    }

    private GameObject getSuffer()
    {
        Dictionary<int, TankController> players = RoomManager.instance.players;
        foreach (TankController p in players.Values)
        {
            if (p.isPlayer())
            {
                return p.gameObject;
            }
        }

        return null;
    }

    public void onAiFireNotice(Int32 entityID, UInt32 skillID, Vector3 pos, Vector2 dir, float power, UInt32 ssid)
    {
        if (entityID != playerID)
        {
            return;
        }

        if (isGameEnd)
        {
            return;
        }

        Debug.Log(string.Format("onAiFireNotice: {0} {1}", entityID, skillID));
        // The delay lets FireStart play before the projectile appears.
        StartCoroutine(onAiFireReady(skillID, pos, dir, power, ssid));
    }

    private IEnumerator onAiFireReady(UInt32 skillID, Vector3 pos, Vector2 dir, float power, UInt32 ssid)
    {
        player.FireStart();

        yield return new WaitForSeconds(0.5f);

        if (isGameEnd)
        {
            yield break;
        }

        GameObject caster = getAiCaster();
        if (caster == null)
        {
            yield break;
        }

        CastSkill castSkill = caster.GetComponent<CastSkill>();
        if (castSkill != null)
        {
            castSkill.castSkill(skillID, pos, dir, power, ssid);
        }
    }

    public void onAiFire(Int32 entityID, UInt32 skillID, Vector3 pos, Vector3 dir, float power, UInt32 ssid)
    {
        if (isGameEnd)
        {
            return;
        }

        if (RoomManager.instance.IsWatcher)
        {
            return;
        }

        aiCastSkill(skillID);
    }

    private void aiCastSkill(UInt32 skillID)
    {
        GameObject aiCaster = getAiCaster();
        GameObject suffer = getSuffer();

        if (aiCaster == null || suffer == null)
        {
            return;
        }

        // Releases any held move key first, so the aim below is taken from a stationary tank.
        onAiMoveStop(playerID);
        adjustCasterDir(aiCaster, suffer);

        CastSkill aiTankCastSkill = aiCaster.GetComponent<CastSkill>();
        CameraController.instance.setButtonPressed();
        // The 64-bit id is narrowed to its low 32 bits when placed in the event.
        UInt64 ssid = aiTankCastSkill.generateSkillSSID();
        float power = getReleasePower(aiCaster, suffer);
        // Integer Range excludes 100, giving 1 to 99, so the factor below spans 0.657 to 1.343;
        // e.g. 80 gives 1.21. Only the upper end is clamped.
        int floatPercent = UnityEngine.Random.Range(1, 100);
        power = power * (1.0f + (floatPercent - 50) * 0.007f);
        if (power > aiTankCastSkill.maxPower)
        {
            power = aiTankCastSkill.maxPower;
        }
        Event.fireIn("aiFireNotice", new object[] { playerID, skillID, aiTankCastSkill.shootSpot.transform.position, getReleaseDir(aiCaster), power, (UInt32)ssid });
    }

    /// <summary>
    /// Solves x = v·dir.x·t, y = v·dir.y·t + 0.5·g·t² for speed v through the target offset, giving
    /// v² = 0.5·g·dX0² / (dir.x²·dY − dir.x·dir.y·dX0). Example: dir (0.707, 0.707), dX0 = 10, dY =
    /// 0 gives denominator −5, A = 98, power ≈ 9.9.
    /// </summary>
    private float getReleasePower(GameObject caster, GameObject suffer)
    {
        float power = 10.0f;

        CastSkill aiTankCastSkill = caster.GetComponent<CastSkill>();
        Vector2 dir = getReleaseDir(caster);
        Vector2 aiPos = new Vector2(caster.transform.position.x, caster.transform.position.y);
        Vector2 playerPos = new Vector2(suffer.transform.position.x, suffer.transform.position.y);
        float dX0 = playerPos.x - aiPos.x;
        float dY = playerPos.y - aiPos.y;

        float A = 0.5f * getAcc() * dX0 * dX0 / (dir.x * dir.x * dY - dir.x * dir.y * dX0);
        // Negative A means no real speed reaches the target; a NaN from a zero denominator also
        // fails this test. Either way the default 10 is kept.
        if (A >= 0)
        {
            power = Mathf.Sqrt(A);
        }
        return power > aiTankCastSkill.maxPower ? aiTankCastSkill.maxPower : power;
    }

    private float getAcc()
    {
        // Negative because the y axis points up and gravity pulls down; the power formula relies
        // on this sign.
        return -9.8f;
    }

    private void adjustCasterDir(GameObject caster, GameObject suffer)
    {
        Movable mover = caster.GetComponent<Movable>();
        // Equal x counts as left, so the caster then faces forward.
        if (isLeft(caster, suffer))
        {
            if (!mover.isMoveForward())
            {
                mover.setForwardDir(true);
            }
        }
        else
        {
            if (mover.isMoveForward())
            {
                mover.setForwardDir(false);
            }
        }
        // Re-seats the tank after the facing flip.
        mover.delayPutOnGround();
    }

    private Vector2 getReleaseDir(GameObject caster)
    {
        CastSkill castSkill = caster.GetComponent<CastSkill>();
        Movable mover = caster.GetComponent<Movable>();
        // Barrel elevation is body tilt plus gun angle; when facing backward the sign flips so the
        // rotation about z mirrors to the other side.
        float angle = mover.horizonalAngle + castSkill.gunAngle;
        if (!mover.isMoveForward())
        {
            angle = -angle;
        }
        return Quaternion.Euler(0, 0, angle) * mover.moveDir;
    }

    private bool isLeft(GameObject caster, GameObject suffer)
    {
        return caster.transform.position.x <= suffer.transform.position.x;
    }

    public void onAiCastSkill(Int32 entityID, UInt32 skillID, Vector3 pos, Vector2 dir, float power, UInt32 ssid)
    {
        if (playerID != entityID)
        {
            return;
        }

        if (isGameEnd)
        {
            return;
        }

        StartCoroutine(aiCastSkillImp(skillID, pos, dir, power, ssid));
    }

    private IEnumerator aiCastSkillImp(UInt32 skillID, Vector3 pos, Vector2 dir, float power, UInt32 ssid)
    {
        player.FireStart();

        yield return new WaitForSeconds(0.5f);

        // Casts from this tank's own skill component, unlike onAiFireReady which looks up the AI
        // caster.
        tankCastSkill.castSkill(skillID, pos, dir, power, ssid);
    }

    public void onAiMove(Int32 entityID, byte moveforward, float moveTime)
    {
        if (playerID != entityID)
        {
            return;
        }

        if (isGameEnd)
        {
            return;
        }

        bool forward = true;
        if (moveforward == 0)
        {
            forward = false; // backward
        }


        if (RoomManager.instance.IsWatcher)
        {
            player.OnBeginMove();
        }
        else
        {
            if (forward)
            {
                moveLeftDown();
            }
            else
            {
                moveRightDown();
            }
        }

        // A timed move: the release is scheduled here rather than waiting for a stop event.
        StartCoroutine(aiMoveStop(forward, moveTime));
    }

    private IEnumerator aiMoveStop(bool forward, float moveTime)
    {
        yield return new WaitForSeconds(moveTime);

        if (RoomManager.instance.IsWatcher)
        {
            player.OnEndMove();
        }
        else
        {
            if (forward)
            {
                moveLeftUp();
            }
            else
            {
                moveRightUp();
            }

            // Reports the final position right away instead of waiting for FixedUpdate's change
            // threshold.
            Event.fireIn("refreshPos", new object[] { this.playerID, this.transform.position, smoothMover.direction });
        }
    }
}
