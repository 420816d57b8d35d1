using UnityEngine;

/// <summary>
/// 商店物品数据
/// </summary>
public struct ItemDataInfo {
	public uint				itemIndex;				//物品序列
	public uint				itemType;				//物品类型
	public uint				itemID;					//物品ID
	public uint				skillID;				//技能ID
	/// <summary>
	/// Unsigned, so subtracting a larger value wraps around instead of going negative.
	/// </summary>
	public uint				itemPrice;				//物品价格
	public string 			name;					//物品名字
	public string			strIcon;				//物品图片
	public string			desc;					//物品说明
}
