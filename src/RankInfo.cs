/*
 * Ranking row with order, trunNum, dbid, name, level and score fields.
 */
using UnityEngine;

public struct RankInfo {
	public int		order;
	public int		trunNum;
	public ulong	dbid;
	public string	name;
	public int		level;
	public int		score;
}
