// 值为 SkillData.triggerParam (0: 不受其他爆炸影响)
public enum enTriggerParam
{
    enTouch = 1,        //触碰就爆炸
    enCollider = 2,     //触碰才出碰撞效果
}
