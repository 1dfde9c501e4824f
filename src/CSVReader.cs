using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Reads the data tables. A table is CSV text: the first line names the columns, every further line is a
/// row, fields are separated by ',' with no quoting (values hold no ',', ';' or ':'). A column fills the
/// public field of that name; lists are values joined by '|', enums are names or numbers,
/// bools 1/0 or true/false. Columns may come in any order; the game server serves these:
///   units.dat     one row per unit level, the rows of a unit together in level order:
///                 uniqueID,unitName,prefab,unitRarity,area,numOfRounds,damage,health,armor,speed,firerate,
///                 combo1Dmg,combo2Dmg,combo1Cooldown,combo2Cooldown,shieldDuration,requiredCards,requiredExp,
///                 coinsPrice,gemPrice,upgradeTime
///   bosses.dat    one row per boss level likewise:
///                 uniqueID,bossName,prefab,area,damage,health,speed,jump,fling,armor,armorRegen,armorHitTimeout,
///                 hitInjuryDelay,hitInjuryCount,hitRoar,attackSequence,attackInterval,injureLoop,meleeDistance
///   consumables.dat, challengeConsumables.dat
///                 type,area,spawnStandart,spawnConsumable,damage,duration,radius
///   saves.dat     area,saveCost,saveCurrency (by save type, e.g. 1,50|5,coins|gems)
///   botSettings.dat  one row per bot level, named by BotSettingsData's fields
///   ranks.dat     rank,reqXP,rankStep,gems,refillKeys
/// </summary>
public static class CSVReader
{
	public static List<UnitData> ReadUnitsData(string text)
	{
		return ReadLevelled<UnitData, UnitLevelData>(text, u => u.uniqueID, (u, levels) => { u.levelData = levels; return u; });
	}

	public static List<BossData> ReadBossesData(string text)
	{
		return ReadLevelled<BossData, BossLevelData>(text, b => b.uniqueID, (b, levels) => { b.levelData = levels; return b; });
	}

	// One row per level, the rows of an item together: a new item starts where its id changes.
	static List<T> ReadLevelled<T, L>(string text, Func<T, int> id, Func<T, List<L>, T> withLevels) where T : new() where L : new()
	{
		List<T> items = new List<T>();
		List<L> levels = null;
		foreach (Dictionary<string, string> row in Rows(text))
		{
			T item = Make<T>(row);
			if (items.Count == 0 || id(items[items.Count - 1]) != id(item))
			{
				levels = new List<L>();
				items.Add(withLevels(item, levels));
			}
			levels.Add(Make<L>(row));
		}
		return items;
	}

	public static List<ConsumableData> ReadConsumablesData(string text)
	{
		return Read<ConsumableData>(text);
	}

	public static List<AreaSavesData> ReadSavesData(string text)
	{
		return Read<AreaSavesData>(text);
	}

	public static List<BotSettingsData> ReadBotSettingsData(string text)
	{
		return Read<BotSettingsData>(text);
	}

	public static List<RankData> ReadRankData(string text)
	{
		return Read<RankData>(text);
	}

	static List<T> Read<T>(string text) where T : new()
	{
		return Rows(text).ConvertAll(Make<T>);
	}

	static List<Dictionary<string, string>> Rows(string text)
	{
		List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
		string[] header = null;
		foreach (string line in text.Split('\n'))
		{
			if (line.Trim().Length == 0)
			{
				continue;
			}
			string[] fields = Array.ConvertAll(line.Split(','), f => f.Trim());
			if (header == null)
			{
				header = fields;
				continue;
			}
			Dictionary<string, string> row = new Dictionary<string, string>();
			for (int i = 0; i < header.Length && i < fields.Length; i++)
			{
				row[header[i]] = fields[i];
			}
			rows.Add(row);
		}
		return rows;
	}

	// Sets the members of a new T that the row has columns for; other columns are left to other types.
	static T Make<T>(Dictionary<string, string> row) where T : new()
	{
		object item = new T();
		foreach (KeyValuePair<string, string> cell in row)
		{
			FieldInfo field = typeof(T).GetField(cell.Key);
			if (field != null)
			{
				field.SetValue(item, Parse(cell.Value, field.FieldType));
			}
		}
		return (T)item;
	}

	static object Parse(string value, Type type)
	{
		if (type == typeof(string))
		{
			return value;
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, value, true);
		}
		if (type == typeof(bool))
		{
			return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(type);
			if (value.Length > 0)
			{
				foreach (string part in value.Split('|'))
				{
					list.Add(Parse(part, type.GetGenericArguments()[0]));
				}
			}
			return list;
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}
}
