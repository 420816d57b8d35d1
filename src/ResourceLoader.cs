/*
 * Runs a single resource request as a yield instruction, starting its load coroutine on
 * ResourceManager during construction. The coroutine first asks ResourceManager for a cached copy;
 * on a miss it waits on the update barrier, increments the loader barrier, maps the resource path
 * to its bundle, waits for that bundle, loads the asset by file name, stores it in the cache and
 * reads the result back through the cache. The static helpers hand requests to
 * ResourceManager.loadResource, which builds a loader and calls the callback with a non-null
 * result.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// 外部使用的资源加载器
/// This script is a yield instruction, and thus can used as the return value of a coroutine.
/// </summary>
public class ResourceLoader : CustomYieldInstruction
{
    /// <summary>
    /// Set at the end of load; keepWaiting returns its negation.
    /// </summary>
    private bool finished;
    private string resPath;
    public Type resType;
	public Vector3 position;
	public Quaternion rotation;
	/// <summary>
	/// For GameObject types this is an instantiated copy placed at position and rotation; for other
	/// types it is the asset itself; null after a failure.
	/// </summary>
	public UnityEngine.Object resource;


    /// <summary>
    /// Defaults the type to GameObject, the only case where position and rotation are used.
    /// </summary>
    public ResourceLoader(string resPath, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        init(resPath, typeof(GameObject), position, rotation);
    }

    public ResourceLoader(string resPath, Type type)
    {
        init(resPath,type,default(Vector3),default(Quaternion)); 
    }

	public ResourceLoader(string resPath, Type type, Vector3 position, Quaternion rotation)
    {
        init(resPath, type, position, rotation);
    }

    public static void loadResource(string resPath, Vector3 position, Quaternion rotation, Action<object> callback)
    {
		// The callback goes before position and rotation in the overload being called.
		ResourceLoader.loadResource (resPath, typeof(GameObject), callback, position, rotation);
    }
    
	public static void loadResource(string resPath, Type type, Action<object> callback)
	{
        ResourceLoader.loadResource(resPath, type, callback,default(Vector3), default(Quaternion));
    }

	public static void loadResource(string path, Type type, Action<object> callback, Vector3 position, Quaternion rotation)
    {
		ResourceManager.instance.loadResource(path, type, callback, position, rotation);
    }

	public static void loadUIResource(string name, Action<GameObject> callback)
    {
        if (string.IsNullOrEmpty(name) || callback == null)
        {
            return;
        }

        // For example, name "Login" becomes "Prefabs/UI/Login.prefab"; the callback is skipped
        // when nothing was loaded.
        string path = "Prefabs/UI/" + name + ".prefab";
        loadResource(path, typeof(GameObject), (o) => {
                if(o != null)
                {
                    callback(o as GameObject);
                }
            });
    }

    private void init(string resPath, Type type, Vector3 position, Quaternion rotation)
    {
        if (GlobalConfig.instance != null && !GlobalConfig.instance.forceReadResourceFromStream)
        {
        }
        finished = false;
        this.resPath = resPath;
        resType = type;
        this.position = position;
        this.rotation = rotation;
        // A Unity coroutine runs synchronously up to its first yield, so on a cache hit resource
        // and finished are already set when the constructor returns.
        ResourceManager.instance.StartCoroutine(load());
    }

    public override bool keepWaiting
    {
        get
        {
            return !finished;
        }
    }

    private void addLoaderBarrier()
    {
        ResourceLoaderBarrier barrier = ResourceManager.instance.getResourceLoaderBarrier();
        // Counts loaders in flight; ResourceManager.assetUpdate yields on this barrier before its
        // cleanup pass.
        barrier.count += 1;
    }

    private void clearLoaderBarrier()
    {
        ResourceLoaderBarrier barrier = ResourceManager.instance.getResourceLoaderBarrier();
        barrier.count -= 1;
    }

    private IEnumerator load()
    {
        // On a miss this call also creates the empty cache entry that addResourceRef fills later.
        UnityEngine.Object res = ResourceManager.instance.getResource(this);

        if (res != null)
        {
            resource = res;
            finished = true;
            yield break;
        }

        ResourceUpdateBarrier updateBarrier = ResourceManager.instance.getResourceUpdateBarrier();
        // Holds the load while a cleanup pass has the updating flag set.
        yield return updateBarrier; //等待更新完成
        // Incremented only after the update wait, and each branch below ends at
        // clearLoaderBarrier, so the count stays balanced.
        addLoaderBarrier();

        // Null when resource_info.xml has no entry for the lower-cased resource path.
        string path = ResourceManager.instance.getAssetPath(resPath);

        if (path != null)
        {
            AssetBundleInfo assetBundleInfo = ResourceManager.instance.getAssetBundle(path);
            yield return assetBundleInfo;

            if (assetBundleInfo != null && assetBundleInfo.assetBundle != null)
            {
                // The asset name inside the bundle is the file name without extension, e.g.
                // "Prefabs/UI/Login.prefab" gives "Login".
                UnityEngine.Object resObj = assetBundleInfo.assetBundle.LoadAsset(Path.GetFileNameWithoutExtension(resPath), resType);
                ResourceManager.instance.addResourceRef(resPath, getResourceName(), resObj);
                // Reading back through the cache returns a new instance for GameObjects instead of
                // the prefab asset itself.
                resource = ResourceManager.instance.getResource(this);

                if (resObj == null)
                {
                    Debug.LogError("asset load failed：" + resPath);
                }
            }
            else
            {
                Debug.LogError("读取资源包错误！！！  资源名：" + resPath);
            }
        }
        else
        {
            Debug.LogError("获取资源包路径错误！！！  资源名：" + resPath);
        }

        finished = true;
        clearLoaderBarrier();
    }

    public string getResourceName()
    {
        // Cache key; e.g. "Prefabs/UI/Login.prefab" as GameObject gives "prefabs/ui/login.prefab -
        // UnityEngine.GameObject", so one path loaded as two types makes two entries.
        return resPath.ToLower() + " - " + resType.ToString();
    }
}
