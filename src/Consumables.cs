/*
 * Consumable item kinds ending in a count sentinel, plus two serializable structs: a type with its
 * active count, and per-type data with area, spawn rates, damage, duration and radius.
 */
using UnityEngine;

[System.Serializable]
public struct ActiveConsumable
{
	public Consumables type;
	public int count;
}

[System.Serializable]
public struct ConsumableData
{
	public Consumables type;
	public int area;
	public float spawnStandart;
	public float spawnConsumable;
	public float damage;
	public float duration;
	public float radius;
}

public enum Consumables
{
	Barrel,
	BarrelExplode,
	Cage,
	Catapult,
	Freeze,
	Trunk,
	Tesla,
	Mine,

	count
}
