using System;
using System.Collections.Generic;

/// <summary>
/// One tournament of an area as the server last sent it.
/// </summary>
[Serializable]
public struct TournamentSettings
{
	public bool initialized;
	public int charID;
	public List<OpponentSettings> opponents;
	public List<OpponentSettings> attackers;
	public int currentOpponentIndex;
	public int saveIndex;
	public bool defeated;
	public TournamentStatus tournamentStatus;
}
