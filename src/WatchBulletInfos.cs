/*
 * Value record of a skill ID, release power, and a bullet's position and direction.
 */
using UnityEngine;

public struct WatchBulletInfos
{
	public uint				skillID;
	public float			releasePower;
	public Vector3			bulletPos;
	public Vector3			bulletDir;
}
