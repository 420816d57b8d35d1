/*
 * Cache entry for one resource. GameObject prefabs are held strongly, and each request
 * instantiates a copy that is tracked in gameObjects; other assets are held through a
 * WeakReference and returned as they are. update drops the prefab once all its instances are
 * destroyed, unless WeightsMgr keeps it, or drops a dead weak reference, clearing loaded so the
 * next request loads again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class ResourceRef {
	public string resPath = "空资源";
	public bool loaded;
	public bool isGameObject;
	public WeakReference weakRef;
	public UnityEngine.Object realRef;
	public List<GameObject> gameObjects = new List<GameObject>();

	public ResourceRef() {
    }
		
	public void init(string resPath,UnityEngine.Object res) {
		// A null or destroyed object leaves the entry unloaded.
		if (!res) {
			return;
		}
		if (res.GetType () == typeof(GameObject)) {
			realRef = res;
			isGameObject = true;

			if (WeightsMgr.instance && realRef is GameObject)
            {

                // The WeightsRecorder goes on the prefab asset, so each instance carries it with
                // prefabName set.
                WeightsRecorder recorder = (realRef as GameObject).GetComponent<WeightsRecorder>();
                   
                if (!recorder)
                {
                    recorder = (realRef as GameObject).AddComponent<WeightsRecorder>();
                }

                recorder.prefabName = resPath;

            }
		} else {
			weakRef = new WeakReference (res);
			isGameObject = false;
		}

		this.resPath = resPath;
		this.loaded = true;
	}

	public UnityEngine.Object getResource(Vector3 position,Quaternion rotation) {

		if (!loaded) {
			return null;
		}

		if (isGameObject) {
			if (realRef != null) {
				GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(realRef,position,rotation);
				// Instantiate appends "(Clone)" to the name; this restores the prefab's name.
				gameObject.name = realRef.name;

				gameObjects.Add (gameObject);
				return gameObject;
			} 
		} else {
			if (weakRef.IsAlive) {
				UnityEngine.Object obj = (UnityEngine.Object)weakRef.Target;
				if (obj) {
					return obj;
				}
			}
		}

		// Reached when the prefab or asset is gone; clearing loaded makes ResourceLoader load it
		// again.
		loaded = false;
		return null;
	}

	public void update() {

		//previous loading
        if (this.loaded) {
			if (isGameObject) {
				if (realRef != null) {

					// Destroyed instances compare equal to null through Unity's operator, so this
					// prunes them.
					gameObjects.RemoveAll((GameObject go)=>{
						return go==null;
					});

					if (gameObjects.Count == 0) {

						if(WeightsMgr.instance && WeightsMgr.instance.isKeepPrefab(resPath)) {
	
						}else {
							realRef = null;
							loaded = false;
						}
					} 

				}
			} else { 
				if (weakRef.IsAlive) {
					if (weakRef.Target == null) {
						weakRef = null;
						loaded = false;
					} 
				}  else { 
					weakRef = null;
					loaded = false;
				}
			}
		}
	}
}
