/*
 * Serializable leaderboard entry: player name and ids, score, count, experience, rank and rank
 * change, badge and leaderboard id.
 */
using System;
using FullSerializer;

[Serializable]
public struct LeaderboardRecord
{
	public string name;
	public int playerID;
	public long fbID;
	public int score;
	public int count;
	public int exp;
	public int rank;
	public int rankDifference;
	public int badge;
	public int leaderboardID;
}
