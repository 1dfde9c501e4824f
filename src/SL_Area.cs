using System;

// The saved boss progress and claim state of one area.
[Serializable]
public struct SL_Area
{
	public int bossLevel;
	public int bossPlays;
	public int bossTimestamp;
	public int claimState;
}
