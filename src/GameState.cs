/// <summary>
/// Five game states, Init through Fail, numbered zero to four by default.
/// </summary>
public enum GameState {
	Init,
	Login,
	Start,
	Gaming,
	Fail
}
