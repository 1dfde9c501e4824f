/*
 * Serializable leaderboard bracket that pairs a percentage and a reward with its list of score
 * records.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct BossLeaderboardBracket
{
	public int bracketPercentage;
	public int reward;
	public List<LeaderboardRecord> scores;
}
