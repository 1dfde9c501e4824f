/*
 * Enums for challenge areas, challenge types and challenge states, plus a serializable struct
 * holding a leaderboard season's duration and last start.
 */
using System;
using UnityEngine;

public enum ChallengeArea { Area1 = 0, Area2, Area3, Area4, Area5 }

public enum ChallengeType { Main = 0, Facebook, Count }

public enum ChallengeStateEnum
{
	Join,
	WaitingForStart,
	InProgress,
	Ended,
	FBConnect,
	FBInvite,
	Count
}

[Serializable]
public struct ChallengeLeaderboardSettings
{
	public int seasonDuration;
	public int lastStart;
}
