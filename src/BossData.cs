using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An area's boss from bosses.dat.
/// </summary>
[Serializable]
public struct BossData
{
	public int uniqueID;
	public string bossName;
	public string prefab;
	public int area;
	public List<BossLevelData> levelData;

	// The level the boss of its area has reached (AreaSettings.bossLevel), kept inside levelData.
	public BossLevelData GetCurrentLevelData()
	{
		return levelData[Mathf.Clamp(Singleton<GameSettings>.Instance.areas[area].bossLevel, 0, levelData.Count - 1)];
	}
}
