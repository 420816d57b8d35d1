using System.Collections.Generic;
using UnityEngine;

public struct TankAttrInfo
{
	public int								tankID;				//tank id
	public int								tankLevel;			//tank 等级
	/// <summary>
	/// Shared between copies of the struct, and null in a default instance.
	/// </summary>
	public Dictionary<int, float>			attrDict;			//属性数组
	public string							tankAttr;			//属性字符串
}
