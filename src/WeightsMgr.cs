/*
 * Counts how often prefabs and asset bundles are used and keeps the most-used names of each kind,
 * storing them in Weights.xml under persistentDataPath. Awake sets the singleton, loads the file
 * into two WeightsInfo objects and starts two loops. Every three minutes each WeightsInfo re-ranks
 * if it has seen new uses, and every six minutes the file is rewritten if any re-rank happened.
 * WeightsInfo buffers the names passed to record for three seconds, in a coroutine run on
 * WeightsMgr.instance, then adds one to each buffered name's weight. isKeep always keeps defaults
 * and never keeps noKeeps; any other name must rank within the top keepCount of the current
 * weights.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using UnityEngine;

//按照权重分配，保存策略
public class WeightsMgr:MonoBehaviour
{
    public static WeightsMgr instance { get; private set; }
    private const int updateTime = 3;
    /// <summary>
    /// Set when a re-rank has happened since the last save; save clears it.
    /// </summary>
    private bool isConfigChanged = false;

    private WeightsInfo prefab = null;
    private WeightsInfo assetBundle = null;

    private void Awake()
    {
        instance = this;
        // Runs before the loops start, so both WeightsInfo objects exist by the time the loops
        // read them.
        load();

        StartCoroutine(checkWeights());
        StartCoroutine(checkConfig());
    }

    #region 加载
    private void load()
    {
        string path = getPath();
        XElement element = null;

        if (File.Exists(path))
        {
            using (var stream = File.Open(path, FileMode.Open))
            {
                using (var reader = XmlReader.Create(stream))
                {
                    element = XElement.Load(reader);
                    Debug.Log("加载完成：" + path + "    \n" + element.ToString());
                }
            }
        }
        else
        {
            Debug.Log("加载失败：" + path);
        }
        // Both objects read the same root; when the file is missing, element stays null and they
        // start with no weights and no ranking query.
        prefab = new WeightsInfo(element, "prefab", new string[] 
        { "prefabs/ui/main/mainpanel.prefab", "prefabs/ui/fight/controlpanel.prefab", "prefabs/ui/fight/gamechatpanel.prefab", }
        , new string[] 
        { "prefabs/ui/login/loginpanel.prefab"}
        );
        // The constructor ranks with the default keepCount of 40; the 16 set here takes effect
        // only at the next update.
        prefab.keepCount = 16;

        assetBundle = new WeightsInfo(element, "assetbundle", new string[] { "art_font.ab" }, null);
        assetBundle.keepCount = 8;
    }
    #endregion

    /// <summary>
    /// 每3分钟检测一次
    /// 把缓存存入有序的列表中
    /// </summary>
    /// <returns></returns>
    private IEnumerator checkWeights()
    {
        while (true)
        {
            // WaitForSeconds uses scaled time, so a time scale of zero pauses this loop and the
            // save loop.
            yield return new WaitForSeconds(60 * 3);

            // | (not ||) re-ranks the asset bundles too when the prefabs changed.
            isConfigChanged |= ((prefab != null && prefab.tryUpdate()) | (assetBundle != null && assetBundle.tryUpdate()));
        }
    }

    private IEnumerator checkConfig()
    {
        while (true)
        {
            // Saves only after a re-rank; record calls alone never trigger a save.
            yield return new WaitForSeconds(60 * 6);
            if (isConfigChanged)
            {
                save();
            }
        }
    }
        
    #region 生成xml
    private string getTime()
    {
        DateTime time = DateTime.Now;
        // Local time, zero-padded, written to the root's updatetime attribute; load does not read
        // it back.
        return string.Format("{0:D4}.{1:D2}.{2:D2} {3:D2}:{4:D2}:{5:D2}", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
    }

    private string getPath()
    {
        return Application.persistentDataPath + "/Weights.xml";
    }

    public void save()
    {
        // Each WeightsInfo appends elements named after its own nodeName, so both kinds share one
        // root.
        XElement root = new XElement("root", new XAttribute("updatetime", getTime()));
        if (prefab != null)
        {
            prefab.save(root);
        }
        if (assetBundle != null)
        {
            assetBundle.save(root);
        }

        string path = getPath();
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8, Indent = true }))
        {
            root.Save(writer);
        }
        Debug.Log(root.ToString());
        isConfigChanged = false;
    }
    #endregion

    public void recordPrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (prefab == null)
        {
            return;
        }
        prefab.record(name);
    }

    public void recordAssetBundle(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (assetBundle == null)
        {
            return;
        }
        assetBundle.record(name);
    }

    public bool isKeepPrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        if (prefab == null)
        {
            return false;
        }
        return prefab.isKeep(name);
    }

    public bool isKeepAssetBundle(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        if (assetBundle == null)
        {
            return false;
        }
        return assetBundle.isKeep(name);
    }

    /// <summary>
    /// keepCount changes by 5 per call with no lower bound and is applied at the next update; a
    /// negative count makes Take return nothing.
    /// </summary>
    public void testUpdateKeepCount(bool isPrefab, bool isAdd)
    {
        if (isPrefab)
        {
            if (prefab != null)
            {
                if (isAdd)
                {
                    prefab.keepCount += 5;
                }
                else
                {
                    prefab.keepCount -= 5;
                }
                Debug.Log("改变prefab KeepCount:" + prefab.keepCount);
            }
        }
        else 
        {
            if (assetBundle != null)
            {
                if (isAdd)
                {
                    assetBundle.keepCount += 5;
                }
                else
                {
                    assetBundle.keepCount -= 5;
                }
                Debug.Log("assetBundle KeepCount:" + assetBundle.keepCount);
            }
        }
    }
}


/// <summary>
/// Holds the use counts for one resource kind, stored under one XML element name.
/// </summary>
public class WeightsInfo
{
    /// <summary>
    /// Maps a lowercased name to its use count.
    /// </summary>
    private Dictionary<string, long> weights = new Dictionary<string, long>();

    public int keepCount = 40;//保存数量
    //开始就保留的，下载不要存储
    private IEnumerable<string> defaults = null;
    private IEnumerable<string> noKeeps = null;

    /// <summary>
    /// A deferred query built by update: each isKeep call sorts the current weights again, and only
    /// the count is fixed when update runs.
    /// </summary>
    private IEnumerable<string> keeps = null;//保留根据权重排序的keepCount资源
    private List<string> caches = new List<string>();//每3秒保存缓存中的一次，避免缓存的太多
    private bool isChanged = false;//有变化
    private string nodeName = null;

    public WeightsInfo(XElement root, string nodeName, IEnumerable<string> defaults, IEnumerable<string> noKeeps)
    {
        this.nodeName = nodeName;
        this.defaults = defaults;
        this.noKeeps = noKeeps;

        if (root != null)
        {
            // Descendants matches nodeName at any depth, and weights for a name that appears more
            // than once are summed.
            foreach (XElement node in root.Descendants(nodeName))
            {
                // Attribute returns null when there is no name attribute, and reading .Value on it
                // then throws.
                string name = node.Attribute("name").Value.ToLower();
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (isDefault(name))
                {
                    continue;
                }
                if (isNoKeep(name))
                {
                    continue;
                }
                long weights = (long)node.Attribute("weights");
                if (this.weights.ContainsKey(name))
                {
                    this.weights[name] += weights;
                }
                else
                {
                    this.weights.Add(name, weights);
                }
            }
            update();
        }
    }

    private bool isDefault(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        // Count() enumerates the whole sequence on every call.
        if (defaults == null || defaults.Count() == 0)
        {
            return false;
        }
        return defaults.Contains(name);
    }

    private bool isNoKeep(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            // Empty names count as no-keep, the opposite of isDefault.
            return true;
        }
        if (noKeeps == null || noKeeps.Count() == 0)
        {
            return false;
        }
        return noKeeps.Contains(name);
    }

    private IEnumerator delayRecord()
    {
        // Each name recorded during these three seconds gains exactly one, however often it was
        // recorded; example: "a", "a", "b" adds 1 to a and 1 to b.
        yield return new WaitForSeconds(3);
        if (caches.Count == 0)
        {
            yield break;
        }
        caches.ForEach(delegate(string a)
        {
            if (weights.ContainsKey(a))
            {
                // Stops at long.MaxValue instead of wrapping around.
                if (weights[a] < long.MaxValue)
                {
                    weights[a] += 1;
                }
            }
            else
            {
                weights.Add(a, 1);
            }
        });
        caches.Clear();
        // Only the ranking waits for tryUpdate; the weights themselves have already changed.
        isChanged = true;
    }

    public bool tryUpdate()
    {
        if (isChanged)
        {
            update();
            isChanged = false;
            return true;
        }
        return false;
    }

    public void update()
    {
        // Example: with weights a=5, b=3, c=9 and keepCount 2, the query yields c, then a.
        keeps = weights.OrderByDescending(a => a.Value).Take(keepCount).Select(b => b.Key);
    }

    public void record(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        name = name.ToLower();
        if (isNoKeep(name))
        {
            return;
        }
        if (isDefault(name))
        {
            return;
        }
        if (caches.Contains(name))
        {
            return;
        }
        // Only the first name in a batch starts the timer, and WeightsMgr.instance must exist
        // because the coroutine runs on it.
        if (caches.Count == 0)
        {
            WeightsMgr.instance.StartCoroutine(delayRecord());
        }
        caches.Add(name);
    }

    public bool isKeep(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        name = name.ToLower();
        if (isNoKeep(name))
        {
            return false;
        }
        if (isDefault(name))
        {
            // Defaults are kept without any weight, and a name on both lists is treated as no-keep
            // because that check runs first.
            return true;
        }
        if (keeps == null)
        {
            return false;
        }
        return keeps.Contains(name);
    }

    public void save(XElement root)
    {
        if (root == null)
        {
            return;
        }
        if (weights == null)
        {
            return;
        }
        // Written highest weight first; the order does not matter for load, which sums by name.
        foreach (var element in weights.OrderByDescending(a => a.Value))
        {
            string name = element.Key.ToLower();
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }
            if (isNoKeep(name))
            {
                continue;
            }
            if (isDefault(name))
            {
                continue;
            }
            XElement node = new XElement(nodeName, new XAttribute("name", name), new XAttribute("weights", element.Value));
            root.Add(node);
        }
    }
}
