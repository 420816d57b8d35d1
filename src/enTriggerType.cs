// 值为 SkillData.triggerType, 与 SkillTriggerType 同一编号
public enum enTriggerType
{
    enTriggerCastSkillWhenStop = (int)SkillTriggerType.enTankTrigger,   //停止后释放触发技能
    enTriggerCastSkill = (int)SkillTriggerType.enRegionTrigger,         //触发时释放触发技能
}
