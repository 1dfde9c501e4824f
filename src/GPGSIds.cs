/// <summary>
/// Constant achievement id strings, one for completing each of areas one to five; other code refers
/// to them by these names rather than by their literal values.
/// </summary>
public static class GPGSIds
{
	public const string achievement_complete_area_1 = "ACHIEVEMENT_ID_AREA_1";
	public const string achievement_complete_area_2 = "ACHIEVEMENT_ID_AREA_2";
	public const string achievement_complete_area_3 = "ACHIEVEMENT_ID_AREA_3";
	public const string achievement_complete_area_4 = "ACHIEVEMENT_ID_AREA_4";
	public const string achievement_complete_area_5 = "ACHIEVEMENT_ID_AREA_5";
}
