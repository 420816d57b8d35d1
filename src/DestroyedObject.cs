/*
 * Makes a sprite destructible by giving it its own copy of its texture at Awake and then clearing
 * pixels inside circle, ellipse or triangle shapes given in world units, so holes appear in the
 * rendered sprite. World points are mapped to texture pixels using only the transform position,
 * pixels per unit, the sprite pivot and the rect origin, and texturePosToWorldPos reverses those
 * steps. A point counts as solid when its pixel has alpha above zero. The static helpers first
 * find colliders on the "Terrian" layer and then ask each DestroyedObject found whether its
 * texture is solid there, so both the collider and the pixel must agree.
 */
using UnityEngine;

public class DestroyedObject : MonoBehaviour {

	/// <summary>
	/// Source texture of the sprite, only ever read, so resetSprite can rebuild an intact copy.
	/// </summary>
	private Texture2D originTexture;
	/// <summary>
	/// Working copy that the shape methods clear pixels in and that the renderer displays.
	/// </summary>
	private Texture2D   texture;
	private SpriteRenderer spriteRender;

	/// <summary>
	/// Pivot as a fraction of the sprite rect, the form Sprite.Create takes; a pixel pivot of
	/// (32,16) in a 64x32 rect gives (0.5,0.5).
	/// </summary>
	private Vector2 spriteRelativePivot;
	/// <summary>
	/// Pivot in pixels, used by the world/texture coordinate mapping.
	/// </summary>
	private Vector2 spritePivot;
	/// <summary>
	/// Area of the texture the sprite uses; isValidPos limits every read and write to it.
	/// </summary>
	private Rect    spriteRect;
	
	private float pixelsPerUnit;

	public bool     couldDestroyed = true;

	void Awake()
	{
		cloneTexture();
	}
	
	/// <summary>
	/// Undoes every earlier hole by rebuilding the working texture and a new sprite with the same
	/// rect, pivot and scale; a PolygonCollider2D is only added when none exists, so an existing
	/// one is left as it is.
	/// </summary>
	public void resetSprite()
	{
		reCreateTexture();
		Sprite sprite = Sprite.Create(texture, spriteRect, spriteRelativePivot, pixelsPerUnit);
		spriteRender.sprite = sprite;

		PolygonCollider2D polyCollider = GetComponent<PolygonCollider2D>();
		if(polyCollider == null)
		{
			gameObject.AddComponent<PolygonCollider2D>();
		}
	}

	private void reCreateTexture()
	{
		texture = new Texture2D(originTexture.width, originTexture.height, TextureFormat.ARGB32, false);
		// GetPixels on the original requires that texture to be readable in its import settings.
		texture.SetPixels(originTexture.GetPixels());
		// Uploads the copied pixels; without Apply the renderer would show an empty or stale
		// image.
		texture.Apply();
	}
	private void cloneTexture()
	{
		spriteRender = GetComponent<SpriteRenderer>();
		// With no sprite nothing is captured and the texture fields stay unset.
		if(spriteRender.sprite == null)
		{
			return;
		}
		Sprite sprite = spriteRender.sprite;
		originTexture = sprite.texture;

		spriteRelativePivot = new Vector2(sprite.pivot.x/sprite.rect.width, sprite.pivot.y/sprite.rect.height);
		pixelsPerUnit = sprite.pixelsPerUnit;

		spriteRect = sprite.rect;

		spritePivot = sprite.pivot;

		// Switching the renderer to the copy here means the shared asset texture is never
		// modified.
		resetSprite();
	}

	/// <summary>
	/// Scans the square bounding box around the centre and clears each pixel inside the sprite rect
	/// that lies strictly inside the circle, then applies once. With radius 0.5 and 100 pixels per
	/// unit the radius becomes 50 and the box spans centre-50 up to centre+49 after the int casts.
	/// </summary>
	public void destroyCircle(Vector2 pos, float radius)
	{
		if(!couldDestroyed)
		{	return;	}
		
		pos = worldPosToTexturePos(pos);
		radius *= pixelsPerUnit;
		
		for(int x=(int)(pos.x - radius);x<(int)(pos.x + radius);x++)
		{
			for(int y=(int)(pos.y - radius); y<(int)(pos.y + radius); y++)
			{
				if(isValidPos(new Vector2(x, y)) && inCircle(new Vector2(x, y), pos, radius))
				{
					texture.SetPixel(x, y, Color.clear);
				}
			}
		}
		texture.Apply();
	}
	public static bool inCircle(Vector2 pos, Vector2 center, float radius)
	{
		return Vector2.Distance(center, pos) < radius;
	}

