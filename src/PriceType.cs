// 价格类型
public enum PriceType {
	/// <summary>
	/// none is 0, so an unset PriceType reads as none.
	/// </summary>
	PriceType_none		= 0,
	PriceType_gold		= 1,		// 金币
	PriceType_diamond	= 2,		// 钻石
	PriceType_rmb		= 3,		// 人民币
}
