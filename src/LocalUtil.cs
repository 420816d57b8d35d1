using System.Collections.Generic;

/// <summary>
/// 多语言文本, 由 TableDataManager.init 按 GlobalConfig.Language 加载 (Art/datas/Language_&lt;语言&gt;.txt).
/// </summary>
public static class LocalUtil
{
    public static Dictionary<string, string> texts = new Dictionary<string, string>();

    // 缺少的键原样返回, 以便在界面上看出来
    public static string getText(string key, params object[] args)
    {
        string text;
        return texts.TryGetValue(key, out text) ? string.Format(text, args) : key;
    }

    // 服务器提示消息 ID -> 文本, 键为 "Msg.<ID>"
    public static string transformMsg(uint msgID)
    {
        return getText("Msg." + msgID);
    }
}
