public enum ShopTabType{
	ShopTabType_tank	= 0, //坦克
	ShopTabType_item	= 1, //道具
	ShopTabType_gold	= 2, //金币
	/// <summary>
	/// Equals the number of tabs, so valid tab indices run from 0 to 2.
	/// </summary>
	ShopTabType_max		= 3,
}
