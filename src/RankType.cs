// 排行类型
public enum RankType
{
	/// <summary>
	/// Person is 0, so an unset RankType selects personal ranking.
	/// </summary>
	RankType_Person = 0,		// 个人
	RankType_Friend = 1,		// 好友
}
