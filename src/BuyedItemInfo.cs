using UnityEngine;
/// <summary>
/// 已购买物品
/// </summary>
internal struct BuyedItemInfo {
	public uint			itemType;
	public uint			itemID;
	/// <summary>
	/// Copies share this GameObject reference, so destroying it affects every copy.
	/// </summary>
	public GameObject	go;

}
