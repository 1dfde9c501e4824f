/// <summary>
/// The menu screens, numbered from 0 in the order declared.
/// </summary>
public enum UIScreenType
{
	WorldMap,
	Shop,
	UnitSelection,
	UpgradeScreen,
	MultiplayerSelect,
	Lobby,
	LevelSelect,
	ControlsSelect
}
