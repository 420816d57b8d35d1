/*
 * Drives the scene camera from the KBEngine events registered in Awake. It pans across tanks
 * during the introduction, then to a pending guardian pillar and the acting tank at each turn
 * start. It follows a moving tank, the aiming local player or a fired bullet, and otherwise lets
 * the player drag the view with the mouse. Every position write is clamped by AdjustCameraPos
 * against the terrain size read in Start. LateUpdate prefers following over dragging while
 * dragMode is on, and lockCamera, set by the game result, freezes both.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other scripts can reach the camera; each newly awakened controller
	/// overwrites it.
	/// </summary>
	public static CameraController	instance;
	
	[HideInInspector]
	public bool 	dragMode;
	public bool		isShowFriendUI = false; // 好友界面开启
	/// <summary>
	/// Catch-up speed used by following, in units per second; zero means snap onto the target every
	/// frame.
	/// </summary>
	float			followSpeed = 0;
	/// <summary>
	/// Transform tracked in LateUpdate; null switches LateUpdate to mouse dragging.
	/// </summary>
	Transform		followTarget = null;
	/// <summary>
	/// Set by a fire-button press so the next bulletEject takes over the camera even while another
	/// target is followed; bulletEject clears it.
	/// </summary>
	bool			isPowerPressFollow;
	/// <summary>
	/// Vector3.zero means no pillar is pending; turnStaring pans there once and then resets it.
	/// </summary>
	Vector3			pillarPos = Vector3.zero;	// 终点守护柱出现位置
	/// <summary>
	/// Set by onBalanceResult and never cleared here; it blocks new follow targets, following and
	/// dragging.
	/// </summary>
	bool			lockCamera;
	
	
	
	void Awake()
	{
		instance = this;

		// Each registration names a public method of this object that the event system invokes by
		// name; OnDestroy removes them all at once.
		KBEngine.Event.registerOut("onIntroduce", this, "onIntroduce");
        KBEngine.Event.registerOut("inTurn", this, "inTurn");
		KBEngine.Event.registerOut("moveStart", this, "moveStart");				// 挪动开始
		KBEngine.Event.registerOut("moveStop", this, "moveStop");					// 挪动结束
		KBEngine.Event.registerOut("dropBegin", this, "dropBegin");					// 瞄准开始
		KBEngine.Event.registerOut("dropEnd", this, "dropEnd");						// 瞄准结束
		KBEngine.Event.registerOut("bulletEject", this, "bulletEject");				// 子弹出膛
		KBEngine.Event.registerOut("bulletDestroy", this, "bulletDestroy");			// 子弹爆炸
		KBEngine.Event.registerOut("powerButtonPressed", this, "powerButtonPressed");	// 玩家按下了发射按钮
		KBEngine.Event.registerOut("onBalanceResult", this, "onBalanceResult");		// 游戏结束
		KBEngine.Event.registerOut("onGeneratePillar", this, "onGeneratePillar");		//出现终点守护住
		KBEngine.Event.registerOut("useItem", this, "useItem");						//使用道具
		KBEngine.Event.registerOut("onRefreshDragMode", this, "onRefreshDragMode");
		
		GetComponent<Camera>().orthographicSize =  4.0f;
	}

	void OnDestroy()
	{
		if(RoomManager.instance != null)
		{
			// Empties the room's per-frame actions that LateUpdate invokes, so they are not kept
			// after this camera is gone.
			RoomManager.instance.updateBackGround.Clear();
		}
		KBEngine.Event.deregisterOut(this);
	}
	
	void Start()
	{
		// Terrain size is read once here; the drag limits, isPosOutSight and isBorder all use it.
		sceneSize.x = SceneInfo.instance.terrainWidth;
		sceneSize.y = SceneInfo.instance.terrainHeight;
	}

	/// <summary>
	/// Maps the introduced ids to tank transforms, warning on and skipping unknown ids, then starts
	/// the introduction pan with dragging off. Each element is unboxed as an int.
	/// </summary>
	public void onIntroduce(List<object> rounders)
	{
		List<Transform> points = new List<Transform>();
		List<int> ids = new List<int>();
		foreach(object idObj in rounders)
		{
			int id = (int)idObj;
			TankController tankCtrl;
			if (!RoomManager.instance.players.TryGetValue(id, out tankCtrl))
			{
				Debug.LogWarning("error tank id " + id);
				continue;
			}
			points.Add(tankCtrl.transform);
			ids.Add(id);
		}
		dragMode = false;
		StartCoroutine(introducing(points, ids));
	}

    /// <summary>
    /// Ignored after game over or outside the Gaming state. A turn end fires turnEnd or
    /// turnEndWatch, releases the follow target when the turn was the local player's, and stops a
    /// turn-start pan still running. A turn start for a known tank launches turnStaring.
    /// </summary>
    public void inTurn(int id, bool inTurn)
    {
        if (RoomManager.instance.isGameOver)
        {
            return;
        }
        if(GameStateManager.instance.currentState != GameState.Gaming)
        {
        	return;
        }

        // 打开遮罩，拖拽摄像机失效,防止重叠需在前面
        resetOldCameraPos();

        // 轮次结束
        if (!inTurn)
        {
            // 观战时候发送onExitTurn
            if (RoomManager.instance.IsWatcher)
            {
                KBEngine.Event.fireOut("turnEndWatch", id);
            }
            else 
            {
                KBEngine.Event.fireOut("turnEnd", id);
            }

            if (id == KBEngine.KBEngineApp.app.entity_id)
            {
                follow(null, 0);
            }

			if(turnCo != null)
			{
				StopCoroutine(turnCo);
				turnCo = null;
			}

            return;
        }

        // 开始轮次
        TankController player;
        if (!RoomManager.instance.players.TryGetValue(id, out player))
        {
            return;
        }

        turnCo = StartCoroutine(turnStaring(player.transform, id));
    }
    
    /// <summary>
    /// Waits 0.5 s, then pans to each tank in order, each pan taking 0.3 s at constant speed
    /// followed by a 1 s hold. With no tanks nothing moves and no per-id event fires, but the
    /// global introduceEnd still does.
    /// </summary>
    IEnumerator introducing(List<Transform> points, List<int> ids)
	{
		if(points.Count != 0)
		{
			yield return new WaitForSeconds(0.5f);
		
			while(points.Count != 0)
            {
                // A destroyed Transform tests false, so tanks removed during the introduction are
                // skipped.
                if (!points[0])
                {
                    points.RemoveAt(0);
                    continue;
                }
				Vector2 target = points[0].position;
				points.RemoveAt(0);
					
				float duration = 0.3f;
				float dist = Vector2.Distance(getCameraPos(), target);
				// For example, 6 units over 0.3 s gives a speed of 20 units per second.
				float moveSpeed = dist/duration;
				Vector2 dir = (target - getCameraPos()).normalized;
				// Steps while a whole frame still fits in the remaining time, and the step after
				// the loop covers the leftover. With 0.1 s frames: two steps leave 0.1, the loop
				// exits, and the final step moves 0.1 × speed, so the pan totals dist.
				while (duration > Time.deltaTime)
				{
					duration -=Time.deltaTime;
					setCameraPos(getCameraPos() + dir * Time.deltaTime * moveSpeed);
					yield return null;
				}
				setCameraPos(getCameraPos() + dir * duration * moveSpeed);
				yield return new WaitForSeconds(1.0f);
			}
			
			// 单独对该玩家发送，一段介绍动画，播放完毕临时脚本，开始轮次
			for (int i = 0; i < ids.Count; ++i)
			{
				KBEngine.Event.fireIn("introduceEnd", ids[i]);
			}
		}
			
		// 全局广播介绍完毕消息
		KBEngine.Event.fireOut("introduceEnd");
	}
	
	// 每个轮次开始时候的镜头
	Coroutine turnCo;
	/// <summary>
	/// After 0.1 s, a pending pillar is panned to in 0.2 s, held for about 1 s and cleared. The
	/// camera then pans to the acting tank in 0.3 s with dragging off, between turnStartMoveBegin
	/// and turnStartMoveEnd. After 0.5 s it fires turnStart for non-watchers, plus turnControlStart
	/// inward on the local player's own turn. A null target pans toward the origin.
	/// </summary>
	IEnumerator turnStaring(Transform target, int id)
	{
		yield return new WaitForSeconds(0.1f);
		// 将摄像机运动到出现终点柱子的位置
		if (pillarPos != Vector3.zero)
		{
			
			float duration = 0.2f;
			float dist = Vector2.Distance(getCameraPos(), pillarPos);
			float moveSpeed = dist/duration;
			Vector2 dir = ((Vector2)pillarPos - getCameraPos()).normalized;

			while (duration > Time.deltaTime)
			{
				duration -=Time.deltaTime;
				setCameraPos(getCameraPos() + dir * Time.deltaTime * moveSpeed);
				yield return null;
			}
			setCameraPos(getCameraPos() + dir * duration * moveSpeed);

			// 等待1S
			duration = 1.0f;
			while (duration > Time.deltaTime)
			{
				duration -= Time.deltaTime;
				yield return null;
			}

			pillarPos = Vector3.zero;
		}

		float duration2 = 0.3f;
		Vector2 targpos = Vector2.zero;
		if(target == null)
		{
			Debug.Log("CameraController.turnStaring: target is null");
		}
		else
		{
			targpos = target.position;
		}
		float dist2 = Vector2.Distance(getCameraPos(), targpos);
		float moveSpeed2 = dist2/duration2;
		Vector2 dir2 = (targpos - getCameraPos()).normalized;

		//开始摄像机运动过程中禁止视角拖拽
		dragMode = false;		
		
		KBEngine.Event.fireOut("turnStartMoveBegin", id);

		while (duration2 > Time.deltaTime)
		{
			duration2 -=Time.deltaTime;
			setCameraPos(getCameraPos() + dir2 * Time.deltaTime * moveSpeed2);
			yield return null;
		}

		setCameraPos(getCameraPos() + dir2 * duration2 * moveSpeed2);
		
		KBEngine.Event.fireOut("turnStartMoveEnd", id);
		yield return new WaitForSeconds(0.5f);
		
        // 观战 不回复操作
        if (!RoomManager.instance.IsWatcher)
        {
            KBEngine.Event.fireOut("turnStart", id);
        }

        if (id == KBEngine.KBEngineApp.app.entity_id 
            && !RoomManager.instance.IsWatcher)
        {
            KBEngine.Event.fireIn("turnControlStart");
        }
		
		//摄像机移动完成后重新开启视角拖拽功能
		dragMode = true;
	}
	
	/// <summary>
	/// Fixes z at -10 and clamps x and y into the drag limits.
	/// </summary>
	void setCameraPos(Vector2 pos)
	{
		transform.position = AdjustCameraPos(new Vector3(pos.x, pos.y, -10.0f));
	}

	/// <summary>
	/// The implicit Vector3-to-Vector2 conversion drops z.
	/// </summary>
	Vector2 getCameraPos()
	{
		return transform.position;
	}

	/// <summary>
	/// Largest |x| for the camera centre that keeps the view edge inside the terrain: half the
	/// terrain width minus half the view width (orthographicSize × aspect). Width 40, size 4 and
	/// aspect 1.5 give 20 − 6 = 14. A view wider than the terrain gives 0, pinning x to 0.
	/// </summary>
	float GetWidthDragLimit()
	{
		float width = sceneSize.x / 2.0f - Camera.main.orthographicSize * Camera.main.aspect;
		width = width > 0 ? width : 0;
		return width;
	}

	/// <summary>
	/// Same rule for y, with orthographicSize as half the view height; terrain height 12 and size 4
	/// give 6 − 4 = 2.
	/// </summary>
	float GetHeightDragLimit()
	{
		float height = sceneSize.y / 2.0f - Camera.main.orthographicSize;
		height = height > 0 ? height : 0;
		return height;
	}

	/// <summary>
	/// The symmetric clamps treat the terrain as centred on the origin; z passes through unchanged.
	/// </summary>
	Vector3 AdjustCameraPos(Vector3 pos)
	{
		float widthLimit = GetWidthDragLimit();
		pos.x = pos.x > widthLimit ? widthLimit : pos.x;
		pos.x = pos.x < -widthLimit ? -widthLimit : pos.x;
		
		float heightLimit = GetHeightDragLimit();
		pos.y = pos.y > heightLimit ? heightLimit : pos.y;
		pos.y = pos.y < -heightLimit ? -heightLimit : pos.y;

		return pos;
	}

	/// <summary>
	/// Follows the moving tank, reaching it with a catch-up speed based on 0.1 s.
	/// </summary>
	public void moveStart(int playerID)
	{
		startMove(playerID);
	}
	
	/// <summary>
	/// Unknown player ids leave the camera as it is.
	/// </summary>
	void startMove(int playerID)
	{

		TankController player = RoomManager.instance.getPlayer(playerID);
		if (player == null)
		{
			return;
		}
		follow(player.transform, 0.1f);
	}

	void stopMove()
	{
		follow(null, 0);
	}
	
	public void useItem(string itemPos)
	{
		StartCoroutine(useIteming());
	}
	
	/// <summary>
	/// Follows the local player's tank with a 0.3 s catch-up. After 0.5 s it releases the camera
	/// only if that tank is still the target, so a bullet or mover that took over meanwhile keeps
	/// it.
	/// </summary>
	IEnumerator useIteming()
	{
		follow(RoomManager.instance.getMainRole().transform, 0.3f);
		yield return new WaitForSeconds(0.5f);
		
		if(followTarget == RoomManager.instance.getMainRole().transform)
			follow(null, 0);
	}
	
	public void moveStop(int playerid)
	{
		stopMove();
	}

	public void dropBegin(int playerID)
	{
		// Only the local player's aiming moves the camera; aiming events for other players are
		// ignored.
		if(playerID != KBEngine.KBEngineApp.app.entity_id)
			return;
		startMove(playerID);
	}

	public void dropEnd(int playerID)
	{
		if(playerID != KBEngine.KBEngineApp.app.entity_id)
			return;
		stopMove();
	}

	/// <summary>
	/// Moves toward the local player's tank and marks the coming bullet as one the camera must
	/// follow.
	/// </summary>
	public void powerButtonPressed()
	{
		isPowerPressFollow = true;
		follow(RoomManager.instance.getMainRole().transform, 0.3f);
	}

	public void setButtonPressed()
	{
		isPowerPressFollow = true;
	}
	
	public void onRefreshDragMode(bool mode)
	{
		dragMode = mode;
	}

	/// <summary>
	/// A bullet takes the camera when nothing is followed or after a fire-button press; otherwise
	/// the current target keeps it. The bullet is tracked with speed 0, so the camera snaps to it
	/// every frame, and any drag in progress is cancelled.
	/// </summary>
	public void bulletEject(GameObject bullet)
	{
		if (bullet == null)
		{
			return;
		}
		if (followTarget != null && !isPowerPressFollow)
		{
			return;
		}
		
		isPowerPressFollow = false;
		resetOldCameraPos();
		follow(bullet.transform, 0);
	}

	public void bulletDestroy(bool isFollow)
	{
		// Only releases the camera when the event reports that this bullet was being followed.
		if(isFollow)
			follow(null, 0);
	}


	/// <summary>
	/// Null clears the target and cancels dragging, even when locked. Otherwise, unless locked, it
	/// sets the target and a speed of distance divided by delay. following moves twice that speed,
	/// so arrival takes about delay/2: 3 units with delay 0.3 gives 10 units per second and about
	/// 0.15 s. Within 0.1 units, or with delay 0, the camera snaps.
	/// </summary>
	public void follow(Transform trans, float delay = 0)
	{
		if (trans == null)
		{
			resetOldCameraPos();
            followTarget = null;
            return;
		}

	    if (lockCamera)
	    {
	        return;
	    }

        if (delay != 0)
		{
			Vector2 dir = (Vector2)trans.position - getCameraPos();
			float dist = dir.magnitude;
			if (dist < 0.1f)
			{
				followSpeed = 0;
			}
			else
			{
				dir = dir.normalized;
                followSpeed = dist / delay;
			}
		}
		else
		{
			followSpeed = 0;
		}
		followTarget = trans;
	}

	/// <summary>
	/// Runs after every Update, so following reads the target's final position for the frame. The
	/// room's background actions run every frame whether or not dragMode is on.
	/// </summary>
	void LateUpdate()
	{			
		if(dragMode)
		{
			// followTarget存在的时候 是追随モード
			if(followTarget != null)
			{
				following();
			}
			else if(!isShowFriendUI)
			{
				dragCameraPosition();
			}
		}
		
		if(RoomManager.instance != null)
		{
			// Actions whose target is gone, a destroyed component too (it equals null), are skipped.
			foreach(Action action in RoomManager.instance.updateBackGround)
			{
				if(action != null && action.Target != null && !action.Target.Equals(null))
					action();
			}
		}
	}

    void FixedUpdate()
    {

    }

	/// <summary>
	/// Moves deltaTime × followSpeed × 2 toward the target each frame. Once a step would overshoot,
	/// it snaps and zeroes the speed so later frames just track the target; speed 10 at 0.02 s
	/// frames moves 0.4 units per frame.
	/// </summary>
	void following()
    {
	    if (lockCamera)
	    {
	        return;
	    }

        if (followSpeed == 0)
        {
            setCameraPos(followTarget.position);
        }
        else
        {
            Vector2 moveDir = (Vector2)followTarget.position - getCameraPos();
            float moveDist = moveDir.magnitude;
            float frameMove = Time.deltaTime * followSpeed * 2;
            if (frameMove > moveDist)
            {
                followSpeed = 0;
                setCameraPos(followTarget.position);
            }
            else
            {
                setCameraPos(getCameraPos() + moveDir.normalized * frameMove);
            }
        }


	}

    /// <summary>
    /// World-space size of one screen pixel on each axis, measured when the mouse is pressed.
    /// </summary>
    Vector3 relativeDist;
    Vector3 oldMousePos;
    /// <summary>
    /// Camera position at the press; Vector3.zero marks no drag in progress, so held-button frames
    /// do nothing after resetOldCameraPos.
    /// </summary>
    Vector3 oldCameraPos;
	/// <summary>
	/// While button 0 is held, the camera moves opposite to the mouse offset from the press point,
	/// scaled by relativeDist, so the scene moves with the cursor. It does nothing when locked or
	/// in guide mode.
	/// </summary>
	void dragCameraPosition()
	{
	    if (lockCamera)
	    {
	        return;
	    }

		if(RoomManager.instance.isGuideMode()) return;
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 curMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// One pixel diagonally yields the per-axis pixel size: with size 4 on an
			// 800-pixel-high screen the view is 8 units tall, so one pixel is 0.01 units.
			Vector3 onePixelOnMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition+new Vector3(1, 1, 0));
			relativeDist = onePixelOnMousePos - curMousePos;
			oldMousePos = Input.mousePosition;
			oldCameraPos = transform.position;
		}
		else if (Input.GetMouseButton(0))
		{
			if (oldCameraPos != Vector3.zero)
			{
				Vector2 mouseMove = Input.mousePosition - oldMousePos;
				Vector2 relativeMove = new Vector2(mouseMove.x * relativeDist.x, mouseMove.y * relativeDist.y);
				Vector3 curCameraPos = oldCameraPos - new Vector3(relativeMove.x, relativeMove.y, 0);
				curCameraPos = AdjustCameraPos(curCameraPos);
				setCameraPos(curCameraPos);
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
            // 鼠标离开 复位摄影机位置
		    resetOldCameraPos();
		}
	}


    //重置拖拽相关参数,解决计算摄影机错误问题
    void resetOldCameraPos()
    {
        oldCameraPos = Vector3.zero;
    }
	
	/// <summary>
	/// True for the exact origin, for |x| beyond half the terrain width, or for y below minus half
	/// the terrain height; positions above the top are not out. With terrain 40 × 12, (5, -7) is
	/// out and (5, 7) is not.
	/// </summary>
	public bool isPosOutSight(Vector3 curPos)
	{
		if(curPos == Vector3.zero) return true;
		float limitX = sceneSize.x / 2.0f;
		float limitY = sceneSize.y / 2.0f;
		if (Mathf.Abs(curPos.x) > limitX 
			|| curPos.y < 0 && Mathf.Abs(curPos.y) > limitY)
		{
			return true;
		}
		return false;
	}

	public bool isBorder(Vector3 curPos)
	{
		float limitX = sceneSize.x / 2.0f;
		// True within 0.3 units of either side edge, inside or outside it: with width 40, both x =
		// 19.8 and x = -20.2 count.
		if (Mathf.Abs(Mathf.Abs(curPos.x) - limitX) < 0.3f)
		{
			return true;
		}
		return false;
	}
	
	public Vector3 getCameraPosition()
	{
		return 	transform.position;
	}
	
	/// <summary>
	/// Releases any follow target first, because follow returns early once locked.
	/// </summary>
	public void onBalanceResult(bool isWin, List<object> result)
	{
		// 固定视角
		follow(null, 0);
		lockCamera = true;
	}
	
	// 增加终点柱子的逻辑
	Vector2	sceneSize;			// 整个场景大小
	/// <summary>
	/// Kept for the next turn-start pan; a later call before that pan replaces it.
	/// </summary>
	public void onGeneratePillar(Vector3 pos)
	{
		pillarPos = pos;
	}


    // 相机视野变化
    public void cameraSizeScale(float desSize, float duration) 
    {
        StartCoroutine(cameraSizeScaleImp(desSize, duration));
    }

    // 相机视野变化
    IEnumerator cameraSizeScaleImp(float desSize, float duration)
    {
        // Changes Camera.main's size linearly and ends exactly at desSize; a duration of 0 sets it
        // at once. Going from 4 to 6 over 1 s grows the size by 2 per second.
        float sizeDelta = desSize - Camera.main.orthographicSize;
        if (duration == 0)
        {
            Camera.main.orthographicSize = desSize;
        }
        else
        {
            float speed = sizeDelta / duration;
            while (duration > Time.deltaTime)
            {
                duration -= Time.deltaTime;
                Camera.main.orthographicSize += Time.deltaTime * speed;
                yield return null;
            }
            Camera.main.orthographicSize = desSize;
        }
        // The drag limits shrink as the view grows, so the position is clamped again against the
        // new size.
        transform.position = AdjustCameraPos(transform.position);
    }
	
	
}
