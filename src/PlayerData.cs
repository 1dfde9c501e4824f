using System;
using UnityEngine;

/// <summary>
/// The player's account as the server last sent it.
/// </summary>
[Serializable]
public class PlayerData
{
	public int id;
	public string nickname = "";
	public string fbID = "";
	public string gcmid = "";
	public int coins;
	public int gems;
	// Keys refill over time, so the server sends fractions.
	public float keys;
	public int consumables;
	public int exp;
	public int badge;
	public bool boughtInapp;
	public float usdSpent;

	// How far the next key has refilled (0 to 1).
	public float GetKeyPercentage()
	{
		return keys - Mathf.Floor(keys);
	}
}
