// Stand-in for I2 Localization's I2.Loc.ScriptLocalization: the text of a term in the current language.
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string Get(string term)
		{
			return LocalizationManager.GetTermTranslation(term);
		}
	}
}
