/*
 * Scales this object so its sprite covers the terrain width and height given by SceneInfo.
 */
using UnityEngine;

public class SceneRegion : MonoBehaviour
{
	void Start ()
	{
		SpriteRenderer renderer = GetComponent<SpriteRenderer>();
		float fTerrainWidth = SceneInfo.instance.terrainWidth;
		float fTerrainHeight = SceneInfo.instance.terrainHeight;
		// A 512-pixel-wide sprite at 100 pixels per unit is 5.12 units wide, so a 20-unit terrain
		// gives an x scale of 20 / 5.12 ≈ 3.9.
		Vector2 vecOriSize = new Vector2(renderer.sprite.rect.width/renderer.sprite.pixelsPerUnit,renderer.sprite.rect.height/renderer.sprite.pixelsPerUnit);
		Rect rectTerrain = new Rect();
		rectTerrain.width = fTerrainWidth;
		rectTerrain.height = fTerrainHeight;
		rectTerrain.center = new Vector2(0,0);
		transform.localScale = new Vector3(rectTerrain.width/vecOriSize.x,rectTerrain.height/vecOriSize.y);
		
		}
	
	void Update () {
	
	}
}
