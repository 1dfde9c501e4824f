/*
 * Serializable tuning values for one boss level: combat stats, armor regeneration and timeout,
 * injury timing and counts, and attack sequence and interval held as strings.
 */
using System;

[Serializable]
public struct BossLevelData
{
	public float damage;
	public float health;
	public float speed;
	public float jump;
	public float fling;
	public float armor;
	public float armorRegen;
	public float armorHitTimeout;
	public float hitInjuryDelay;
	public int hitInjuryCount;
	public int hitRoar;
	public string attackSequence;
	public string attackInterval;
	public int injureLoop;
	public float meleeDistance;
}
