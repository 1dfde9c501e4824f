using System;

public static class RewardEntry
{
	// The reward for finishing a challenge at a rank.
	[Serializable]
	public struct RewardEntryData
	{
		public int rank;
		public int coins;
		public int gems;
		public int keys;
		public int exp;
	}
}
