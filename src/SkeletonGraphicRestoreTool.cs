/*
 * Restores a SkeletonGraphic that starts without skeleton data: the object name, minus "(Clone)",
 * gives the asset path, and ResourceManager loads that asset before the graphic is reinitialized.
 */
using UnityEngine;
using System;
using Spine.Unity;
using Spine;
using Spine.Unity.MeshGeneration;

public class SkeletonGraphicRestoreTool : MonoBehaviour
{
	void Start ()
	{
		SkeletonGraphic sg = GetComponent<SkeletonGraphic>();
		if (!sg)
		{
			return;
		}

		if (sg.skeletonDataAsset) 
		{
			return;
		}
		Debug.Log("sg.skeletonDataAsset is null :" + this.name);
		string _tankName = this.name;
		if (_tankName.Contains("(Clone)"))
		{
			_tankName = _tankName.Replace("(Clone)", string.Empty);
		}

		string assetName;
		string animationName;
		// tank_random uses the UI effects folder and an animation named after itself; every other
		// name uses its own tank folder and idle_1.
		if (_tankName == "tank_random")
		{
			assetName = string.Format("art/effect/spines/ui/{0}/{1}_SkeletonData.asset", _tankName, _tankName);
			animationName = _tankName;
		}
		else
		{
			assetName = string.Format("art/models/tanks/{0}/spine/{1}_SkeletonData.asset", _tankName, _tankName);
			animationName = "idle_1";        
		}

		ResourceManager.instance.loadResource(assetName, typeof(SkeletonDataAsset), (o) =>
		{
			// A failed load is logged and the graphic stays empty.
			if (o == null)
			{
				Debug.Log("加载失败 ： " + assetName);
				return;
			}
			sg.skeletonDataAsset = (SkeletonDataAsset) o;

			sg.startingAnimation = animationName;
			sg.SetAllDirty();
			sg.Initialize(true);
		});
	}
}
