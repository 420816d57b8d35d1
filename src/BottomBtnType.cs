// 底部按钮会发生的事件
public enum BottomBtnType {
	BottomBtnType_mail = 0,
	BottomBtnType_score,
	BottomBtnType_rankPanel,
	BottomBtnType_main,
	BottomBtnType_store,
	BottomBtnType_daily,
	BottomBtnType_set,
	/// <summary>
	/// Equals 7, one past the last button, so it can serve as a count.
	/// </summary>
	BottomBtnType_max,
}
