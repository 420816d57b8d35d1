// 值为 CastSkill.gunType
public enum GunType
{
    MainGun = 1,    //主炮
    SubGun = 2,     //副炮
}
