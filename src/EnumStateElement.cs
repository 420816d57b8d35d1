// 值为 StateDataInfo.element 的键
public enum EnumStateElement
{
    /// <summary>
    /// Starts at 1, and each value must equal an integer key parsed from a state row's element
    /// object.
    /// </summary>
    EnStateElementForbidMove = 1,   //禁止移动
    EnStateElementDoubleSkill = 2,  //连发
    EnStateElementChangeSkill = 3,  //替换技能
    EnStateElementLockGunAngle = 4, //锁定炮管角度
    EnStateElementAddPower = 5,     //加能量
    EnStateElementHide = 6,         //隐身
    EnStateElementTrail = 7,        //弹道强化
    EnStateElementFogGas = 8,       //迷雾
}
