using System;

/// <summary>
/// One player rank from ranks.dat; reqXP is the experience where the rank starts.
/// </summary>
[Serializable]
public struct RankData
{
	public int rank;
	public int reqXP;
	// Experience from the previous rank to this one.
	public int rankStep;
	public int gems;
	public bool refillKeys;
}
