/*
 * Keeps two RoundData counters, one for the round and one for the match, each summing combos,
 * drops, pickups, trap hits and duration, and deriving average_fps from the frames it was fed.
 */
using System;

/// <summary>
/// Statistics of the current match and round for the analytics events.
/// </summary>
[Serializable]
public class GameAnalyticsData
{
	public float playerHealth;
	public float enemyHealth;
	public RoundData round_data = new RoundData();
	public RoundData match_data = new RoundData();

	[Serializable]
	public class RoundData
	{
		public int combos_used;
		public int combos_used_against;
		public float round_duration;
		public float average_fps;
		public int money_dropped;
		public int money_collected;
		public int xp_dropped;
		public int xp_collected;
		public int gems_dropped;
		public int gems_collected;
		public int random_drops_spawned;
		public float random_drops_char_damage;
		public float random_drops_enemy_damage;
		public int traps_affected_user;
		public int traps_affected_enemy;

		int frames;
		float sampledTime;

		public void SampleDeltaTime(float deltaTime)
		{
			// Paused frames (no game time) are left out.
			if (deltaTime <= 0f)
			{
				return;
			}
			frames++;
			sampledTime += deltaTime;
			// The earlier return keeps sampledTime above zero, so this never divides by zero; 60
			// frames over 1.0 s gives 60, averaged over the whole period rather than recent
			// frames.
			average_fps = frames / sampledTime;
		}

		public void AddRoundDuration(float deltaTime)
		{
			round_duration += deltaTime;
		}
	}
}