	/// <summary>
	/// Clears the pixels whose summed distance to the two foci pos ± dir*focusLen is below len.
	/// With a unit dir the foci are 2*focusLen apart, so len must exceed that or no point could
	/// qualify, hence the early return.
	/// </summary>
	public void destroyEllipse(Vector2 pos, Vector2 dir, float focusLen, float len)
	{
		if(!couldDestroyed)
		{	return;	}
		if(len <= focusLen * 2)
		{
			return;
		}
		pos = worldPosToTexturePos(pos);
		focusLen *= pixelsPerUnit;
		len *= pixelsPerUnit;
		dir = worldDirToTextureDir(dir);

		Vector2 focusPos1 = pos + dir * focusLen;
		Vector2 focusPos2 = pos - dir * focusLen;

		float minLen = len;
		
		// The box uses len as its half-width around the centre, while the ellipse only reaches
		// len/2, so every pixel of it is tested.
		for(int x=(int)(pos.x - minLen);x<(int)(pos.x + minLen);x++)
		{
			for(int y=(int)(pos.y - minLen); y<(int)(pos.y + minLen); y++)
			{
				if(isValidPos(new Vector2(x, y)) && inEllipse(new Vector2(x, y), focusPos1, focusPos2, len))
				{
					texture.SetPixel(x, y, Color.clear);
				}
			}
		}
		texture.Apply();
	}
	public static bool inEllipse(Vector2 pos,  Vector2 focusPos1, Vector2 focusPos2, float len)
	{
		return Vector2.Distance(pos, focusPos1) + Vector2.Distance(pos, focusPos2) < len;
	}

	/// <summary>
	/// Builds an isosceles triangle with apex ahead of pos along dir and two edges of length
	/// edgeLen opening backwards at ±angle/2. With angle 90 and edgeLen 10 pixels, dist = 10*cos45
	/// ≈ 7.07; each base corner lies 7.07 back along dir from the apex, so with a unit dir pos is
	/// the midpoint of the base. Angles of 180 or more are rejected because the triangle would be
	/// flat.
	/// </summary>
	public
	void destroyTriangle(Vector2 pos, Vector2 dir, float angle, float edgeLen)
	{
		if(!couldDestroyed){ return; }
		if(angle >= 180)
		{	return;		}
		
		pos = worldPosToTexturePos(pos);
		dir = worldDirToTextureDir(dir);
		edgeLen *= pixelsPerUnit;

		// angle/180*3.1415*0.5 converts the half-angle from degrees to radians.
		float dist = edgeLen * Mathf.Abs(Mathf.Cos(angle / 180 * 3.1415f * 0.5f));
		Vector2 spehrePos = pos + dir*dist;
		
		Vector2 dir1 = (Quaternion.Euler(0, 0, angle * 0.5f) * (- dir));
		Vector2 dir2 = (Quaternion.Euler(0, 0, -angle * 0.5f) * (- dir));

		Vector2 dir1Pos = spehrePos + dir1 * edgeLen;
		Vector2 dir2Pos = spehrePos + dir2 * edgeLen;
		
		// Seed values for the bounding box of the three vertices; the first vertex replaces them.
		Vector2 min = new Vector2(10000, 10000);
		Vector2 max = new Vector2(-10000, -10000);
		Vector2[] ps = { spehrePos, dir1Pos, dir2Pos};
		foreach(Vector2 p in ps)
		{
			min.x = Mathf.Min(min.x, p.x);
			min.y = Mathf.Min(min.y, p.y);
			max.x = Mathf.Max(max.x, p.x);
			max.y = Mathf.Max(max.y, p.y);
		}
		
		for(int x=(int)(min.x); x < (int)(max.x); x++)
		{
			for(int y=(int)(min.y); y < (int)(max.y); y++)
			{
				if(isValidPos(new Vector2(x, y)) && inTriangle(new Vector2(x, y), spehrePos, dir1Pos, dir2Pos))
				{
					texture.SetPixel(x, y, Color.clear);
				}
			}
		}
		texture.Apply();
	}
	/// <summary>
	/// Expresses P as A + u*(C-A) + v*(B-A); P lies in the triangle when u and v are both in [0,1]
	/// and u+v stays under the tolerance, which lets points just past edge BC count as inside.
	/// </summary>
	public static bool inTriangle(Vector2 P, Vector2 A, Vector2 B, Vector2 C)  
	{
		// Compute vectors        
		Vector2 v0 = C - A ;
		Vector2 v1 = B - A ;
		Vector2 v2 = P - A ;
 
		// Compute dot products
		float dot00 = Vector2.Dot(v0, v0);
		float dot01 = Vector2.Dot(v0, v1);
		float dot02 = Vector2.Dot(v0, v2);
		float dot11 = Vector2.Dot(v1, v1);
		float dot12 = Vector2.Dot(v1, v2);
 
		// Compute barycentric coordinates
		float invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
		float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
		if (u < 0 || u > 1) return false; // if u out of range, return directly
		float v = (dot00 * dot12 - dot01 * dot02) * invDenom;
		if (v < 0 || v > 1) return false; // if v out of range, return directly
 
		return u + v <= 1.01; // 改为 <= 1.01 以解决 碰撞器没有覆盖到的遗漏地带
	}

