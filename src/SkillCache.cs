/*
 * Caches bullet, explosion and skill-effect prefabs per skill ID for the tanks in the room,
 * reached through the static instance set in Awake. preLoadSkillPrefab gathers the main and
 * secondary gun skills of every engine entity, splitting compose skills into their parts, then
 * loads them one at a time with loadPrefab. getSkillPrefabObj returns the cached SkillCacheInfo or
 * null. Loaded objects stay inactive under a single node_root object, and OnDestroy calls destroy
 * on every cached entry.
 */
using UnityEngine;
using System.Collections;
using KBEngine;
using System.Collections.Generic;

public class SkillCache : MonoBehaviour
{


    private Dictionary<uint, SkillCacheInfo> skillObjDict = new Dictionary<uint, SkillCacheInfo> ();
    /// <summary>
    /// May hold the same skill more than once; loadPrefab skips IDs already cached.
    /// </summary>
    private List<uint> skillIDList = new List<uint>();

    public static SkillCache instance;

    GameObject nodeRoot;
	// Use this for initialization
	void Awake ()
    {
        instance = this;
	}

    void Start()
    {
     
    }

    void OnDestroy()
    {
        foreach (SkillCacheInfo value in skillObjDict.Values)
        {
            if (value != null)
            {
                value.destroy();
            }
        }
    }
    public IEnumerator preLoadSkillPrefab()
    {
        // A non-empty list means preloading already ran, so a second call returns at once.
        if (skillIDList.Count > 0)
        {
            yield break;
        }

        Dictionary<int, object> tankDataInfoDict = TableDataManager.instance.getTableData("TankDataInfoTable");
        foreach (var entity in KBEngineApp.app.entities)
        {
            // Every entity must carry tankIDC, and its ID must exist in TankDataInfoTable, or the
            // lookup throws.
            int tankID = (int)(uint)entity.Value.getDefinedProperty("tankIDC");

            TankDataInfo tankInfo = (TankDataInfo)tankDataInfoDict[tankID];

            addSkillList((uint)tankInfo.mainGun);
            addSkillList((uint)tankInfo.vicGun);

        }
        foreach (uint skillID in skillIDList)
        {
            yield return StartCoroutine(loadPrefab(skillID));
        }
    }

    void addSkillList(uint skillID)
    {
        if (CastSkill.isComposeSkill(skillID))
        {
            List<float> skillList = CastSkill.getComposeSkillList(skillID);
            foreach (float skillItemID in skillList)
            {
                skillIDList.Add((uint)skillItemID);
            }
            return;

        }
        else
        {
            skillIDList.Add(skillID);
        }
    }

    IEnumerator getGameObject(string path,System.Action<GameObject> call)
    {
        ResourceLoader res = new ResourceLoader(path,typeof(GameObject));
        // Waits on the loader only when the resource is not already there. The callback runs only
        // on success, so a failed load leaves that SkillCacheInfo field null.
        if (res == null || res.resource == null)
        {
            yield return res;
        }
         if (res.resource != null)
         {
            GameObject o = (GameObject)res.resource;
            o.SetActive(false);
            if (nodeRoot == null)
            {
                nodeRoot = new GameObject("node_root");
            }
            o.transform.SetParent(nodeRoot.transform);
            if (call != null)
            {
                call(o);
            }
        }
    }

    public IEnumerator loadPrefab(uint skillID )
    {
        if (skillObjDict.ContainsKey(skillID))
        {
            yield break;
        }
        SkillData data = getSkillData(skillID);
        SkillCacheInfo skillInfo = new SkillCacheInfo(); 
        
        yield return StartCoroutine(getGameObject("Prefabs/Effect/Bullet/" + data.perfabName + ".prefab",(GameObject o)=>
        {
            skillInfo.bulletObj = o;
        }));
        //创建爆炸
        if (data.destroyPerfab != string.Empty)
        {
            yield return StartCoroutine(getGameObject("Prefabs/Effect/Exploison/" + data.destroyPerfab + ".prefab",(GameObject o)=>{

                skillInfo.destroyObj = o;
            }));
		}
		//创建射击特效
        if (data.skillEffect != string.Empty)
        {
            yield return StartCoroutine(getGameObject("Prefabs/Effect/SkillEffect/" + data.skillEffect + ".prefab",(GameObject o)=>{

                skillInfo.effectObj = o;
                
            }));
        }

        // Rechecked after the yields, since another loadPrefab for the same ID can finish in the
        // meantime; the first stored entry is kept.
        if (skillObjDict.ContainsKey( skillID))
        {

            yield break;
        }
        skillObjDict.Add(skillID, skillInfo);

    }

    /// <summary>
    /// Returns a default SkillData when the ID is missing from SkillDataBaseTable.
    /// </summary>
    SkillData getSkillData(uint skillID)
    {
        SkillData result;
        result  = new SkillData();
        string tableType = "SkillDataBaseTable";
        Dictionary<int, object> skillTable = TableDataManager.instance.getTableData(tableType);
        if (!skillTable.ContainsKey( (int)skillID))
        {
            return result;
        }
        object item;
        skillTable.TryGetValue( (int)skillID , out item);
        result = (SkillData)item;

        return result;
     
    }

    public SkillCacheInfo getSkillPrefabObj( uint skillID )
    {
        SkillCacheInfo result;

        if (skillObjDict.TryGetValue(skillID, out result))
        {
            return result;
        }
        return null;
    }
}
