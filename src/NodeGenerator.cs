/*
 * Builds a rectangle around the scene from the SceneInfo object's position and terrain size,
 * waiting until the end of the first frame. IsOutOfScene tests whether a point lies outside that
 * rectangle with a 0.5 margin.
 */
using UnityEngine;
using System.Collections;

public class NodeGenerator : MonoBehaviour {
	protected Vector3 leftTop;
	protected Vector3 rightTop;
	protected Vector3 leftBottom;

	protected Vector3 leftToRight;
	protected Vector3 topToBottom;

	float sceneRectExtend = 0.5f;

	protected virtual void Start () {
		StartCoroutine (calSceneRect ());
	}

	IEnumerator calSceneRect(){
		yield return new WaitForEndOfFrame();

		GameObject go = GameObject.Find ("SceneInfo");
		SceneInfo info = go.GetComponent<SceneInfo> ();

        float terrainWidth = info.terrainWidth;
        float terrainHeight = info.terrainHeight;

        leftTop = go.transform.position;
		rightTop = leftTop;
		rightTop.x += terrainWidth / 2;
		leftBottom = leftTop;
		leftBottom.y -= (terrainHeight / 2);

		//从场景边缘向四周延长
		leftTop += new Vector3 (-terrainWidth * 0.7f, terrainHeight * 0.6f, 0);
		rightTop += new Vector3 (terrainWidth * 0.2f,terrainHeight * 0.6f, 0);
		leftBottom += new Vector3 (-terrainWidth * 0.1f, 0, 0);

		leftToRight = rightTop - leftTop;
		topToBottom = leftBottom - leftTop;
	}

	public bool IsOutOfScene(Vector3 pos)
	{
		// Until calSceneRect finishes, the corners are zero, so only points within 0.5 of the
		// origin count as inside.
		return pos.x < leftTop.x - sceneRectExtend
			|| pos.x > rightTop.x + sceneRectExtend
			|| pos.y < leftBottom.y - sceneRectExtend
			|| pos.y > leftTop.y + sceneRectExtend;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
