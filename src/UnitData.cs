using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A playable unit: its table data (units.dat) and the player's progress on it (from the server).
/// A value type: GameSettings hands out copies, which go back through SetUnitData.
/// </summary>
[Serializable]
public struct UnitData
{
	public int uniqueID;
	public string unitName;
	// Resources path under "Units/", e.g. "Medium/Thor".
	public string prefab;
	public Rarity unitRarity;
	public int area;
	public int numOfRounds;
	public List<UnitLevelData> levelData;

	// Level counts from 1; levelData[Level - 1] is the current level.
	public int Level { get; set; }
	public int SelectedCombo { get; set; }
	public int newLevel;
	// Server time when the running upgrade ends, 0 when none runs.
	public int upgradeCompleteTime;
	public int cards;
	public int exp;
	public int skinIndex;
	public List<int> unlockedSkins;
	public bool justUnlocked;
	public bool playUpgradeAnim;

	public int MaxLevel
	{
		get { return levelData.Count; }
	}

	// Index counts from 0 and is kept inside levelData.
	public UnitLevelData GetLevelData(int index)
	{
		return levelData[Mathf.Clamp(index, 0, levelData.Count - 1)];
	}

	public UnitLevelData GetCurrentLevelData()
	{
		return GetLevelData(Level - 1);
	}

	public UnitLevelData GetNextLevelData()
	{
		return GetLevelData(Level);
	}

	public bool WasComboUnlockedByLastUpgrade()
	{
		int comboIndex;
		return WasComboUnlockedByLastUpgrade(out comboIndex);
	}

	// A special move unlocks at the first level that gives it damage; while an upgrade runs, nothing was unlocked.
	public bool WasComboUnlockedByLastUpgrade(out int comboIndex)
	{
		comboIndex = -1;
		if (Level < 2 || newLevel > Level)
		{
			return false;
		}
		UnitLevelData now = GetCurrentLevelData();
		UnitLevelData before = GetLevelData(Level - 2);
		if (now.combo1Dmg > 0f && before.combo1Dmg <= 0f)
		{
			comboIndex = 0;
		}
		else if (now.combo2Dmg > 0f && before.combo2Dmg <= 0f)
		{
			comboIndex = 1;
		}
		return comboIndex > -1;
	}
}
