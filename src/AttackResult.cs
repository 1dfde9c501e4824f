/*
 * Serializable record of one attack, with its area and tournament, both scores, and the opponent's
 * identity and consumables.
 */
using System;

[Serializable]
public struct AttackResult
{
	public int areaID;
	public int tournamentID;
	public int myScore;
	public int opponentScore;
	public int opponentID;
	public long opponentFBID;
	public int opponentCharID;
	public int opponentLevel;
	public int defeatTime;
	public string opponentName;
	public string consumables;
}