	/// <summary>
	/// 根据输入的世界坐标方向向量计算出texture内坐标方向向量
	/// </summary>
	/// <returns>The dir to texture dir.</returns>
	/// <param name="worldDir">World dir.</param>
	private Vector2 worldDirToTextureDir(Vector2 worldDir)
	{
		// Returns the direction unchanged; callers scale lengths by pixels per unit separately.
		return worldDir;
	}
	/// <summary>
	/// 	返回纹理内的坐标点
	/// </summary>
	private Vector2 worldPosToTexturePos(Vector2 worldPos)
	{
		/// 求出来了图片纹理中坐标对比与gameobject坐标偏移量，前提是只平移
		Vector2 texPos = worldPos;

		/// 获得相对的坐标，并且做平移
		texPos -= ((Vector2)transform.position);
		// Example: object at (2,0), world point (2.5,1), 100 pixels per unit, pivot (64,32), rect
		// origin (0,0) gives (0.5,1) → (50,100) → (114,132).
		texPos *= pixelsPerUnit;
		texPos += spritePivot;
		/// pivot是相对sprite矩形的，加上矩形在纹理中的起点
		texPos += spriteRect.position;


		return texPos;
	}
	/// <summary>
	/// Texture内的坐标点转换为世界坐标
	/// </summary>
	/// <returns>The pos to world pos.</returns>
	/// <param name="texPos">Tex position.</param>
	private Vector2 texturePosToWorldPos(Vector2 texPos)
	{
		// Exact inverse of worldPosToTexturePos: subtracts rect origin and pivot, divides by
		// pixels per unit, adds the object position.
		Vector2 worldPos = texPos;
		worldPos -= spriteRect.position;
		worldPos -= spritePivot;

		worldPos /= pixelsPerUnit;

		worldPos += ((Vector2)transform.position);

		return worldPos;
	}

	/// <summary>
	/// 指定坐标是贴图内坐标
	/// </summary>
	/// <returns><c>true</c>, if valid pos was ised, <c>false</c> otherwise.</returns>
	/// <param name="pos">Position.</param>
	private bool isValidPos(Vector2 pos)
	{
		// Rect.Contains includes the min edges and excludes the max edges, so integer pixels from
		// rect.x to xMax-1 pass.
		return spriteRect.Contains(pos);
	}

	/// <summary>
	/// 指定坐标是否有贴图像素，是否在阻挡区
	/// </summary>
	/// <param name="pos">Position.</param>
	public bool isTouch(Vector2 pos)
	{
		return texPosIsTouch(worldPosToTexturePos(pos));
	}

