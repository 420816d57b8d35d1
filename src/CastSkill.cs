/*
 * Fires a tank's skills and manages its gun angle. Each frame, Update retries initGunAnglePointer
 * until the angle limits load, moves gunAngle while an adjust button is held, and recomputes
 * releaseDir from the mover's heading and gunAngle. castSkill sends a skill one of three ways. A
 * plain skill goes to the castSkillItem coroutine, which builds a bullet under its own path object
 * with a path and a trigger component. A compound skill fans out into child casts placed by
 * prepareComposeSkill, and a skill with an action stores its arguments in the temp fields until
 * eventCallBack receives the KBEngine event. Serial ids from generateSkillSSID and
 * generateFollowSSID tie bullets back to their cast.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//发射子弹
public class CastSkill : MonoBehaviour
{
    /// <summary>
    /// Stays false until initGunAnglePointer succeeds; Update calls it every frame until then.
    /// </summary>
    bool init = false;

    [HideInInspector]
    public Player player; //保存tank实体
    [HideInInspector]
    public Movable mover;  //保存tank移动内容

    [HideInInspector]
    public int powerState;  //button按下的状态
     
    /// <summary>
    /// Holds 0 or an AdjustAngleState value. updateEjectAngle multiplies by its integer value, so
    /// the value sets both the sign and the size of each change.
    /// </summary>
    [HideInInspector]
    public int angleState;
    /// <summary>
    /// Zero means no adjustment is in progress, and Update then skips updateEjectAngle.
    /// </summary>
    public static class AngleState { public const int AngleState_Nothing = 0; }  //angleState 不调整
    [HideInInspector]
    public float gunAngle = 0;   //炮管角度

    [HideInInspector]
    public float startClickTime;

    [HideInInspector]
    public Transform shootSpot;  //创建子弹的位置

    [HideInInspector]
    public Vector2 releaseDir;   //发射方向

    [HideInInspector]
    public float MaxGunAngle;    //最大能将角度
    [HideInInspector]
    public float minGunAngle;    //最小降低角度

    [HideInInspector]
    public float maxPower = 10;  //最大发射能量

    [HideInInspector]
    public float mainGunCost = 6;    //主炮消耗能量
    [HideInInspector]
    public float vicGunCost = 6;	//副炮消耗能量

    [HideInInspector]
    public uint curSkillID;

    [HideInInspector]
    public uint terminalSkillID; //该技能最终的技能

    /// <summary>
    /// Chooses which table entry getSkillID reads: mainGun for GunType.MainGun, vicGun for
    /// GunType.SubGun.
    /// </summary>
    [HideInInspector]
    public int gunType = (int)GunType.MainGun;

    /// <summary>
    /// Filled by prepareComposeSkill; entry i in each list belongs to the i-th child skill of the
    /// compound skill.
    /// </summary>
    List<Vector3> composeSkillDirList = new List<Vector3>();    //复合技能子弹方向
    List<Vector3> composeSkillReleasePos = new List<Vector3>(); //复合技能子弹释放坐标

    /// <summary>
    /// These temp fields hold a single pending action cast until eventCallBack runs; a second
    /// action cast before then replaces it.
    /// </summary>
    uint tempSkillID; //主要用于事件触发
    ulong tempSSID;
    Vector3 tempReleasePos;
    Vector3 tempReleaseDir;
    float tempReleasePower;

    /// <summary>
    /// Counts up once per generateSkillSSID call, so the first id uses 1.
    /// </summary>
    ulong skillSerialID = 0;
    /// <summary>
    /// Shared by every parent id on this component, so follow offsets keep growing across casts
    /// instead of starting again at 1.
    /// </summary>
    ulong followSkillSerialID;
    TankPointer tankPointer;

    //送给界面显示
    Action<float> actionAngle;
    /// <summary>
    /// Setter only. The listener receives gunAngle after the initial setup, after each single step
    /// and while a held button changes it.
    /// </summary>
    public Action<float> ActionAngle
    {
        set
        {
            actionAngle = value;
        }
    }

    /// <summary>
    /// Bullets from castSkillItem that got a BulletAction; getBullet searches them by serial id and
    /// onBulletDestroy removes them.
    /// </summary>
    List<BulletAction> bullets = new List<BulletAction>();
    void Awake()
    {
        // eventCallBack is found by name on this object; OnDestroy removes the registration again.
        KBEngine.Event.registerOut("eventCallBack", this, "eventCallBack");
	}

    // Use this for initialization
    void Start()
    {
        // The shoot spot is a child found by path. castSkillItem copies its rotation for
        // gun-direction releases, and getShootSpotRelativePos measures from it.
        shootSpot = transform.Find("body/gun");

        mover = GetComponent<Movable>();
        player = GetComponent<Player>();
        tankPointer = GetComponent<TankPointer>();

        // updateReleaseDir returns without change if no Movable was found.
        updateReleaseDir();

        // Needs player, which is fetched just above.
        initEjectorInfo();  //初始化数据
    }

	void OnDestroy()
	{
		KBEngine.Event.deregisterOut(this);
	}

    //角度会改变，实时更新
    public void updateReleaseDir()
    {
        if(mover == null)
        {
            return;
        }

		// Example: horizonalAngle 10 and gunAngle 30 give a 40 degree turn of moveDir about z.
		// When the tank is not moving forward the angle becomes -40, mirroring the aim.
		float angle = mover.horizonalAngle + gunAngle;
		if (!mover.isMoveForward())
		{
			angle = -angle;
		}
        releaseDir = Quaternion.Euler(0, 0, angle) * mover.moveDir;
    }

    public void startAdjustGunAngle(bool add)
    {
        // updateEjectAngle compares against this time, so the angle only starts moving 0.1 seconds
        // after the press.
        angleState = add ? (int)AdjustAngleState.eAdd : (int)AdjustAngleState.eSub;
        startClickTime = Time.time;     //用来实现加速度功能
    }

    //设置瞄准角度
    private void adjustGunAngle(bool add)
    {
        // Clearing angleState first stops the continuous change in updateEjectAngle; then one
        // whole unit step is applied if the limit has not been reached.
        angleState = AngleState.AngleState_Nothing;
        if (add)
        {
            if (gunAngle < MaxGunAngle)
            {
                ++gunAngle;
            }
        }
        else
        {
            if (gunAngle > minGunAngle)
            {
                --gunAngle;
            }
        }

        //显示瞄准角度
        if (actionAngle != null)
        {
            actionAngle(gunAngle);
        }
    }

    //强行停止角度按钮，没有增减完最后一个1，所以需要继续增减
    public void endAdjustGunAngle(bool add)
    {
        adjustGunAngle(add);

        if (tankPointer)
        {
            tankPointer.endAdjustGunAngle();
        }

    }

    //初始化角度指针
    bool initGunAnglePointer()
    {
        // Returns false while the player or the angle limits are missing; Update then tries again
        // next frame.
        if (player == null)
        {
            return false;
        }

        //这里需要更具坦克配置
        if(RoomManager.instance.isGuideMode())
        {
            // Guide mode reads the limits from the guide tank's table row instead of the player's
            // tank attributes.
            MaxGunAngle = getGuideGunAngle(true);
            minGunAngle = getGuideGunAngle(false);
        }
        else
        {
            MaxGunAngle = (player.getTankAttribute(KBEngine.EnumTankAttribute.EnMaxGunAngle));
            minGunAngle = (player.getTankAttribute(KBEngine.EnumTankAttribute.EnMinGunAngle));
        }

        // A zero maximum counts as not loaded yet, so gunAngle is left alone and the call is
        // repeated.
        if (MaxGunAngle == 0)
        {
            return false;
        }
        // Starts at the midpoint: limits 0 and 60 give 30.
        gunAngle = (MaxGunAngle + minGunAngle) / 2;
       

        //初始化表现层角度指针
        TankPointer tp = GetComponent<TankPointer>();
        if (tp != null)
        {
            tp.initGunAnglePointer();
        }

        //显示瞄准角度，并改变指示线指向角度
        if (actionAngle != null)
        {
            actionAngle(gunAngle);
        }
        
        if (tp)
        {
            tp.refreshGunAngle();
        }

        return true;
    }

    //初始化弹射器信息
    void initEjectorInfo()
    {
        // getTankDataInfo returns a new TankDataInfo when the controller, entity or table row is
        // missing, so the initializers above are overwritten with that object's values even then.
        TankDataInfo tdi = getTankDataInfo();
        maxPower = tdi.maxPower;
        mainGunCost = tdi.mainCost;
        vicGunCost = tdi.vicCost;
    }

    //根据指引坦克获取最大或最小角度
    float getGuideGunAngle(bool isMaxGun)
    {
        if (player == null)
        {
            return 0;
        }

        int tankID = player.guideTankID;
        // Returns 0 when the guide tank id has no row. Used as the maximum, that 0 makes
        // initGunAnglePointer fail and retry.
        Dictionary<int, object> dict = TableDataManager.instance.getTableData("TankDataInfoTable");
        if (!dict.ContainsKey(tankID))
        {
            Debug.Log("find tank angle with tankID not find");
            return 0;
        }
        object o;
        dict.TryGetValue(tankID, out o);
        TankDataInfo tdi = (TankDataInfo)o;

		return isMaxGun ? tdi.maxGunAngle : tdi.minGunAngle;
    }

    //获取点击间隔触发的改变速度
    float getAccClickSpeed()
    {
        // Example: with an angleState of 1 at 50 frames per second, each frame adds 50 * 0.02 = 1
        // to gunAngle.
        return 50;
    }

    void updateEjectAngle()
    {
        // A short tap ends before the 0.1 second mark, so this method leaves the angle alone and
        // only the single step from endAdjustGunAngle applies.
        float downTime = Time.time - startClickTime;
        float tempGunAngle = gunAngle;
        if (downTime > 0.1f) //先获取是否过了一段时间（100ms）
        {
            gunAngle += angleState * getAccClickSpeed() * Time.deltaTime;
        }

        // The result is clamped to the limits, so holding the button at a limit leaves the angle
        // unchanged.
        if (gunAngle > MaxGunAngle)
        {
            gunAngle = MaxGunAngle;
        }

        if (gunAngle < minGunAngle)
        {
            gunAngle = minGunAngle;
        }

        // Listeners are told only when the angle actually moved, so nothing fires while the angle
        // sits at a limit.
        if (tempGunAngle != gunAngle)
        {
            if (actionAngle != null)
            {
                actionAngle(gunAngle);
            }

            if (tankPointer)
            {
                tankPointer.refreshGunAngle();
            }
        }
    }

    //根据序列号获取子弹
    public BulletAction getBullet(ulong skillSerialID)
    {
        // Linear search over live bullets; returns null when no bullet carries the id.
        foreach (BulletAction ba in bullets)
        {
            if (ba.skillSerialID == skillSerialID)
            {
                return ba;
            }
        }
        return null;
    }

    uint getTerminalSkill(uint skillID)
    {
        // Follows the first child of a compound skill, or else the trigger skill, until it reaches
        // a skill with neither. Example: compound A with children [B, C], where B triggers the
        // plain skill D, resolves to D. A compound skill with no children gives 0.
        if (isComposeSkill(skillID))
        {
            List<float> l_skill = getComposeSkillList(skillID);
            if (l_skill.Count == 0)
            {
                return 0;
            }
            return getTerminalSkill((uint)l_skill[0]);
        }

        if (getTriggerSkillID(skillID) != 0)
        {
            return getTerminalSkill(getTriggerSkillID(skillID));
        }
        return skillID;
    }

    public void setCastSkill(uint skillID)
    {
        curSkillID = skillID;
        // terminalSkillID is the plain skill reached from skillID through compound children and
        // trigger skills.
        terminalSkillID = getTerminalSkill(skillID);
    }

    uint getTriggerSkillID(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        // A triggerSkill value of 0 means there is none, which ends getTerminalSkill's chain.
        return (uint)sd.triggerSkill;
    }

    //子弹因为某个原因而消失，做子弹盘里的子弹数统计
    public void onBulletDestroy(BulletAction bullet, GameObject obj)
    {
        // Removing the bullet keeps getBullet from finding it after it is gone.
        bullets.Remove(bullet);
    }

    //获取相对坦克坐标
    public Vector3 getShootSpotRelativePos()
    {
        return shootSpot.transform.position - transform.position;
    }

    public ulong generateSkillSSID()
    {
        // The player id fills bits 48 and up and the counter fills bits 16 to 47, leaving the low
        // 16 bits zero for generateFollowSSID. Example: player 3 on the first call gives (3 << 48)
        // | (1 << 16).
        ulong ssid = ((ulong)player.playerID) << 48;
        skillSerialID += 1;
        return ssid | (skillSerialID << 16);
    }

    public ulong generateFollowSSID(ulong perentSSID)
    {
        followSkillSerialID += 1;
        // Adds the running follow count to the parent id: the first call with parent P gives P +
        // 1, and a later call with any parent adds the next count.
        return perentSSID + followSkillSerialID;
    }

    TankDataInfo getTankDataInfo()
    {
        TankDataInfo tdi = new TankDataInfo();

        TankController tc = player.GetComponent<TankController>();
        if (tc == null || tc.tankEntity == null)
        {
            return tdi;
        }

        // tankIDC is read from the entity as the key into TankDataInfoTable.
        uint tankID = (uint)tc.tankEntity.getDefinedProperty("tankIDC");
        string tableName = "TankDataInfoTable";
        Dictionary<int, object> dict = TableDataManager.instance.getTableData(tableName);
        if (!dict.ContainsKey((int)tankID))
        {
            Debug.LogError("坦克编号错误");
            return tdi;
        }
        object o;
        dict.TryGetValue((int)tankID, out o);
        tdi = (TankDataInfo)o;
        return tdi;
    }

    int getSkillActionType(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        return sd.attackActionType;
    }

    public SkillReleaseType getSkillReleaseType(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        return (SkillReleaseType)sd.releaseType;
    }

    // 替换的技能ID
    uint getReplaceSkillID()
    {
        // 这里要获取一下是不是改变子弹状态
        if (!player.isChangeSkill())
        {
            // 0 means no replacement, and getSkillID then uses the tank's own gun skill.
            return 0;
        }

        // 解析改变子弹的参数
        List<double> l = player.getElementParam((int)(ElementParam.replaceSkillID));
        // Only a list with exactly one value is used as the replacement id.
        if (l.Count != 1)
        {
            return 0;
        }

        return (uint)l[0];
    }

    //正常的技能id
    public uint getSkillID()
    {
        //是否替换技能
        uint id = getReplaceSkillID();
        // A replacement id takes priority over the table lookup.
        if(id != 0)
        {
            return id;
        }

        PlayerController tc = GetComponent<PlayerController>();
        uint tankID = (uint)tc.tankEntity.getDefinedProperty("tankIDC");
        string tableName = "TankDataInfoTable";
        Dictionary<int, object> dict = TableDataManager.instance.getTableData(tableName);
        if (!dict.ContainsKey((int)tankID))
        {
            Debug.LogError("坦克ID" + tankID + "不存在");
            return id;
        }
        object o;
        if (dict.TryGetValue((int)tankID, out o))
        {
            TankDataInfo tdi = (TankDataInfo)o;

            // If gunType is neither the main nor the sub gun, id stays 0.
            if (gunType == (int)GunType.MainGun)
            {
                id = (uint)tdi.mainGun;
            }
            else if (gunType == (int)GunType.SubGun)
            {
                id = (uint)tdi.vicGun;
            }
        }
        

        return id;
    }

    public static bool isComposeSkill(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        // Any entry in the compose dictionary makes the skill compound, not only a skillID list.
        if (sd.composeSkill.Count == 0)
        {
            return false;
        }

        return true;
    }

    public void castComposeSkill(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower, ulong ssid)
    {
        // This must run before the cast: it fills the shared position and direction lists, which
        // this cast copies, since a nested or later compound cast refills them.
        prepareComposeSkill(skillID, releasePos, releaseDir);
        List<Vector3> releasePosList = new List<Vector3>(composeSkillReleasePos);
        List<Vector3> dirList = new List<Vector3>(composeSkillDirList);

        // A delay of 0 fires the children at once. Otherwise a coroutine waits first, counted in
        // Unity's scaled game time.
        float delayTime = getComposeSkillDelayTime(skillID);
        if (delayTime == 0)
        {
            castComposeSkillImp(skillID, releasePos, releasePower, ssid, releasePosList, dirList);
        }
        else
        {
            StartCoroutine(delayCastComposeSkill(skillID, releasePos, releasePower, delayTime, ssid, releasePosList, dirList));
        }
    }

    /// <summary>
    /// releaseDir is not passed on here; each child takes its own direction from dirList.
    /// </summary>
    IEnumerator delayCastComposeSkill(uint skillID, 
        Vector3 releasePos, 
        float releasePower, 
        float delayTime, ulong ssid,
        List<Vector3> releasePosList, List<Vector3> dirList)
    {
        yield return new WaitForSeconds(delayTime);
        castComposeSkillImp(skillID, releasePos, releasePower, ssid, releasePosList, dirList);
    }

    void castComposeSkillImp(uint skillID, Vector3 releasePos, float releasePower, ulong ssid, List<Vector3> releasePosList, List<Vector3> dirList)
    {
        List<float> l_skill = getComposeSkillList(skillID);
        // releasePosList and dirList were built from the same compose list, so index i lines up
        // with l_skill[i].
        for (int i = 0; i < l_skill.Count; ++i)
        {
            // Each child gets its own follow id, including nested compound children, which derive
            // further ids from it.
            ulong followSSID = generateFollowSSID(ssid);

            if (isComposeSkill((uint)l_skill[i]))
            {
                // Nested compound skills re-enter here with their own copies of the shared lists.
                castComposeSkill((uint)l_skill[i],
                releasePosList[i],
                dirList[i],
                releasePower,
                followSSID);
            }
            else
            {
                castSkillImp((uint)l_skill[i],
                    releasePosList[i],
                    dirList[i],
                    releasePower,
                    followSSID);
            }
        }
    }

    float getComposeSkillDelayTime(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        Dictionary<string, List<float>> param = sd.composeSkill;

        float delayTime = 0;
        List<float> l_delayTime;
        if (param.TryGetValue("delayTime", out l_delayTime))
        {
            if (l_delayTime.Count > 0)
            {
                // Only the first value of the delayTime list is used; a missing or empty list
                // means no delay.
                delayTime = l_delayTime[0];
            }
        }
        return delayTime;
    }

    public static List<float> getComposeSkillList(uint skillID)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        Dictionary<string, List<float>>  param = sd.composeSkill;
        List<float> l_skill;
        // Returns null when the compose data has no skillID key.
        param.TryGetValue("skillID", out l_skill);
        return l_skill;
    }

    /*
     * 复合技能
     * direction 发射方向
     * angle发射角度
     * intervalLength间隔长度
     */
    void prepareComposeSkill(uint skillID, Vector3 releasePos, Vector3 releaseDir)
    {
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        Dictionary<string, List<float>> param = sd.composeSkill;

        List<float> l_skill;
        if (!param.TryGetValue("skillID", out l_skill))
        {
            return;
        }

        //发射方向
        List<float> l_direct;
        // Defaults when keys are missing: a balanced spread, angle 0 and interval 0, which put
        // every child on releaseDir.
        ComposeSkillDir dir = ComposeSkillDir.enBalance;
        if (param.TryGetValue("direction", out l_direct) && l_direct.Count > 0)
        {
            dir = (ComposeSkillDir)((int)l_direct[0]);
        }

        //发射角度
        float angle = 0;
        List<float> l_angle;
        if (param.TryGetValue("angle", out l_angle) && l_angle.Count > 0)
        {
            angle = l_angle[0];
        }

        //间隔长度
        float intervalLength = 0;
        List<float> l_intervalLength;
        if (param.TryGetValue("intervalLength", out l_intervalLength) && l_intervalLength.Count > 0)
        {
            intervalLength = l_intervalLength[0];
        }

        //初始化数据
        composeSkillDirList.Clear();
        composeSkillReleasePos.Clear();
        // pos changes only in the horizontal layout, so every other layout releases all children
        // from releasePos.
        Vector2 pos = releasePos;
        int skillNum = l_skill.Count;
        for (int i = 0; i < skillNum; ++i)
        {
            float angleZ = 0;
            Vector3 dirV;
            float distance = 0;
            if (dir == ComposeSkillDir.enBalance)       //左右对称
            {
                // Integer division pairs the children around the centre. Example: angle 15 gives
                // 0, -15, 15, -30 and 30 for i = 0 to 4.
                angleZ = ((i % 2) == 0) ? ((i + 1) / 2)*angle : -((i + 1) / 2) * angle;
            }
            else if (dir == ComposeSkillDir.enClockWise)//顺时针
            {
                // Example: angle 15 gives 0, 15 and 30 for i = 0 to 2; the next branch gives the
                // same values with the sign flipped.
                angleZ = i * (angle);
            }
            else if (dir == ComposeSkillDir.enAntiClockWise)//逆时针
            {
                angleZ = -(i * (angle));
            }
            else if (dir == ComposeSkillDir.enHorizontalDistribute) //水平分布
            {
                // Even i goes toward +x and odd i toward -x. Example: interval 2 gives offsets 0,
                // -2, +2 and -4 for i = 0 to 3; angleZ stays 0, so all children share releaseDir.
                distance = ((i + 1) / 2) * intervalLength;
                Vector2 disDir = ((i % 2) == 0) ? new Vector2(1, 0) : new Vector2(-1, 0);
                pos = (Vector2)releasePos + (disDir * distance);

                //起始点要稍微高点
                pos.y += 0.5f;
                pos = DestroyedObject.getScenePosition(pos, 0); //地面坐标修正只射击轨迹上层会不一样
            }
            // Each child's direction is releaseDir turned about z by angleZ degrees.
            dirV = (Quaternion.Euler(0, 0, angleZ)) * releaseDir;

            composeSkillDirList.Add(dirV);
            composeSkillReleasePos.Add(pos);
        }
    }

    /*
     * 进行技能释放
     * 如果是复合技能，则先算出各子弹的方向和位置再释放
     * 带动作的技能先播放动作，由事件回调释放
     */
    public void castSkill(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower, ulong ssid)
    {
        int actionType = getSkillActionType(skillID);
        // Action type 0 means the skill fires now. Any other value plays an action first, and the
        // cast resumes in eventCallBack.
        if (actionType == 0)
        {
            if (isComposeSkill(skillID))
            {
                castComposeSkill(skillID, releasePos, releaseDir, releasePower, ssid);
            }
            else
            {
                // A single bullet goes through a coroutine because its prefab may have to be
                // loaded first.
                StartCoroutine(castSkillItem(skillID, releasePos, releaseDir, releasePower, ssid));
            }
        }
        else
        {
            // Whether the skill is compound is decided later, in eventCallBack, from these stored
            // arguments.
            setTempSkillInfo(skillID, releasePos, releaseDir, releasePower, ssid);
            player.onPlaySkillAction(actionType);
        }
    }

	public void eventCallBack(int id)
	{
		// Every listener receives the event; only the tank whose playerID matches the id goes on.
		if (player == null || player.playerID != id)
		{
			return;
		}

		Debug.Log("tank" + player.playerID + "收到事件触发消息");
		if (isComposeSkill(tempSkillID))
		{
			// A compound cast takes a follow id derived from the stored one, while a single bullet
			// keeps the stored id.
			ulong ssid = generateFollowSSID(tempSSID);
			castComposeSkill(tempSkillID,
			tempReleasePos,
			tempReleaseDir,
			tempReleasePower,
			ssid);
		}
		else
		{
			StartCoroutine(castSkillItem(tempSkillID, tempReleasePos, tempReleaseDir, tempReleasePower, tempSSID));
		}
		// The pending cast is cleared once it has been fired.
		setTempSkillInfo(0, Vector3.zero, Vector3.zero, 0, 0);
	}

    void setTempSkillInfo(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower, ulong ssid)
    {
        tempSkillID = skillID;
        tempSSID = ssid;
        tempReleasePos = releasePos;
        tempReleaseDir = releaseDir;
        tempReleasePower = releasePower;
    }

    //释放子弹实际功能
    void castSkillImp(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower, ulong ssid)
    {
        // Same choice as castSkill but without the compound check; castComposeSkillImp calls it
        // only for children that are not compound.
        int actionType = getSkillActionType(skillID);
        if (actionType == 0)
        {
            StartCoroutine(castSkillItem(skillID, releasePos, releaseDir, releasePower, ssid));
        }
        else
        {
            setTempSkillInfo(skillID, releasePos, releaseDir, releasePower, ssid);
            player.onPlaySkillAction(actionType);
        }
    }

    bool skillTrigger(uint skillID)
    {
        
        SkillData sd = TableDataManager.instance.getSkillData(skillID);
        // enOnlyAddStateRelease skills do not create a bullet. They change the tank's state, and only the
        // main role's controller applies it.
        if (sd.releaseType == (int)SkillReleaseType.enOnlyAddStateRelease)
        {
            if (player.IsMainRole())
            {
                TankController tc = player.GetComponent<TankController>();
                tc.skillStateTrigger(skillID);
            }
            return true;
        }
        return false;
    }

    //创建子弹，并设置轨迹和触发方式
    IEnumerator castSkillItem(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower, ulong ssid)
    {
        SkillData skillData = TableDataManager.instance.getSkillData(skillID);

        if (skillTrigger(skillID))
        {
            Debug.Log(string.Format("castSkillItem: skillTrigger false {0} {1}", player.playerID, skillID));
            yield break;
        }

        GameObject bullet = null;
        // If the prefab is not cached, the coroutine waits for loadPrefab and looks again; a
        // second miss ends the cast.
        SkillCacheInfo pSkillPrefabObj = SkillCache.instance.getSkillPrefabObj(skillID);
        if (pSkillPrefabObj == null)
        {
            yield return StartCoroutine(SkillCache.instance.loadPrefab(skillID));
            pSkillPrefabObj = SkillCache.instance.getSkillPrefabObj(skillID);
        }

        if (pSkillPrefabObj == null)
        {
            Debug.Log(string.Format("castSkillItem: skillPrefabObj is null {0} {1}", player.playerID, skillID));
            yield break;
        }

        //play effect
        if (pSkillPrefabObj.effectObj != null)
        {
            // The caster effect runs in its own coroutine, so bullet creation does not wait for
            // the effect to be destroyed.
            StartCoroutine(playCasterEffect(pSkillPrefabObj.effectObj, skillData.effectDelayDestroyTime));
        }

        bullet = GameObject.Instantiate<GameObject>(pSkillPrefabObj.bulletObj);

        // With snow enabled, bullets tagged Comburent or PoisonCloud are destroyed before any path
        // or trigger is added.
        if (RoomManager.instance.enableSnow)
        {
            if (isComburent(bullet) || isPoisonCloud(bullet))
            {
                Debug.Log(string.Format("castSkillItem: Comburent or PoisonCloud {0} {1}", player.playerID, skillID));
                Destroy(bullet);
                yield break;
            }
        }
        
        //create skill
        GameObject pathObj = new GameObject("BulletPathObj");   //每个子弹都有一个轨迹控制 
        if (pathObj == null)
        {
            Debug.Log(string.Format("castSkillItem: BulletPathObj is null {0} {1}", player.playerID, skillID));
            Destroy(bullet);
            yield break;
        }

        //给指引使用的技能调用接口
        if (RoomManager.instance.isGuideMode())
        {
            string eventName = "guide_event_cast_skill";
            GuideSectionManager.instance.fireOutGuideEvent(eventName);
        }

        // The path object is the moving parent, and the bullet sits at its origin with no local
        // rotation, so path components move the bullet through it. BulletWindPillarTrigger later
        // lifts this parent and turns off its BulletPath.
        pathObj.transform.position = releasePos;      //发射位置（炮口位置）
        bullet.transform.SetParent(pathObj.transform, false);
        bullet.transform.localPosition = Vector3.zero;
        bullet.transform.localRotation = Quaternion.Euler(0, 0, 0);
        bullet.SetActive(true);
        // For trail players, the prefab's eff_powerup child is switched on when it exists.
        if (player.isTrail())
        {
            //弹道激活子节点
            Transform trans = bullet.transform.FindChild("eff_powerup");
            if (trans != null)
            {
                GameObject eff_powerup = trans.gameObject;
                if (eff_powerup != null)
                {
                    eff_powerup.SetActive(true);
                }
            }
        }

        BulletPath path = null;
        if (skillData.releaseType == (int)SkillReleaseType.enGunDirRelease
            || skillData.releaseType == (int)SkillReleaseType.enTeleportExplodePos)
        {
            // Gun-direction and teleport releases take the shoot spot's rotation.
            pathObj.transform.rotation = shootSpot.transform.rotation;

            if (skillData.bulletTrackType == (int)SkillTrackType.enParabolaTrack)
            {
                path = pathObj.AddComponent<BulletParabolaPath>();
            }
            else if (skillData.bulletTrackType == (int)SkillTrackType.enHarmonicTrack)
            {
                // The harmonic track combines a parabola path on the parent with a harmonic path
                // on the bullet, and both get the same starting force.
                path = pathObj.AddComponent<BulletParabolaPath>();
                BulletPath harmonicPath = bullet.AddComponent<BulletHarmonicPath>();
                if (harmonicPath != null)
                {
                    Vector2 initForce = releaseDir * releasePower;
                    harmonicPath.pushPathData(initForce, this, skillData, releasePower);
                }
                
            }
            else if (skillData.bulletTrackType == (int)SkillTrackType.enChangeTrack)
            {
                path = pathObj.AddComponent<BulletChangePath>();
            }


        }
        else if (skillData.releaseType == (int)SkillReleaseType.enAssignPosRelease)
        {
            pathObj.transform.rotation = Quaternion.Euler(releaseDir);
            if (skillData.bulletTrackType == (int)SkillTrackType.enWindDirectionTrack)
            {
                path = pathObj.AddComponent<BulletWindDirPath>();
            }
            else if (skillData.bulletTrackType == (int)SkillTrackType.enVerticalDownTrack)
            {
                path = pathObj.AddComponent<BulletVerticalDownPath>();
                ((BulletVerticalDownPath)path).playSatellite(skillData);
                ((BulletVerticalDownPath)path).setBulletEffectActive(false);
            }
            else if(skillData.bulletTrackType == (int)SkillTrackType.enFreeFallTrack)
            {
                // This component is not stored in path, so the pushPathData call below does not
                // run for it.
                pathObj.AddComponent<BulletFreeFallPath>();
            }

        }
        if(path != null)
        {
            // Example: releaseDir (0.6, 0.8, 0) and power 10 give an initial force of (6, 8).
            Vector2 initForce = releaseDir * releasePower;
            path.pushPathData(initForce, this, skillData, releasePower);
        }

        BulletAction ba = null;
        // Other trigger types add no BulletAction, so such a bullet is not added to bullets and
        // getBullet cannot find it.
        if (skillData.triggerType == (int)SkillTriggerType.enImmediatelyTrigger)  //命中后立即爆炸
        {
            ba = bullet.AddComponent<BulletImmediateExplode>();
        }
        else if (skillData.triggerType == (int)SkillTriggerType.enTankTrigger)   //限时爆炸，在一定时间后爆炸
        {
            ba = bullet.AddComponent<BulletDelayExplode>();
        }
        else if (skillData.triggerType == ((int)SkillTriggerType.enRegionTrigger)) //生成区域触发
        {
            ba = bullet.AddComponent<BulletRegionTrigger>();
        }

        if (ba != null)
        {
            ba.pushSkillData(skillData, this, ssid, releasePower);
            // The list entry is removed again through onBulletDestroy.
            bullets.Add(ba);
        }

        if (skillData.cameraFollow)
        {
            // Bullets the camera follows get a name suffix and a bulletEject event that carries
            // the bullet object.
            pathObj.name += "follow";
			KBEngine.Event.fireOut("bulletEject", new object[] { bullet });
        }
       
   }
	//播放技能在炮口处的特效
    IEnumerator playCasterEffect(GameObject effectObj, float delayDestroyTime)
    {
        // The effect is placed at the tank's own position and rotation, not at the shoot spot.
        GameObject obj = (GameObject)GameObject.Instantiate(effectObj, transform.position, transform.rotation);
        obj.SetActive(true);

        yield return new WaitForSeconds(delayDestroyTime);

        // Destroyed after the skill's effectDelayDestroyTime in seconds.
        Destroy(obj);
    }

    bool isComburent(GameObject obj)
    {
        if(obj == null)
        {
            return false;
        }
        if(obj.tag == "Comburent")
        {
            return true;
        }
        return false;
    }

    bool isPoisonCloud(GameObject obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (obj.tag == "PoisonCloud")
        {
            return true;
        }
        return false;
    }

    // Update is called once per frame
    void Update()
    {
        // Order per frame: finish the angle setup if it is still pending, move the angle only
        // while a button is held, then refresh releaseDir so it follows both the angle and the
        // mover's heading.
        if (!init)
        {
            init = initGunAnglePointer();
        }
        if (angleState != AngleState.AngleState_Nothing)
        {
            updateEjectAngle();
        }
        updateReleaseDir();
    }
}
