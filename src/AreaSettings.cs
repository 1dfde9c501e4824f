/*
 * Serializable per-area state and configuration: the Area and AreaState enums, and a struct
 * holding one area's coin generation, shield, chest pricing, tournament, consumable and boss event
 * fields.
 */
using System;

public enum Area
{
	area1,
	area2,
	area3,
	area4,
	area5,
	area6,
}

public enum AreaState
{
	locked,
	unlocked,
	occupied,
	taken
}

[Serializable]
public struct AreaSettings
{
	public string name;
	public Area type;
	public AreaState state;

	public int generatedCoins;
	public int shieldTime;
	public bool chestAvailable;
	public int chestType;
	public int keysPrice;
	public int gemsPrice;
	
	public int generateTime;
	public int generateCoinsMax;
	
	public int unlockedTournaments;
	public int saveType;

	public int defendingCharID;
	public bool won;

	public int activeConsumables;
	
	public TournamentSettings[] tournaments;

	/// <summary>
	/// The boss fields group the bracketed leaderboard, the player's own record, and the timing,
	/// play count, level, reward, rank and pricing values for this area's boss.
	/// </summary>
	public System.Collections.Generic.List<BossLeaderboardBracket> bossLeaderboard;
	public LeaderboardRecord playerBossRecord;
	public int bossLastStart;
	public int bossDuration;
	public int bossPlays;
	public int bossLevel;
	public int bossReward;
	public int bossLastRank;
	public int bossKeysPrice;
	public int bossGemsPrice;
	public int bossTimestamp;
	public bool bossUnlocked;
	public int claimState;

	public int updatedAtTime;
}
