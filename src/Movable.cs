/*
 * Moves a tank along destructible terrain by way of its ground contact point (touchPos), which it
 * samples through DestroyedObject.getScenePosition. Update runs a small state machine: Moving
 * calls moveStep each frame and Droping calls dropStep, which applies constant gravity until the
 * tank lands. Input reaches the machine through the moveState setter. Each successful move costs
 * some of leftMoveDist, which turnStart resets and turnEnd reports as used distance. Start changes
 * and stops of movement and drops are fired as KBEngine events, to local listeners only when the
 * room is in watcher mode.
 */
using UnityEngine;
using System.Collections;

public class Movable : MonoBehaviour {
    #region Fields & Propertys

    [HideInInspector]
    public Vector2 moveDir = Vector2.right;
    /// <summary>
    /// Last computed slope direction, reused when the sample under the tank is a cliff or an
    /// obstacle sentinel.
    /// </summary>
    Vector2 lastRotaDir = Vector2.right;
    [HideInInspector]
    private Player _player;
    private MoveState _moveState;
    private MoveState _beforeDropState;
    private Transform touchProbe;
    private Transform body;

    float startDropTime;
    /// <summary>
    /// Minimum downward step, in world units, that counts as a drop instead of walking downhill.
    /// </summary>
    float cliffHeight = 0.1f;

    /// <summary>
    /// Lazily caches the Player component. Assignments through the setter are ignored.
    /// </summary>
    public Player player
    {
        get
        {
            if (_player != null)
            {
                return _player;
            }
            _player = GetComponent<Player>();
            return _player;
        }
        set
        {
			
        }
    }

    /// <summary>
    /// A positive value faces right and moves, a negative value faces left and moves, and zero
    /// stops.
    /// </summary>
    public int moveState
    {
        set { setMoveState(value);}
    }

    public Vector2 touchPos
    {
        get { return new Vector2(touchProbe.position.x, touchProbe.position.y); }

        // Moves the whole transform so that the touch probe ends up at the given point, keeping
        // the offset that Start measured.
        set
        {
            transform.position = touchRelative + value;
        }
        
        
    }

    #endregion

    #region Unity functions

