/// <summary>
/// The server sends 1 for won and 2 for lost (DatabaseHandler.ParseAreasData).
/// </summary>
public enum TournamentStatus
{
	None = 0,
	Won = 1,
	Lost = 2
}
