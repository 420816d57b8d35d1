/*
 * Singleton MonoBehaviour at the centre of loading: it owns the bundle cache, the resource cache,
 * the resource-to-bundle map and the two barriers that keep loads and cleanup apart. init must
 * finish before loads begin; it reads resource_info.xml and then the AssetBundleManifest from
 * StreamingAssets. Every 180 seconds assetUpdate waits on the loader barrier, sets the update
 * flag, ages every cached resource and bundle, runs Resources.UnloadUnusedAssets and clears the
 * flag. loadResource is the callback entry point that drives a ResourceLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

public class ResourceManager : MonoBehaviour {
	/// <summary>
	/// Seconds between cleanup passes in assetUpdate.
	/// </summary>
	private const int resUpdateInterval = 180;
	public static ResourceManager instance = null;
	private AssetBundleManifest manifest;
    public string version;

	/// <summary>
	/// Keyed by lower-cased bundle path.
	/// </summary>
	private Dictionary<string,AssetBundleInfo> assetBundles = new Dictionary<string, AssetBundleInfo>();
	/// <summary>
	/// Maps lower-cased resource file paths to lower-cased bundle names, filled from
	/// resource_info.xml.
	/// </summary>
	private Dictionary<string,string> res2Asset = new Dictionary<string, string> ();
	/// <summary>
	/// Keyed by ResourceLoader.getResourceName, i.e. lower-cased path plus type name.
	/// </summary>
	private Dictionary<string,ResourceRef> resources = new Dictionary<string, ResourceRef> ();
	private ResourceUpdateBarrier resourceUpdateBarrier = new ResourceUpdateBarrier();
	private ResourceLoaderBarrier resourceLoaderBarrier = new ResourceLoaderBarrier();

    private void Awake()
    {
        // Code that reads instance before this Awake runs gets null.
        instance = this;
        Caching.CleanCache();
        // The cleanup loop starts now but its first pass comes only after 180 seconds.
        StartCoroutine(assetUpdate());
	}

	//用来加载 resource_info.xml 和 Manifest 文件
	public IEnumerator init () {
		if (GlobalConfig.instance != null) {
			if (!GlobalConfig.instance.forceReadResourceFromStream) {
				
			}
		}

		// Run one after the other: first the path map, then the manifest.
		yield return StartCoroutine (loadRes2Asset ());
		yield return StartCoroutine (loadManifest ());
	}

	public AssetBundleInfo getAssetBundle(string path) {
		// Lower-casing makes "UI/Main" and "ui/main" share one entry.
		path = path.ToLower ();

		AssetBundleInfo bundleInfo; 
		if(assetBundles.TryGetValue(path,out bundleInfo)) {
		}else {
			bundleInfo = new AssetBundleInfo (path);
			assetBundles.Add (path,bundleInfo);
		}

		// Every request touches the bundle, which starts loading a new or unloaded bundle and
		// otherwise refreshes its timer; the returned object can be yielded on.
		bundleInfo.touch ();
		return bundleInfo;
	}

	public UnityEngine.Object getResource(ResourceLoader resLoader) {
		string resName = resLoader.getResourceName ();

		if (!resources.ContainsKey (resName)) {
			// A placeholder is created on the first request, before anything is loaded, so
			// addResourceRef has an entry to fill.
			resources.Add(resName,new ResourceRef());
		}
			
		return resources[resName].getResource(resLoader.position,resLoader.rotation);

	}
		
	public void addResourceRef(string resPath, string resName, UnityEngine.Object res) {
		// Only entries already created by getResource are filled; other keys are logged and
		// ignored.
		if (!resources.ContainsKey (resName)) {
			Debug.Log ("资源出错，不可能走到这里来！！！" + resName);
			return;
		}

		resources [resName].init (resPath, res);
	}

	public string getAssetPath(string path) {
		string assetPath;
        // TryGetValue leaves assetPath null for unknown paths.
        res2Asset.TryGetValue(path.ToLower(), out assetPath);
		return assetPath;
	}

	private IEnumerator loadRes2Asset () {
		string path = this.getResConfigPath ();
		Debug.Log ("获取文件路径：   path " + path);

		using (WWW www = new WWW (path)) {
			yield return www;

			using (Stream stream = new MemoryStream (www.bytes)) {

				using (TextReader reader = new StreamReader (stream)) { 
					XElement resources = XElement.Load (reader);

					// The root needs a version attribute and each resource element needs file and
					// ab attributes; a repeated file value makes Dictionary.Add throw.
					version = resources.Attribute ("version").Value;

					foreach (XElement resource in resources.Descendants("resource")) {
						res2Asset.Add (resource.Attribute ("file").Value.ToLower (), resource.Attribute ("ab").Value.ToLower ());
					}

				}

			}
		}
	}
		
	private IEnumerator loadManifest () {
		//读取 manifest 
		string mainifestPath = this.getMainfestPath ();

		using (WWW www = new WWW (mainifestPath)) {
			yield return www;

			// The manifest bundle is read from memory, its manifest asset taken, and the bundle
			// unloaded with false so the manifest object stays usable.
			AssetBundle ab = AssetBundle.LoadFromMemory (www.bytes);
			manifest = ab.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");
			Debug.Log ("加载 manifest 成功 " + manifest.name);
			ab.Unload (false);
		}

	}
		
	public string[] getDependences(string res) {
		if (!manifest) {
			Debug.Log ("加载太早了 " + res);
			return null;
		}
		// GetAllDependencies returns direct and indirect dependencies.
		return manifest.GetAllDependencies (res);
	}

	private string getMainfestPath() {
		// The manifest file is named after the platform folder, giving
		// StreamingAssets/Android/Android.
		return Application.streamingAssetsPath + "/" + ResourceManager.getPlatformFolder () + "/" + ResourceManager.getPlatformFolder ();
	}

	private string getResConfigPath() {
        return Application.streamingAssetsPath + "/" + ResourceManager.getPlatformFolder() + "/resource_info.xml";
    }

	public string getResourceRealPath(string path) {
        // Application.dataPath plus "!assets/" points into the packaged StreamingAssets on
        // Android, a form that AssetBundle.LoadFromFile can open.
        return Application.dataPath+ "!assets/" + ResourceManager.getPlatformFolder() + "/" + path;
    }

	private static string getPlatformFolder() {
		return "Android";
	}

	public ResourceLoaderBarrier getResourceLoaderBarrier() {
		return resourceLoaderBarrier;
	}

	public ResourceUpdateBarrier getResourceUpdateBarrier(){
		return resourceUpdateBarrier;
	}

	private void addUpdateBarrier() {
		resourceUpdateBarrier.updating = true;
	}

	private void clearUpdateBarrier() {
		resourceUpdateBarrier.updating = false;
	}

	private IEnumerator assetUpdate () {
		while (true) {
			//update
			yield return new WaitForSeconds (resUpdateInterval);

			ResourceLoaderBarrier loaderBarrier = this.getResourceLoaderBarrier ();
			// New loaders wait on the update flag set next, so loads and the cleanup pass are kept
			// from overlapping.
			yield return loaderBarrier;

			addUpdateBarrier ();

			// Resources drop their references first, so the UnloadUnusedAssets call below can free
			// what they released.
			foreach (ResourceRef resRef in this.resources.Values) {
				resRef.update ();
			}

			foreach (AssetBundleInfo bundleInfo in this.assetBundles.Values) {
				bundleInfo.update ();
			}

			yield return Resources.UnloadUnusedAssets ();
			// The update flag is cleared only after UnloadUnusedAssets completes.
			clearUpdateBarrier ();
		}
	}

	//释放资源
	public void clear() {
		
		foreach (AssetBundleInfo bundleInfo in this.assetBundles.Values) {
			// unLoad skips bundles that are not loaded or are kept by WeightsMgr.
			bundleInfo.unLoad ();
		}
	}

    /// <summary>
    /// 加载资源
    /// </summary>
    /// <param name="path">资源路径（Res Folder相对路径）</param>
    /// <param name="type">资源类型</param>
    /// <param name="callback">回调函数</param>
	public void loadResource(string path, Type type, Action<object> callback, Vector3 position = default(Vector3),Quaternion rotation = default(Quaternion)) {
		StartCoroutine(loadResourceCo (path,type,callback,position,rotation));
    }

	private IEnumerator loadResourceCo (string path, Type type, Action<object> callback, Vector3 position = default(Vector3),Quaternion rotation = default(Quaternion)) {
        // Invalid arguments end the request without calling the callback.
        if (string.IsNullOrEmpty(path) || type == null || callback == null)
        {
            yield break;
        }

		ResourceLoader res = new ResourceLoader (path, type,position,rotation);

		// A cache hit is already complete after construction, so the callback fires within this
		// same call.
		if (res.resource) {
			callback.Invoke (res.resource);
		}else {
			yield return res;

			// After a failed load the callback is never called.
			if (res.resource) {
				callback.Invoke (res.resource);
			}
		}
	}

}
