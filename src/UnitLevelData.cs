using System;

/// <summary>
/// The stats and upgrade price of one level of a unit.
/// </summary>
[Serializable]
public struct UnitLevelData
{
	public float damage;
	public float health;
	public float armor;
	public float speed;
	public float firerate;
	public float combo1Dmg;
	public float combo2Dmg;
	public float combo1Cooldown;
	public float combo2Cooldown;
	public float shieldDuration;

	public int requiredCards;
	public int requiredExp;
	public int coinsPrice;
	public int gemPrice;
	public int upgradeTime;
}
