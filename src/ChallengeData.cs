using System;
using System.Collections.Generic;

/// <summary>
/// A challenge the player takes part in, as the server last sent it.
/// </summary>
[Serializable]
public class ChallengeData
{
	public int id;
	public ChallengeType type;
	public ChallengeArea area;
	public int participants;
	public List<ChallengePlayerData> playersData;
	public List<RewardEntry.RewardEntryData> rewardsData;
	public ChallengeStateEnum challengeState;
	public int createdTime;
	public int startTime;
	public int endTime;
	public bool isActive;
	public bool isOwner;

	public int MyPlayerDataIndex()
	{
		for (int i = 0; playersData != null && i < playersData.Count; i++)
		{
			if (playersData[i].playerID == Singleton<GameSettings>.Instance.playerData.id)
			{
				return i;
			}
		}
		return -1;
	}

	// An empty entry when the player is not a participant.
	public ChallengePlayerData GetMyPlayerData()
	{
		int i = MyPlayerDataIndex();
		return i < 0 ? default(ChallengePlayerData) : playersData[i];
	}

	// A running challenge counts as ended once its end time has passed.
	public ChallengeStateEnum GetCurrentState()
	{
		if (challengeState == ChallengeStateEnum.InProgress && endTime > 0 && Singleton<TimeManager>.Instance.ServerTime >= endTime)
		{
			return ChallengeStateEnum.Ended;
		}
		return challengeState;
	}
}
