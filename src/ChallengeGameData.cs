using System.Collections.Generic;

/// <summary>
/// The challenge match being played: the player fights the other participants one after another.
/// </summary>
public class ChallengeGameData
{
	public ChallengeType challengeType;
	public int challengeID;
	// The challenge round (wave) being played, from 0.
	public int roundIndex;
	public int opponentIndex;
	// The sum of the scores against each opponent in this round.
	public int ChallengeRoundResult;

	List<ChallengePlayerData> Opponents()
	{
		List<ChallengePlayerData> opponents = new List<ChallengePlayerData>();
		List<ChallengePlayerData> players = Singleton<GameSettings>.Instance.GetChallengeData(challengeType).playersData;
		for (int i = 0; players != null && i < players.Count; i++)
		{
			if (players[i].playerID != Singleton<GameSettings>.Instance.playerData.id)
			{
				opponents.Add(players[i]);
			}
		}
		return opponents;
	}

	public ChallengePlayerData GetOpponentPlayerData()
	{
		List<ChallengePlayerData> opponents = Opponents();
		return opponentIndex < opponents.Count ? opponents[opponentIndex] : default(ChallengePlayerData);
	}

	public bool IsNextOpponentAvailable()
	{
		return opponentIndex < Opponents().Count;
	}

	public void UpdateScore(int score)
	{
		ChallengeRoundResult += score;
	}
}
