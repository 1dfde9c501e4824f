/*
 * A free-gem enum, and a serializable deal holding chest rarity, coins, gems, discount percent and
 * duration.
 */
using System;

public enum FreeGemType
{
	single = 1,
	multi = 2,
}

[Serializable]
public struct DealSaleData
{
	public ChestRarity chestRarity;
	public int coins;
	public int gems;
	public int discountPercent;
	public int duration;
}
