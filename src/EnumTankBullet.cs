// 值为 Player.GetBulletType() (即 CastSkill.gunType), 同 GunType
public enum EnumTankBullet
{
    EN_TANK_BULLET_NONE = 0,    //不可用
    EN_TANK_BULLET_ZDDP = 1,    //主炮
    EN_TANK_BULLET_DNNB = 2,    //副炮
}
