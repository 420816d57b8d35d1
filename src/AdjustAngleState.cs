// 值为 CastSkill.angleState, 即炮管角度每帧变化的方向
public enum AdjustAngleState
{
    eAdd = 1,
    eSub = -1,
}
