/*
 * Value record of a current score, a high score and an icon string.
 */
using UnityEngine;

public struct ScoreDataInfo {
	public int score;
	public int scoreHigh;
	public string icon;
}
