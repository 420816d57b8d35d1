using UnityEngine;

/// <summary>
/// 地图预设体上名为 SceneInfo 的节点, 记录地形尺寸.
/// </summary>
public class SceneInfo : MonoBehaviour
{
    public static SceneInfo instance;

    public float terrainWidth;      //地形宽度
    public float terrainHeight;     //地形高度

    void Awake()
    {
        instance = this;
    }
}
