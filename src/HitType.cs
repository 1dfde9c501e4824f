/// <summary>
/// What a hit struck: a unit, an obstacle, the ground, or none.
/// </summary>
public enum HitType
{
	unit,
	obstacle,
	ground,
	none
}
