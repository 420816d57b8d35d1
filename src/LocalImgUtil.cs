using System.Collections.Generic;

/// <summary>
/// 多语言图片: 键 -> Art/UI 下的图片路径 (不带 .png), 由 TableDataManager.init 加载 (Art/datas/LanguageImg_&lt;语言&gt;.txt).
/// </summary>
public static class LocalImgUtil
{
    public static Dictionary<string, string> texts = new Dictionary<string, string>();

    // 缺少的键返回 null, 调用处不加载图片
    public static string getText(string key)
    {
        string path;
        texts.TryGetValue(key, out path);
        return path;
    }
}
