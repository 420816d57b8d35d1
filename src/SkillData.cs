using System.Collections.Generic;

//技能数据
public struct SkillData {
    /// <summary>
    /// A default SkillData has null lists and dictionaries; check them before use.
    /// </summary>
    public int	            skillID;                //技能ID
    public string           skillName;              //技能名称
    public string           perfabName;             //资源地址
    public int              attackActionType;       //攻击动作类型
    public int              releaseType;            //技能释放类型
    /// <summary>
    /// Copying the struct shares this list, so edits appear in every copy.
    /// </summary>
    public List<int>        releaseParam;           //技能释放参数
    public int              duration;               //技能持续时间
    public int              triggerType;            //技能触发类型
    public int              triggerParam;           //技能触发参数
    public List<int>        status;                 //技能添加状态参数
    public int              triggerSkill;           //触发技能ID
    public int              bulletTrackType;        //轨迹类型
    /// <summary>
    /// Reading a missing key throws KeyNotFoundException; TryGetValue avoids that.
    /// </summary>
    public Dictionary<string, List<string>>                 trackParam;             //轨迹参数
    public string           skillEffect;            //技能效果地址
    public float            effectDelayDestroyTime; //技能效果延时销毁时间
    public List<float>      hurtParam;              //技能伤害参数
    public string           destroyPerfab;          //破坏地形预设体
    public bool             checkDestroyTerrain;    //检测Y轴坐标是否一致，不一致不破坏地形
    public List<float>      destroyParam;           //破坏地形参数
    public Dictionary<string, List<float>> composeSkill;   //合体技能
    public bool             hasHurt;                //有伤害
    public bool             cameraFollow;           //有摄像机剧情
    public bool             delayCollider;          //延时碰撞
    public bool             ignoreWindPillar;       //忽略风柱的影响
}


//技能释放类型
public enum SkillReleaseType {
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers unchanged.
    /// </summary>
    enReleaseNone = 0,          //无类型
    enGunDirRelease = 1,        //沿着炮管方向释放
    enAssignPosRelease = 2,     //在指定的位置释放
    enOnlyAddStateRelease = 3,  //仅添加状态
    enTeleportExplodePos = 4,   //传送到爆炸位置
    enFirePillarRelease = 5,    //火柱释放
    enWindPillarRelease = 6,    //风柱释放
}

//技能轨迹类型
public enum SkillTrackType {
    /// <summary>
    /// enTrackNone is 0, the value of an unset track type.
    /// </summary>
    enTrackNone = 0,            //无类型
    enParabolaTrack = 1,        //抛物线
    enHarmonicTrack = 2,        //谐波(假)
    enChangeTrack = 3,          //特殊转向(假)
    enWindDirectionTrack = 4,   //特殊转向
    enVerticalDownTrack = 5,    //垂直下落
    enFreeFallTrack = 6,   		//自由落体
}

//技能触发类型
public enum SkillTriggerType {
    /// <summary>
    /// enTriggerNone is 0, the value of an unset trigger type.
    /// </summary>
    enTriggerNone = 0,          //无类型
    enImmediatelyTrigger = 1,   //立即触发
    enTankTrigger = 2,          //坦克触发
    enRegionTrigger = 3,        //范围触发(假)
}

//合体技能方向
public enum ComposeSkillDir {
    /// <summary>
    /// enBalance is 0, so an unset direction reads as balance.
    /// </summary>
    enBalance = 0,              //平衡
    enClockWise = 1,            //顺时针
    enAntiClockWise = 2,        //逆时针
    enHorizontalDistribute = 3, //水平分布
}
