/*
 * Describes how a guide ends and what follows; both types can be serialized by Unity.
 */
using System;

//引导退出模式
public enum GuideQuitMode {
    Time,
    Event,
}

//引导退出信息
[Serializable]
public struct GuideQuitInfo {
    public GuideQuitMode    quitMode;           //退出模式
    public string           quitParam;          //退出参数
    /// <summary>
    /// nextMode and nextParam reuse GuideQuitMode to describe the following guide.
    /// </summary>
    public GuideQuitMode    nextMode;           //下个引导模式
    public string           nextParam;          //下个引导参数
    public string           nextGuide;          //下个引导预设体
}
