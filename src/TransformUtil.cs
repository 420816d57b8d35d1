using UnityEngine;

/// <summary>
/// 按路径查找子节点上的组件; Transform 扩展方法同名.
/// </summary>
public static class TransformUtil
{
    //查找子节点组件, 找不到时 log 为 true 则报错, 返回 null
    public static T findChild<T>(this Transform root, string path, bool log = true) where T : Component
    {
        Transform child = root.Find(path);
        if (child == null)
        {
            if (log)
            {
                Debug.LogError(root.name + " 找不到子节点 " + path);
            }
            return null;
        }
        return child.GetComponent<T>();
    }

    //获取组件, 没有则添加
    public static T addComponent<T>(this Transform trans) where T : Component
    {
        T comp = trans.GetComponent<T>();
        if (comp == null)
        {
            comp = trans.gameObject.AddComponent<T>();
        }
        return comp;
    }
}