	public bool texPosIsTouch(Vector2 texPos)
	{
		if(!isValidPos(texPos)){
			return false;
		}
		// Coordinates are truncated to ints; cleared pixels have alpha 0 and read as empty.
		return texture.GetPixel((int)texPos.x, (int)texPos.y).a > 0;
	}
	/// <summary>
	/// Walks straight down in texture space from the rounded point and returns the first solid
	/// pixel as a world point, keeping the caller's x. Vector2.zero means nothing solid was found
	/// below, and getScenePosition treats it that way.
	/// </summary>
	public Vector2 getTouchPoint(Vector2 pos){
		float x = pos.x;

		pos = worldPosToTexturePos(pos);

		int xx = (int)(pos.x + 0.5f);
		for(int yy = (int)(pos.y + 0.5f); yy >= 0; yy--)
		{
			if(isValidPos(new Vector2(xx, yy)) && texture.GetPixel(xx, yy).a > 0)
			{
				return new Vector2(x, texturePosToWorldPos(new Vector2(xx, yy)).y);
			}
		}
		
		return Vector2.zero;
	}

	/// <summary>
	///  测试用，仅仅是为了测试开始测试点的位置是否正确
	/// </summary>
	public Vector2 getIntersectPoint(Vector2 pos1, Vector2 pos2){
		/// 只用一次，不用加 转换标识
		pos1 = worldPosToTexturePos(pos1);
		pos2 = worldPosToTexturePos(pos2);

		Vector2 direction = pos2 - pos1;
		Vector2 resultPoint = pos2;
		
		if(direction == Vector2.zero){
			return texturePosToWorldPos(resultPoint);
		}
		float length = direction.magnitude;
		direction.Normalize();
		
		// One sample per pixel of length plus a final sample exactly at pos2; a length of 3.4
		// gives samples at 0, 1, 2 and pos2.
		int lengthI = (int)(length+1);
		for(int i = 0; i < lengthI; i++){
			Vector2 tmpPos;
			if(i == lengthI-1){
				tmpPos = pos2;
			}else{
				tmpPos = pos1 + direction*i;
			}
			
			if(!isValidPos(tmpPos)){
				continue;
			}
			if(texture.GetPixel((int)(tmpPos.x), (int)(tmpPos.y)).a > 0){
				resultPoint = tmpPos;
				break;
			}
		}
		// If no sample is solid, resultPoint is still pos2.
		return texturePosToWorldPos(resultPoint);
	}
	
	/// <summary>
	/// 计算出子弹发射点，点在地图的外部，同时和检测点在一个平面上
	/// </summary>
	/// <returns>The scene position.</returns>
	/// <param name="touchPos">Touch position.</param>
	/// <param name="dist">Dist.</param>
	public static Vector2 getScenePosition(Vector2 touchPos, float dist)
	{
		// The probe point sits 0.3 above and dist to the side of touchPos; if it is already inside
		// solid terrain, Vector2.one is returned.
		Vector2 detectPos = touchPos + new Vector2(0, 0.3f);
		detectPos += new Vector2(dist, 0);
		Collider2D[] colliders = Physics2D.OverlapPointAll(detectPos, 1 << LayerMask.NameToLayer("Terrian"));
		foreach(Collider2D collider in colliders)
		{
			DestroyedObject destroyObj = collider.GetComponent<DestroyedObject>();
			if(destroyObj != null && destroyObj.isTouch(detectPos))
			{
				return Vector2.one;
			}
		}

		// Otherwise casts 1000 units downward on the terrain layer and keeps the highest touch
		// point among all hit objects; Vector2.zero is returned when none qualifies.
		RaycastHit2D[] hits = Physics2D.RaycastAll(detectPos, new Vector2( 0, -1 ) , 1000,1<<LayerMask.NameToLayer("Terrian"));
		Vector2 resultPos = Vector2.zero;
		foreach(RaycastHit2D hit in hits)
		{
			if(hit.collider != null 
				&& hit.collider.GetComponent<DestroyedObject>() != null)
			{
				DestroyedObject destroyObj = hit.collider.GetComponent<DestroyedObject>();
				Vector2 touchPoint = destroyObj.getTouchPoint(hit.point);
				if(touchPoint == Vector2.zero)
				{
					continue;
				}
				if(resultPos == Vector2.zero || resultPos.y < touchPoint.y)
				{
					resultPos = touchPoint;
				}
			}
		}

		return resultPos;
	}
	
