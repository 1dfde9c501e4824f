/*
 * Serializable tally of wins for each side, plus a quit count.
 */
using UnityEngine;

[System.Serializable]
public struct BattleResults
{
	public int myWins;
	public int opponentWins;
	public int quit;
}
