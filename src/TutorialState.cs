/// <summary>
/// The tutorial step kept in the save and on the server (sent and received as its number).
/// Completing a step (request 20 with that step) moves the player to the next value. Code compares
/// the values by order, so the older step names are kept as aliases of the step that replaced them.
/// </summary>
public enum TutorialState
{
	NotPlayed = 0,
	Game = 0,
	Off = 0,
	FirstGame,
	MenuNickname,
	WorldMap1 = MenuNickname,
	MenuChest,
	FirstChest = MenuChest,
	AreaTutorial1 = MenuChest,
	MenuTourney1,
	MenuTourney2,
	MenuTourneyWon,
	MenuConsumables,
	MenuWorldMap3 = MenuConsumables,
	MenuNextArea,
	MenuRewardArea,
	Completed,
	BandScaled = Completed
}
