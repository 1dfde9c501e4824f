/// <summary>
/// The side a fighter fights on, set on each unit UnitManager.SpawnUnit spawns.
/// </summary>
public enum Team
{
	Player = 0,
	Enemy = 1
}
