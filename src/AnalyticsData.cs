using System;
using System.Collections.Generic;

/// <summary>
/// Challenge analytics kept in the save until they are sent; the lists are indexed by ChallengeType.
/// </summary>
[Serializable]
public class AnalyticsData
{
	public List<challenge_start> challengeStartList = new List<challenge_start>();
	public List<challenge_end> challengeEndList = new List<challenge_end>();

	[Serializable]
	public struct challenge_start
	{
		public int id;
		public bool speedup_used;
		public bool sent;
	}

	[Serializable]
	public struct challenge_end
	{
		public int id;
		public int points_total;
		public string type;
		public int points_wave_first;
		public int points_wave_second;
		public int points_wave_third;
		public int island_number;
		public int challenge_duration;
		public int placing;
	}
}
