/// <summary>
/// A default instance has null paths and zero hp, power and angles.
/// </summary>
public struct TankDataInfo {
    public int      tankID;                 // Tank ID
    public string   name;                   // Tank 名称
    public string   tankPerfab;             // Tank 资源路径
    public string   tankIcon;               // Tank 图标
    public string   tankSelectIcon;         // Tank 选中图片地址
    public string   tankDisableIcon;        // Tank 未开启图片地址
    public string   tankAnimotion;          // Tank 动画地址
    public int      tankGroup;              // Tank 组
    public float    hp;                     // 血量上限
    public float    maxPower;               // 最大蓄力值
    public int      mainCost;               // 主炮计算消耗
    public int      vicCost;                // 副炮计算消耗
    /// <summary>
    /// Gun Ids are int here while ItemDataInfo.skillID is uint, so cast when comparing them.
    /// </summary>
    public int      mainGun;                // 主炮Id
    public int      vicGun;                 // 副炮Id
    public float    moveDist;               // 每次 行动的移动距离
    public float    mainGunHurt;            // 主炮伤害 (1 - 3)
    public float    vicGunHurt;             // 副炮伤害
    public float    minGunAngle;            // 炮的最小角度
    public float    maxGunAngle;            // 炮的最大角度
    public float    maxObscaleAngle;        // 坡度上限
    public string   mainGunIcon;            // 主炮图标的名字
    public string   vicGunIcon;             // 副炮图标的名字
}

/// <summary>
/// All maxima are zero in a default instance; float division by zero yields Infinity or NaN.
/// </summary>
public struct TankDataMaxInfo
{
	public float	hpMax;
	public float	moveDistMax;
	public float	maxPowerMax;
	public float	gunAngleMax;
	public float	mainGunHurtMax;
	public float	vicGunHurtMax;
}
