//爆炸触发类型
public enum enExplodeTrigger {
    /// <summary>
    /// Zero maps to the none member, which is the value of an unset trigger.
    /// </summary>
    enExplodeTriggerNone = 0,       //无类型
    enTriggerDestroy = 1,           //触发破坏
    enTriggerExplode = 2,           //触发爆炸
}
