using System;
using System.Collections.Generic;

/// <summary>
/// One participant of a challenge: per round played, the unit used, its level and the score.
/// </summary>
[Serializable]
public struct ChallengePlayerData
{
	public int playerID;
	public string playerFBID;
	public string playerName;
	public List<int> charIDs;
	public List<int> levels;
	public List<int> scores;
	public int consumables;
	// 0 = the reward not claimed yet, 1 = claimed: the player may join the next challenge (DatabaseHandler.ParseChallengesData).
	public int claimState;
	public int exp;
	public int skin;

	public int GetTotalScore()
	{
		int total = 0;
		for (int i = 0; scores != null && i < scores.Count; i++)
		{
			total += scores[i];
		}
		return total;
	}

	public int GetScoreAtIndex(int index)
	{
		return scores != null && index >= 0 && index < scores.Count ? scores[index] : 0;
	}

	// A challenge has three rounds (waves).
	public bool CanPlay()
	{
		return scores != null && scores.Count < 3;
	}

	int BiggestScoreIndex()
	{
		int best = 0;
		for (int i = 1; scores != null && i < scores.Count; i++)
		{
			if (scores[i] > scores[best])
			{
				best = i;
			}
		}
		return best;
	}

	// -1 when the player has no unit yet; GameSettings then falls back to its default unit.
	public int GetCharIDForBiggestScore()
	{
		int i = BiggestScoreIndex();
		return charIDs != null && i < charIDs.Count ? charIDs[i] : -1;
	}

	// Counts from 1.
	public int GetLevelForBiggestScore()
	{
		int i = BiggestScoreIndex();
		return levels != null && i < levels.Count && levels[i] > 0 ? levels[i] : 1;
	}

	public string GetCharPrefabForBiggestScore()
	{
		return Singleton<GameSettings>.Instance.GetUnitPrefab(GetCharIDForBiggestScore());
	}
}
