/*
 * Describes a status: its ID, name, per-key parameter lists, and the effect visuals and timing.
 */
using System.Collections.Generic;
using UnityEngine;

//状态数据类
public struct StateDataInfo {
    public int stateID;                                 //状态ID
    public string           stateName;                  //状态名称
    /// <summary>
    /// Each int key maps to its own list of double parameters.
    /// </summary>
    public Dictionary<int, List<double>>  element;              //单项状态参数
    public int              stateEffectRota;            //特效朝向
    public string           stateEffect;                //状态效果地址
    public string stateEffectImp;                //个人状态效果地址
    public float            effectDuration;             //特效持续时间
    /// <summary>
    /// Only two values are described: 0 plays the effect once, 1 keeps playing it.
    /// </summary>
    public int              playType;                   //播放类型(0:状态一次性播放完，1:状态播放特效一直播放)
}