	/// <summary>
	/// </summary>
	/// <param name="curPosition"></param>
	/// <param name="offset"></param>
	/// <param name="nextPosition"></param>
	/// <returns></returns>
	public static ScenePositionState GetNextScenePosition(Vector2 curPosition, Vector2 offset, out Vector2 nextPosition){
		// Returns InSide without moving when already in solid terrain and InAir when there is no
		// movement. Otherwise the linecast checks every layer and only colliders with a
		// DestroyedObject are handled. A hit point that is already solid puts the result one pixel
		// back toward the start. If it is not solid, the search moves forward one pixel at a time
		// until within one step of the target. If no object yields a solid pixel, the full offset
		// is applied and InAir is returned.
		if(isInSide(curPosition)){
			nextPosition = curPosition;
			return ScenePositionState.InSide;
		}
		if(offset == Vector2.zero){
			nextPosition = curPosition;
			return ScenePositionState.InAir;
		}
		
		Vector2 direction = offset.normalized;
		Vector2 nextPos = curPosition+offset;
		
		RaycastHit2D[] hits = Physics2D.LinecastAll(curPosition, nextPos);
		foreach(RaycastHit2D hit in hits){
			if(!hit.collider){
				continue;
			}
			DestroyedObject bg = hit.collider.GetComponent<DestroyedObject>();
			if(!bg){
				continue;
			}
			
			// One texture pixel of this object, in world units, along the movement direction.
			Vector2 singleOffset = direction / bg.pixelsPerUnit;
			
			Vector2 hitPoint = hit.point;
			if(isInSide(hitPoint)){
				nextPosition = hitPoint - singleOffset;
				return ScenePositionState.OnSurface;
			}
			Vector2 nextCheckPos = hitPoint + singleOffset;
			float sqrMag = singleOffset.sqrMagnitude;
			while((nextCheckPos - nextPos).sqrMagnitude > sqrMag){
				if(bg.isTouch(nextCheckPos)){
					nextPosition = nextCheckPos;
					return ScenePositionState.OnSurface;
				}
				nextCheckPos += singleOffset;
			}
		}
		nextPosition = nextPos;
		return ScenePositionState.InAir;
	}
	public static bool isInSide(Vector2 position)
	{
		int layer = 1<<LayerMask.NameToLayer("Terrian");
		Collider2D[] hits = Physics2D.OverlapPointAll(position, layer);
		foreach(Collider2D hit in hits)
		{
			DestroyedObject bg = hit.GetComponent<DestroyedObject>();
			if(bg && bg.isTouch(position))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// 计算子弹的落点
	/// </summary>
	/// <returns>子弹落点</returns>
	/// <param name="curPosition">射击时间先开始的点</param>
	/// <param name="flyDir">飞行方向向量</param>
	public Vector2 calculateExplodePosition(Vector2 curPosition, Vector2 flyDir)
	{
		// If the start is not solid or there is no direction, the start is returned unchanged.
		if (!isTouch(curPosition) || flyDir == Vector2.zero) {
			return curPosition;
		}
		Vector2 offset = flyDir.normalized / pixelsPerUnit;
		float sqrMag = offset.sqrMagnitude;
		if(offset == Vector2.zero || Mathf.Approximately(sqrMag, 0)){
			return curPosition;
		}
		
		// Walks back against flyDir one pixel at a time and returns the first point that is not
		// solid; the loop ends at the latest when it leaves the sprite rect, where isTouch is
		// false.
		Vector2 tmpPos = curPosition - offset;
		while(isTouch(tmpPos))
		{
			tmpPos -= offset;
		}
		return tmpPos;
	}
	
	/// <summary>
	/// 判断从旧位置到新位置，按照每像素走，会不会碰到地面
	/// </summary>
	/// <param name="prePosition"></param>
	/// <param name="curPosition"></param>
	/// <returns></returns>
	public Vector2? tryGetTouchPosition(Vector2 prePosition, Vector2 curPosition)
	{
		if(prePosition == curPosition){
			return null;
		}

		// One-pixel step toward curPosition; neither endpoint is itself tested, only the points
		// strictly between them, and null means no solid pixel was met.
		Vector2 offset = (curPosition - prePosition).normalized / pixelsPerUnit;
		if(offset == Vector2.zero){
			return null;
		}
		float sqrMag = offset.sqrMagnitude;
		if(Mathf.Approximately(sqrMag, 0)){
			return null;
		}
		
		Vector2 tmpPos = prePosition + offset;
		while((curPosition - tmpPos).sqrMagnitude > sqrMag){
			if(isTouch(tmpPos)){
				return tmpPos;
			}
			tmpPos += offset;
		}
		return null;
	}
}
