/*
 * Value record pairing a player and skill with a bullet's position, direction and release power.
 */
using UnityEngine;

public struct CacheBulletDestroyInfo
{
	public int playerID;
	public uint skillID;
	public Vector3 bulletPos;
	public Vector3 dir;
	public float releasePower;
}
