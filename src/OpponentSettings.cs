/*
 * Serializable opponent profile: name, character and level, bot level, ids, consumables, skin, a
 * score string and experience.
 */
using System;

[Serializable]
public struct OpponentSettings
{
	public string name;
	public int charID;
	public int charLvl;
	public int botLvl;
	public int playerID;
	public long fbID;
	public int consumables;
	public int skin;
	public string score;
	public int exp;
}
