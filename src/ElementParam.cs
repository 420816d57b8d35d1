// 值为 StateDataInfo.element 的键, 同 EnumStateElement
public enum ElementParam
{
    replaceSkillID = (int)EnumStateElement.EnStateElementChangeSkill,   //替换的技能ID
}
