/// <summary>
/// Enum of achievement identifiers that declares only the single member none.
/// </summary>
public enum Achievements
{
	none
}
