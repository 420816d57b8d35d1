/// <summary>
/// 进入战场类型
/// </summary>
public enum PlayerEnterGaming {
	/// <summary>
	/// Implicit values guide 0, play 1, watch 2; guide is the default.
	/// </summary>
	PlayerEnterGaming_guide,
    PlayerEnterGaming_play,
    PlayerEnterGaming_watch,
}
