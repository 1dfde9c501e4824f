using System;

/// <summary>
/// The saved boss progress and claim state of one area.
/// </summary>
[Serializable]
public struct SL_Area
{
	public int bossLevel;
	public int bossPlays;
	public int bossTimestamp;
	public int claimState;
}
