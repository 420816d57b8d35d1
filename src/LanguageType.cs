//语言数据类
public enum LanguageType : byte {
	/// <summary>
	/// Stored as a byte, so zh_CN is 0 and en_US is 1.
	/// </summary>
	zh_CN,
	en_US
}
