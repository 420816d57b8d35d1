/// <summary>
/// Room seat record: player IDs, tank, state, ready flag, camp, score and name.
/// </summary>
public struct roomPlayerData {
	public int		id;
	public ulong	DBID;
	public int		tankID;
	public int		state;
	public bool		isReady;
	public int		camp;
	public int		score;
	public string	name;
}
