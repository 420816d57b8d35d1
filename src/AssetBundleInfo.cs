/*
 * Holds the load state and last-use time of one asset bundle, addressed by its path. A call to
 * touch starts an asynchronous load on the first request, through a coroutine hosted on
 * ResourceManager that first waits for every dependency listed in the manifest. As a yield
 * instruction it holds a waiting coroutine until the bundle is set or the load has ended. The
 * periodic update unloads the bundle once 15 seconds pass without a touch, unless WeightsMgr
 * reports that the path is kept.
 */
using UnityEngine.Networking;
using System.Collections;
using UnityEngine;

public class AssetBundleInfo : CustomYieldInstruction
{
    private const bool useSync = false;
    /// <summary>
    /// Seconds of inactivity, measured with realtimeSinceStartup, after which update calls unLoad.
    /// </summary>
    private const int unloadTime = 15;

    public AssetBundle assetBundle;
    public float time;
    public string path;
    public bool loaded;
    private bool loading;

    public AssetBundleInfo(string path)
    {
        this.path = path;
        time = Time.realtimeSinceStartup;
        loaded = false;
        loading = false;
    }
    public override bool keepWaiting
    {
        get
        {
            // A failed load sets loaded while assetBundle stays null, so it also ends the wait;
            // callers must check assetBundle themselves.
            return !assetBundle && !loaded;
        }
    }

    /// <summary>
    /// 摸一摸它，让它活着
    /// </summary>
    public void touch()
    {
        // The condition is false only while a load is in flight, so recording is skipped for
        // repeat touches during loading; the first touch (both flags false) records and then
        // starts the load.
        if (loaded || !loading)
        {
            if (WeightsMgr.instance)
            {
                WeightsMgr.instance.recordAssetBundle(path);
            }
        }

        // An already loaded or in-flight bundle only gets its timestamp refreshed, which postpones
        // unloading by another 15 seconds.
        if (loaded || loading)       
        {
            time = Time.realtimeSinceStartup;
            return;
        }

        loading = true;
        // The coroutine runs on ResourceManager because this class is not a MonoBehaviour.
        ResourceManager.instance.StartCoroutine(loadAsync());
    }

    private void loadSync()
    {
        //load dependency
        string[] arr = ResourceManager.instance.getDependences(path);
        foreach (string subPath in arr)
        {
            // Each dependency is requested through the manager, which also touches it and
            // refreshes its own timer.
            ResourceManager.instance.getAssetBundle(subPath);
        }

        string filePath = ResourceManager.instance.getResourceRealPath(path);
        assetBundle = AssetBundle.LoadFromFile(filePath);

        if (!assetBundle)
        {
            Debug.Log("load failed " + filePath);
        }

        loaded = true;
        loading = false;
        time = Time.realtimeSinceStartup;
    }

    private IEnumerator loadAsync()
    {
        //load dependency
        string[] arr = ResourceManager.instance.getDependences(path);
        foreach (string subPath in arr)
        {
            if(!string.IsNullOrEmpty(subPath))
                yield return ResourceManager.instance.getAssetBundle(subPath);
        }

        string filePath = ResourceManager.instance.getResourceRealPath(path);
        AssetBundleCreateRequest reqUnityAb = AssetBundle.LoadFromFileAsync(filePath);

        yield return reqUnityAb;

        if (reqUnityAb == null || reqUnityAb.assetBundle == null)
        {
            Debug.Log("load failed " + filePath);
        }
        else
        {
            assetBundle = reqUnityAb.assetBundle;
        }

        loaded = true;
        loading = false;
        // The unload countdown starts when loading ends, not when it was requested.
        time = Time.realtimeSinceStartup;
    }

    public void unLoad()
    {
        // Bundles that are not loaded, including ones still loading, are left alone.
        if (!loaded)
        {
            return;
        }

        if (WeightsMgr.instance && WeightsMgr.instance.isKeepAssetBundle(path))
        {
            return;
        }

        // Clearing both flags lets the next touch reload the bundle from file.
        loading = false;
        loaded = false;

        if (assetBundle)
        {
            // Unload(false) releases the bundle but leaves objects already loaded from it alive.
            assetBundle.Unload(false);
        }
        assetBundle = null;
    }

    public void update()
    {
        if (Time.realtimeSinceStartup - time >= unloadTime)
        {
            unLoad();
        }
    }
}
