/*
 * Loads every configuration table and both language text sets when init runs, turns each table
 * into an int-keyed map of boxed rows, and hands rows out by table name afterward. init starts one
 * loadText coroutine for each entry of readers and one for each language file, then waits on all
 * of them. Each load's callback either stores a parsed table into tables or replaces
 * LocalUtil.texts or LocalImgUtil.texts. getTableData reads tables directly, so a table has to
 * finish loading before it is asked for. The skill and state getters return empty rows for ids
 * their tables lack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// 配置表: Art/datas/&lt;表名&gt;.txt, 每个是一行一个对象的 JSON 数组, 键为行结构的字段名.
/// 同时加载 LocalUtil 和 LocalImgUtil 的多语言文本.
/// </summary>
public class TableDataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the TableDataManager that wakes last becomes the instance.
    /// </summary>
    public static TableDataManager instance;

    // 表名 -> 读表方法; 键规则见各表 (没有 id 字段的表按行号, 从 1 开始)
    static readonly Dictionary<string, Func<string, Dictionary<int, object>>> readers = new Dictionary<string, Func<string, Dictionary<int, object>>>
    {
        { "TankDataInfoTable", json => rows<TankDataInfo>(json, r => r.tankID) },
        { "TankDataMaxInfoTable", json => rows<TankDataMaxInfo>(json, null) },
        { "TankDataBuyTable", json => rows<tankDataBuyInfo>(json, r => r.tankID) },
        { "ItemDataTable", json => rows<ItemDataInfo>(json, r => (int)r.itemID) },
        { "ResDataBuyTable", json => rows<resDataBuyInfo>(json, r => r.resID) },
        { "ScenesTable", json => rows<SceneDataInfo>(json, r => r.sceneID) },
        { "ScoreDataTable", json => rows<ScoreDataInfo>(json, r => r.score) },
        { "CampDataTable", json => rows<CampDataInfo>(json, r => r.campID) },
        { "DailyTaskTable", json => rows<DailyTaskDataInfo>(json, r => r.taskID) },
        { "LevelRewardTable", json => rows<LevelRewardDataInfo>(json, r => r.level) },
        { "StarRewardTable", json => rows<StarRewardDataInfo>(json, null) },
        { "StateDataTable", states },
        { "SkillDataBaseTable", json => rows<SkillData>(json, r => r.skillID) },
    };

    /// <summary>
    /// Filled by the callbacks started in init, one entry per readers key; rows are boxed so tables
    /// of different row types share one map.
    /// </summary>
    Dictionary<string, Dictionary<int, object>> tables = new Dictionary<string, Dictionary<int, object>>();

    void Awake()
    {
        instance = this;
    }

    // 所有文本同时请求, 不等前一张表读完; 登录界面预加载的面板要早早用到表
    public IEnumerator init()
    {
        // Every coroutine is started before any is awaited. Yielding each in turn then ends init
        // when the slowest load ends, and loads that already finished return at once.
        List<Coroutine> loads = new List<Coroutine>();
        foreach (KeyValuePair<string, Func<string, Dictionary<int, object>>> reader in readers)
        {
            // When the text arrives, the reader's parse result is stored under the table name,
            // replacing any earlier entry, so running init again reloads the tables.
            loads.Add(StartCoroutine(loadText(reader.Key, t => tables[reader.Key] = reader.Value(t))));
        }

        // The two language file names end in the ToString of the configured Language.
        string language = GlobalConfig.instance.Language.ToString();
        // Both language files parse into string-to-string maps that replace the whole previous
        // text maps.
        loads.Add(StartCoroutine(loadText("Language_" + language, t => LocalUtil.texts = JsonMapper.ToObject<Dictionary<string, string>>(t))));
        loads.Add(StartCoroutine(loadText("LanguageImg_" + language, t => LocalImgUtil.texts = JsonMapper.ToObject<Dictionary<string, string>>(t))));
        foreach (Coroutine load in loads)
        {
            yield return load;
        }
    }

    IEnumerator loadText(string name, Action<string> callback)
    {
        ResourceLoader res = new ResourceLoader("Art/datas/" + name + ".txt", typeof(TextAsset));
        yield return res;
        // If the loader yields no resource, reading .text throws, the callback never runs, and
        // that table stays absent from tables.
        callback(((TextAsset)res.resource).text);
    }

    /// <summary>
    /// Parses a JSON array into rows of T and keys each row by key(row); with key null, rows are
    /// numbered by position from 1.
    /// </summary>
    static Dictionary<int, object> rows<T>(string json, Func<T, int> key)
    {
        Dictionary<int, object> table = new Dictionary<int, object>();
        foreach (T row in JsonMapper.ToObject<T[]>(json))
        {
            // For a keyless table of three rows, table.Count is 0, 1 and 2 before each Add, so the
            // keys are 1, 2, 3. Dictionary.Add throws on a duplicate key, so two rows sharing an
            // id stop the whole table from loading.
            table.Add(key == null ? table.Count + 1 : key(row), row);
        }
        return table;
    }

    // element 的键是 int, JsonMapper 只能读字符串键的字典, 所以单独读
    static Dictionary<int, object> states(string json)
    {
        Dictionary<int, object> table = new Dictionary<int, object>();
        foreach (JsonData row in JsonMapper.ToObject(json))
        {
            // The element object is read out first as string keys to number lists. It is then
            // removed so the remaining fields map onto StateDataInfo.
            Dictionary<string, List<double>> element = JsonMapper.ToObject<Dictionary<string, List<double>>>(row["element"].ToJson());
            ((IDictionary)row).Remove("element");
            StateDataInfo info = JsonMapper.ToObject<StateDataInfo>(row.ToJson());
            info.element = new Dictionary<int, List<double>>();
            foreach (KeyValuePair<string, List<double>> e in element)
            {
                // Keys become ints, e.g. "3": [0.5, 1] becomes element[3] = [0.5, 1]; a
                // non-numeric key makes int.Parse throw.
                info.element.Add(int.Parse(e.Key), e.Value);
            }
            // Keyed by stateID; as in rows, a repeated stateID throws.
            table.Add(info.stateID, info);
        }
        return table;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a name not yet in tables, including a table whose load has
    /// not finished.
    /// </summary>
    public Dictionary<int, object> getTableData(string tableName)
    {
        return tables[tableName];
    }

    // 表里没有的技能也返回空的列表和字典, 调用处不判空
    public SkillData getSkillData(uint skillID)
    {
        object row;
        // An id missing from the table gives a new SkillData. The checks below give it, and any
        // table row lacking them, empty collections in place of null.
        SkillData sd = getTableData("SkillDataBaseTable").TryGetValue((int)skillID, out row) ? (SkillData)row : new SkillData();
        if (sd.trackParam == null) sd.trackParam = new Dictionary<string, List<string>>();
        if (sd.destroyParam == null) sd.destroyParam = new List<float>();
        if (sd.composeSkill == null) sd.composeSkill = new Dictionary<string, List<float>>();
        return sd;
    }

    /// <summary>
    /// Copies a JSON object's members into a dictionary by member name; null or non-object data
    /// such as arrays, numbers and strings give null rather than an empty dictionary.
    /// </summary>
    public Dictionary<string, JsonData> getDictData(JsonData data)
    {
        if (data == null || !data.IsObject)
        {
            return null;
        }
        Dictionary<string, JsonData> dict = new Dictionary<string, JsonData>();
        foreach (string key in data.Keys)
        {
            dict.Add(key, data[key]);
        }
        return dict;
    }

    StateDataInfo getState(uint stateID)
    {
        object row;
        // TryGetValue leaves row null for a missing id, and the next line turns that into a
        // default-constructed StateDataInfo, so the getters below never see null.
        getTableData("StateDataTable").TryGetValue((int)stateID, out row);
        return row == null ? new StateDataInfo() : (StateDataInfo)row;
    }

    // 没有特效时为 string.Empty
    public string getStateEffect(uint stateID)
    {
        return getState(stateID).stateEffect ?? string.Empty;
    }

    public string getStateEffectImp(uint stateID)
    {
        return getState(stateID).stateEffectImp ?? string.Empty;
    }

    public float getStateEffectDuration(uint stateID)
    {
        return getState(stateID).effectDuration;
    }

    public int getStateEffectRotate(uint stateID)
    {
        return getState(stateID).stateEffectRota;
    }
}
