/*
 * Serializable mail reward holding coins, gems, keys, a chest with its rarity, and a withdrawn
 * flag.
 */
using System;

[Serializable]
public struct MailRewards
{
	public int id;
	public int rewardCoins;
	public int rewardGems;
	public int rewardKeys;
	public int rewardChest;
	public int rewardChestRarity;
	public bool withdrawed;
}