    void Start()
    {
        KBEngine.Event.registerOut("turnStart", this, "turnStart");
        KBEngine.Event.registerOut("turnEnd", this, "turnEnd");

        touchProbe = transform.FindChild("touch_point");
        // The offset from the probe to the root is measured once, so the touch_point child must
        // not move relative to the root afterwards.
        touchRelative = transform.position - touchProbe.position;

        body = transform.FindChild("body");

        // A y rotation above 90 degrees means the model was placed facing left.
        if (transform.rotation.eulerAngles.y > 90f)
        {
            setForwardDir(false);
        }
        else
        {
            setForwardDir(true);
        }

        delayPutOnGround();

    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    public void delayPutOnGround()
    {
        StartCoroutine(delayPutOnGroundAsync());
    }

    IEnumerator delayPutOnGroundAsync()
    {
        // Grounding waits until the end of the first frame instead of running inside Start.
        yield return new WaitForEndOfFrame();
        putOnGround();
    }
    #endregion

    #region Move

    void setMoveState(int value)
    {
        MoveState beforeValue = _moveState;
        // While Droping, input neither turns the tank nor changes state. setCtrlBtnState records
        // the intent for checkDropEndState instead.
        if (_moveState == MoveState.Still || _moveState == MoveState.Moving)
        {
            if (value > 0)
            {
                setForwardDir(true);
            }
            else if (value < 0)
            {
                setForwardDir(false);
            }

            if (value == 0)
            {
                _moveState = MoveState.Still;
            }
            else
            {
                _moveState = MoveState.Moving;
            }

        }

        // The checks and events run only on a state transition, not on repeated identical input.
        if (player != null && beforeValue != _moveState)
        {
            if (_moveState == MoveState.Moving)
            {
                Vector2 nextPos;
                Vector2 rotaDir;
                float dist = player.getMoveSpeed() * Time.deltaTime;
                getNextPosition(dist, out nextPos, out rotaDir);
                // checkMove already deducts the move cost from leftMoveDist, so even this
                // one-frame test spends part of the budget.
                if (checkMove(nextPos))
                {
                    player.OnBeginMove();
                    if (RoomManager.instance.IsWatcher)
                    {
                        KBEngine.Event.fireOut("moveStart", player.playerID);
                    }
                    else
                    {
                        KBEngine.Event.fireAll("moveStart", player.playerID);
                    }
                }
                else
                {
                    player.OnForbidMove();
                    if (!RoomManager.instance.IsWatcher)
                    {
                        KBEngine.Event.fireIn("moveForbid", player.playerID);
                    }
                }
            }
            else
            {
                updateTankDirection();
                player.OnEndMove();
                if (RoomManager.instance.IsWatcher)
                {
                    KBEngine.Event.fireOut("moveStop", player.playerID);
                }
                else
                {
                    KBEngine.Event.fireAll("moveStop", player.playerID);
                }
            }
        }
    }

    public void setCtrlBtnState(int value)
    {
        // Sets the state to restore when the current drop ends, so a button pressed or released
        // mid-fall takes effect on landing.
        _beforeDropState = value == 0 ? MoveState.Still : MoveState.Moving;
    }

    void putOnGround()
    {
        Vector2 destPos;
        Vector2 dir;
        float dist = 0f;
        // A distance of 0 samples the surface directly under the current position.
        getNextPosition(dist, out destPos, out dir);

        // The tank is left where it is when it already stands on an obstacle sentinel.
        if (isObscale(destPos))
        {
            return;
        }

        //判断合法性
        if (checkDrop(destPos))
        {
            beginDrop(destPos);
        }
        else
        {
            rotaToDir(dir);
            touchPos = destPos;
        }
    }

    float cross(Vector2 a, Vector2 b)
    {
        // Z component of the 2D cross product. Its sign tells whether b lies counter-clockwise of
        // a.
        return a.x * b.y - a.y * b.x;
    }


    public void setForwardDir(bool forwardDir){

        if (forwardDir){
            moveDir = Vector2.right;
        }
        else {
            moveDir = Vector2.left;
        }
    }

    Vector2 getForwardPosition(float dist)
    {
        if (!isMoveForward())
        {
            // Moving left walks the surface in the negative direction, so the sample distance is
            // negated.
            dist = -dist;
        }
        return DestroyedObject.getScenePosition(touchPos, dist);
    }

    bool isSteep(Vector2 pos)
    {
        // A sample more than 0.05 above or below the current contact point counts as steep and
        // disables smoothing.
        if (Mathf.Abs(pos.y - touchPos.y) > 0.05f)
        {
            return true;
        }
        return false;
    }

    bool isValid(Vector2 pos)
    {
        return !isCliffPos(pos) && !isObscale(pos);
    }

    bool isCliffPos(Vector2 pos)
    {
        // getScenePosition reports a cliff as Vector2.zero and an obstacle as Vector2.one, so
        // these two checks treat those exact values as sentinels.
        return pos == Vector2.zero;
    }

    bool isObscale(Vector2 pos)
    {
        return pos == Vector2.one;
    }

    ///<summary>
    ///计算下一个位置
    /// </summary>
    void getNextPosition(float dist, out Vector2 nextPos, out Vector2 rotaDir)
    {
        Vector2 expectPos = getForwardPosition(dist);
        if (!isValid(expectPos))
        {
            nextPos = expectPos;
            rotaDir = lastRotaDir;
            lastRotaDir = rotaDir;
            return;
        }

        // Position is smoothed by averaging samples 0.01, 0.02 and 0.03 ahead of and behind the
        // target distance. Any invalid or steep sample falls back to the raw point.
        float delta = 0.01f;

        Vector2 expect1 = getForwardPosition(dist + delta);
        Vector2 expect2 = getForwardPosition(dist + delta * 2);
        Vector2 expect3 = getForwardPosition(dist + delta * 3);

        Vector2 backExpect1 = getForwardPosition(dist - delta);
        Vector2 backExpect2 = getForwardPosition(dist - delta * 2);
        Vector2 backExpect3 = getForwardPosition(dist - delta * 3);

        bool hasNormal = true;
        if (!isValid(expect1) || !isValid(expect2) || !isValid(expect3)
            || !isValid(backExpect1) || !isValid(backExpect2) || !isValid(backExpect3))
        {
            hasNormal = false;
        }

        if (hasNormal)
        {
            if (isSteep(expect1) || isSteep(expect2) || isSteep(expect3)
                || isSteep(backExpect1) || isSteep(backExpect2) || isSteep(backExpect3))
            {
                hasNormal = false;
            }
        }

        // 正常 求位置
        if (hasNormal)
        {
            Vector2 front = (expect1 + expect2 + expect3) / 3;
            Vector2 back = (backExpect1 + backExpect2 + backExpect3) / 3;
            // For example, with dist 0.05 the front samples lie at 0.06, 0.07 and 0.08 and the
            // back ones at 0.04, 0.03 and 0.02. On an even slope their mean lands back near the
            // point at 0.05.
            nextPos = (front + back) / 2;
        }
        else
        {
            nextPos = expectPos;
        }


        // 计算方向
        delta = 0.1f;

        Vector2 aheadOffset1 = getForwardPosition(dist + delta);
        Vector2 aheadOffset2 = getForwardPosition(dist + delta * 2);
        Vector2 aheadOffset3 = getForwardPosition(dist + delta * 3);

        Vector2 backOffset1 = getForwardPosition(dist - delta);
        Vector2 backOffset2 = getForwardPosition(dist - delta * 2);
        Vector2 backOffset3 = getForwardPosition(dist - delta * 3);

        if (!isValid(aheadOffset1))
        {
            aheadOffset1 = expectPos;
        }

        if (!isValid(aheadOffset2))
        {
            aheadOffset2 = expectPos;
        }

        if (!isValid(aheadOffset3))
        {
            aheadOffset3 = expectPos;
        }

        if (!isValid(backOffset1))
        {
            backOffset1 = expectPos;
        }

        if (!isValid(backOffset2))
        {
            backOffset2 = expectPos;
        }

        if (!isValid(backOffset3))
        {
            backOffset3 = expectPos;
        }

        Vector2 aheadPos = (aheadOffset1 + aheadOffset2 + aheadOffset3) / 3;
        Vector2 backPos = (backOffset1 + backOffset2 + backOffset3) / 3;
        // If every ahead sample is invalid and the back ones collapse as well, aheadPos equals
        // backPos and normalized returns a zero vector.
        rotaDir = (aheadPos - backPos).normalized;
        lastRotaDir = rotaDir;
    }

    public bool isMoveForward()
    {
        return moveDir == Vector2.right;
    }

    /// <summary>
    /// 障碍判定
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    bool isForbidMovePos(Vector2 pos)
    {
        if (!isValid(pos))
        {
            return true;
        }

        // Screen borders from the camera block movement as well as terrain sentinels do.
        if (CameraController.instance != null && CameraController.instance.isBorder(pos))
        {
            return true;
        }

        return false;
    }

    bool checkDrop(Vector2 pos)
    {
        bool isDrop = false;
        Vector2 offset = pos - touchPos;
        // A cliff, or a downward step larger than cliffHeight, starts a drop. For example,
        // offset.y = -0.15 drops, -0.05 walks down, and +0.15 climbs.
        if (isCliffPos(pos) || (Mathf.Abs(offset.y) > cliffHeight && offset.y < 0f))
        {
            isDrop = true;
        }

        return isDrop;
    }

    bool checkMovePower(Vector2 pos, bool enableMove)
    {
        float cost = 0f;
        if (RoomManager.instance.isGuideMode())
        {
            // In guide mode the cost is distance times guideModeMoveCost, which defaults to 0, so
            // movement is free there.
            cost = Vector2.Distance(touchPos, pos) * guideModeMoveCost;
        }
        else
        {
            // A blocked attempt still costs Time.deltaTime * 0.5. At 60 fps that is about 0.0083
            // per frame of pushing.
            cost = enableMove ? Vector2.Distance(touchPos, pos) * player.getTankAttribute(KBEngine.EnumTankAttribute.EnMoveCost) : Time.deltaTime * 0.5f;
        }

        if (cost > leftMoveDist)
        {
            // When the budget is short, the remainder is cleared, so every later move this turn
            // fails as well.
            leftMoveDist = 0f;
            return false;
        }

        leftMoveDist -= cost;
        return true;
    }

    bool checkMove(Vector2 next)
    {
        // Power is checked even when the position or angle already forbids the move, which is how
        // blocked attempts are charged.
        bool enableMove = !isForbidMovePos(next) && checkMoveAngle();
        bool hasPower = checkMovePower(next, enableMove);
        return enableMove && hasPower;
    }

    bool checkMoveAngle()
    {
        float maxAngle = player.getTankAttribute(KBEngine.EnumTankAttribute.EnMaxObscaleAngle);
        // A maxAngle of 0 turns the slope limit off. horizonalAngle is the tilt that rotaToDir
        // last applied.
        if (horizonalAngle >= maxAngle && maxAngle != 0f)
        {
            return false;
        }

        return true;
    }

    public void moveStep()
    {
        float dist = player.getMoveSpeed() * Time.deltaTime;
        Vector2 newPos;
        Vector2 rotaDir;
        getNextPosition(dist, out newPos, out rotaDir);

        if (isCliffPos(newPos))
        {
            // On a cliff the tank steps 2*dist horizontally. checkDrop(Vector2.zero) below is then
            // true, and beginDrop drops it 30 units from the new x.
            touchPos = touchPos + new Vector2((isMoveForward() ? 1 : -1) * dist * 2, 0f); ;
        }
        else if(isObscale(newPos) || Mathf.Abs(touchPos.x - newPos.x) > 0.4f)
        {
            leftMoveDist -= Time.deltaTime * 0.5f;
            player.OnForbidMove();
            if (!RoomManager.instance.IsWatcher)
            {
                KBEngine.Event.fireIn("moveForbid", player.playerID);
            }
            return;
        }

        rotaToDir(rotaDir);
		
        if (checkDrop(newPos))
        {
            beginDrop(newPos);
        }
        else if (!checkMove(newPos))
        {
            player.OnForbidMove();
            if (!RoomManager.instance.IsWatcher)
            {
                KBEngine.Event.fireIn("moveForbid", player.playerID);
            }
        }
        else
        {
            if (RoomManager.instance.IsWatcher)
            {
                KBEngine.Event.fireOut("moveStart", player.playerID);
            }
            else
            {
                KBEngine.Event.fireAll("moveStart", player.playerID);
            }

            // The new position is committed only after the drop, position, angle and power checks
            // have all passed.
            touchPos = newPos;

            if (RoomManager.instance.isGuideMode())
            {
                float guidePos = 0f;
                if (GlobalConfig.instance != null)
                {
                    guidePos = GlobalConfig.instance.guidePos;
                }

                // In guide section 0, getting within 0.1 of guidePos raises the guide event and
                // cancels the move.
                if (Mathf.Abs(touchPos.x - guidePos) <= 0.1f && GuideSectionManager.instance.curSection == 0)
                {
                    string eventName = "guide_event_arrive_target";
                    GuideSectionManager.instance.fireOutGuideEvent(eventName);
                    KBEngine.Event.fireOut("cancelMove", player.playerID);
                }
            }
        }
    }

    void rotaToDir(Vector2 dir)
    {
        float forward = isMoveForward() ? 1f : -1f;
        // Vector2.Angle is unsigned (0–180), so the sign comes from the cross product. It is
        // flipped when facing left because the body is then turned 180° about y, which mirrors the
        // z rotation.
        float angle = Vector2.Angle(moveDir, dir) * Mathf.Sign(cross(moveDir, dir)) * forward;

        Vector3 angles;
        angles.x = 0;
        angles.y = isMoveForward() ? 0 : 180;
        angles.z = angle;
        horizonalAngle = angle;
        body.transform.rotation = Quaternion.Euler(angles);
    }

    float dropDist;
    bool dropAdjustRota = false;
    Vector2 dropBeginPos = Vector2.zero;
    public delegate void DropEventHandler(int id, Vector3 pos, float dist);
    public event DropEventHandler dropBeginEvent;
    public event DropEventHandler dropEndEvent;

    void beginDrop(Vector2 destPos)
    {
        // A zero destination (a cliff with no ground found) is replaced by a point 30 units below
        // the current one.
        if (destPos == Vector2.zero)
        {
            destPos.x = touchPos.x;
            destPos.y = (touchPos.y - 30);
        }
        Vector3 tmp = touchPos;
        tmp.x = destPos.x;
        // The tank snaps to the landing x before the fall, so it falls straight down.
        touchPos = tmp;
        
        float dist = touchPos.y - destPos.y;
        dropDist = dist;
		
        dropAdjustRota = false;
        startDropTime = Time.time;
        dropBeginPos = touchPos;
        // Stores the state to restore on landing; setCtrlBtnState can still change it during the
        // fall.
        _beforeDropState = _moveState;
        _moveState = MoveState.Droping;
        player.OnEndMove();
        KBEngine.Event.fireOut("dropBegin", player.playerID);
        if (!RoomManager.instance.IsWatcher && dropBeginEvent != null)
        {
            dropBeginEvent(player.playerID, touchPos, dropDist);
        }
    }
    
    /// <summary>
    /// Spares the first lethal-height fall that happens before any landing, presumably the spawn
    /// fall; any landing clears it too.
    /// </summary>
    bool isEnterStageDrop = true;

    void dropStep()
    {
        float time = Time.time - startDropTime;

        Vector2 offset = new Vector2();
        // This is the distance covered under constant acceleration between t - dt and t, that is
        // 0.5*g*(t² - (t-dt)²). For example, g = 9.8, t = 0.5 and dt = 0.02 give -0.096.
        offset.y = -0.5f * getDropAccSpeed() * Time.deltaTime * (2 * time - Time.deltaTime);

        Vector2 destinationPos;
        bool isEnd = false;
        ScenePositionState state = DestroyedObject.GetNextScenePosition(touchPos, offset, out destinationPos);

        switch (state)
        {
            case ScenePositionState.InAir:
                {
                    // A fall of 15 or more below dropBeginPos stops dropping. Only the local
                    // player's tank or an AI tank is killed, and never in watcher mode.
                    if (dropBeginPos.y - destinationPos.y >= 15)
                    {
                        UnityEngine.Debug.Log("准备掉下去摔死:  "+ KBEngine.KBEngineApp.app.entity_id);
                        _moveState = MoveState.Still;
                        _beforeDropState = MoveState.Still;
                        if (RoomManager.instance.IsWatcher)
                        {
                            return;
                        }

                        TankController controller = GetComponent<TankController>();
                        if (!controller)
                        {
                            return;
                        }

                        if (controller.playerID != KBEngine.KBEngineApp.app.entity_id && !(controller is AiTankController))
                        {
                            return;
                        }
                        else
                        {
                            if (isEnterStageDrop)
                            {
                                isEnterStageDrop = false;
                                return;
                            }
                            controller.die();
                            UnityEngine.Debug.Log("摔死成功:  " + KBEngine.KBEngineApp.app.entity_id);
                            return;
                        }
                    }
                    else
                    {
                        touchPos = destinationPos;
                    }
                    break;
                }
            // Landing inside or on the surface ends the drop at the reported position.
            case ScenePositionState.InSide:
            case ScenePositionState.OnSurface:
                isEnd = true;
                touchPos = destinationPos;
                break;
        }
        
        if (isEnd)
        {
            isEnterStageDrop = false;
            checkDropEndState();

            Vector2 next;
            Vector2 dir;
            // After landing, the slope under the tank is sampled again so the body tilts to match
            // the ground.
            getNextPosition(0f, out next, out dir);
            rotaToDir(dir);
            player.OnEndMove();
            KBEngine.Event.fireOut("dropEnd", player.playerID);
            if (!RoomManager.instance.IsWatcher && dropEndEvent != null)
            {
                dropEndEvent(player.playerID, touchPos, dropDist);
            }
        }
        else if(!dropAdjustRota)
        {
            // During the fall the body is levelled once, because rotating toward moveDir gives an
            // angle of 0.
            rotaToDir(moveDir);
            dropAdjustRota = true;
        }
    }

    void checkDropEndState()
    {
        // Only the locally controlled player resumes moving after a landing. Every other tank
        // lands Still.
        if (player.playerID == KBEngine.KBEngineApp.app.entity_id)
        {
            if (_beforeDropState == MoveState.Moving)
            {
                _moveState = MoveState.Moving;
            }
            else
            {
                _moveState = MoveState.Still;
            }
            _beforeDropState = MoveState.Still;
        }
        else
        {
            _moveState = MoveState.Still;
        }
    }
    
    float getDropAccSpeed()
    {
        return 9.8f;
    }

    void Update()
    {
        if(_moveState == MoveState.Moving){
            moveStep();
        }else if(_moveState == MoveState.Droping){
            dropStep();
        }
    }

    #endregion

    #region Back Leftmovedist
    // 此范围的坦克[0-45],表示更倾向于横移动而非上下移动
    [HideInInspector]
    public float horizonalAngle = 0f;

    /// <summary>
    /// The budget is effectively unlimited until the first turnStart for this player sets it.
    /// </summary>
    [HideInInspector]
    public float leftMoveDist = float.MaxValue;
    [HideInInspector]
    public float guideModeMoveCost = 0f;

    Vector2 touchRelative;


    public void turnStart(int id)
    {
        if (player == null || player.playerID != id)
        {
            return;
        }

        // 开始行动使用的durability 存储
        leftMoveDist = player.getTankAttribute(KBEngine.EnumTankAttribute.EnMoveDist);
    }

    public void turnEnd(int id)
    {
        if (RoomManager.instance.isGameOver || RoomManager.instance.IsWatcher)
        {
            return;
        }
        if(this == null)
        {
            return;
        }

        if (player == null || player.playerID != id)
        {
            return;
        }

        // 计算实际使用的durability
        float allDist = player.getTankAttribute(KBEngine.EnumTankAttribute.EnMoveDist);
        // For example, EnMoveDist 5 with 3 left gives used = 2, which reports 100 through
        // addDelayValue.
        float used = allDist - leftMoveDist;
        if (used < 0)
        {
            Debug.LogError("used move dist is error !!!! "+ allDist.ToString()+"  --  "+ leftMoveDist.ToString());
        }
        else
        {
            KBEngine.Event.fireIn("addDelayValue", player.playerID, used * 50f);
        }
    }

    public void setRotation(Vector3 angles)
    {
        body.eulerAngles = angles;
    }
    #endregion

    #region Others

    public void adjustTeleportPos()
    {
        Vector2 destPos;
        Vector2 dir;
        float dist = 0f;
        getNextPosition(dist, out destPos, out dir);

        // When the sample is invalid, a ray is cast straight down from 0.5 below the transform
        // through the "Terrian" layer to find the ground.
        if (!isValid(destPos))
        {
            Vector2 groundPos = Vector2.zero;
            Vector2 down = new Vector2(0, -1);
            Vector2 startPos = (Vector2)transform.position + new Vector2(0, -0.5f);
            RaycastHit2D[] hits = Physics2D.RaycastAll(startPos, down, 1000, (1 << LayerMask.NameToLayer("Terrian")));
            foreach (RaycastHit2D hitInfo in hits)
	        {
                if (hitInfo.collider != null && hitInfo.collider.GetComponent<DestroyedObject>() != null)
                {
                    DestroyedObject terrain = hitInfo.collider.GetComponent<DestroyedObject>();
                    Vector2 touchPoint = terrain.getTouchPoint(hitInfo.point);
                    if (touchPoint == Vector2.zero)
                    {
                        continue;
                    }

                    // Keeps the highest touch point among all hits. Zero touch points are skipped
                    // because zero also marks "none found".
                    if (groundPos == Vector2.zero || groundPos.y < touchPoint.y)
                    {
                        groundPos = touchPoint;
                    }
                }
	        }
            
            // If no ground was found, groundPos is still zero. checkDrop treats that as a cliff,
            // and beginDrop drops the tank 30 units.
            if (checkDrop(groundPos))
            {
                // 放落
                beginDrop(groundPos);
            }
           

        }
        else
        {
            rotaToDir(dir);
            touchPos = destPos;
        }
    }


    void updateTankDirection()
    {
        if (!player.IsMainRole())
        {
            return;
        }

        // The position is sent as (x, z, y), with y and z swapped.
        KBEngine.Event.fireIn("updateTank", new Vector3(transform.position.x, transform.position.z, transform.position.y), body.rotation.eulerAngles);
    }

    public IEnumerator delayUpdateTankDirection()
    {
        yield return new WaitForEndOfFrame();
        updateTankDirection();
    }
    #endregion
}
