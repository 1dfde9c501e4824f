// Stand-in for I2 Localization's I2.Loc.LocalizationManager: the game's term table (Localization/terms.csv beside the
// program; first line "Term,<Language> (<code>)", then "term,text" lines whose text runs to the end of the line) and the
// current language. Only English is shipped.
using System;
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static Dictionary<string, string> terms;
		static string language, languageCode;

		// Only the shipped language exists, so choosing one keeps it.
		public static string CurrentLanguage
		{
			get { Load(); return language; }
			set { Load(); }
		}

		public static string CurrentLanguageCode
		{
			get { Load(); return languageCode; }
		}

		public static List<string> GetAllLanguages()
		{
			return new List<string> { CurrentLanguage };
		}

		public static List<string> GetAllLanguagesCode()
		{
			return new List<string> { CurrentLanguageCode };
		}

		// A missing term answers the term itself.
		public static string GetTermTranslation(string term)
		{
			Load();
			string text;
			return terms.TryGetValue(term, out text) ? text : term;
		}

		static void Load()
		{
			if (terms != null)
				return;
			terms = new Dictionary<string, string>();
			language = "English";
			languageCode = "en";
			string path = Path.Combine(AppContext.BaseDirectory, "Localization", "terms.csv");
			if (!File.Exists(path))
				return;
			string[] lines = File.ReadAllLines(path);
			string[] head = lines[0].Split(',')[1].Split('(', ')');
			language = head[0].Trim();
			languageCode = head[1].Trim();
			for (int i = 1; i < lines.Length; i++)
			{
				int comma = lines[i].IndexOf(',');
				if (comma > 0)
					terms[lines[i].Substring(0, comma)] = lines[i].Substring(comma + 1);
			}
		}
	}
}
