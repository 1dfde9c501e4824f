// Stand-in for I2 Localization's I2.Loc.LocalizationManager: the game's term tables, one a language
// (Localization/terms*.csv beside the program, terms.csv first; first line "Term,<Language> (<code>)", then "term,text"
// lines whose text runs to the end of the line; a term a table lacks comes from the first), and the current language,
// kept in the player prefs as I2 keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string prefsKey = "I2 Language";
		static List<string> languages, codes;
		static List<Dictionary<string, string>> tables;
		static int current;

		public static string CurrentLanguage
		{
			get { Load(); return languages[current]; }
			set
			{
				Load();
				if (languages.Contains(value))
				{
					current = languages.IndexOf(value);
					PlayerPrefs.SetString(prefsKey, value);
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get { Load(); return codes[current]; }
		}

		public static List<string> GetAllLanguages()
		{
			Load();
			return new List<string>(languages);
		}

		public static List<string> GetAllLanguagesCode()
		{
			Load();
			return new List<string>(codes);
		}

		// A missing term answers the term itself.
		public static string GetTermTranslation(string term)
		{
			Load();
			string text;
			return tables[current].TryGetValue(term, out text) || tables[0].TryGetValue(term, out text) ? text : term;
		}

		static void Load()
		{
			if (tables != null)
				return;
			languages = new List<string>();
			codes = new List<string>();
			tables = new List<Dictionary<string, string>>();
			string folder = Path.Combine(AppContext.BaseDirectory, "Localization");
			List<string> files = Directory.Exists(folder) ? new List<string>(Directory.GetFiles(folder, "terms*.csv")) : new List<string>();
			files.Sort((a, b) => string.CompareOrdinal(Path.GetFileName(a) == "terms.csv" ? "" : a, Path.GetFileName(b) == "terms.csv" ? "" : b));
			foreach (string path in files)
			{
				string[] lines = File.ReadAllLines(path);
				string[] head = lines[0].Split(',')[1].Split('(', ')');
				languages.Add(head[0].Trim());
				codes.Add(head[1].Trim());
				var terms = new Dictionary<string, string>();
				for (int i = 1; i < lines.Length; i++)
				{
					int comma = lines[i].IndexOf(',');
					if (comma > 0)
						terms[lines[i].Substring(0, comma)] = lines[i].Substring(comma + 1);
				}
				tables.Add(terms);
			}
			if (tables.Count == 0)
			{
				languages.Add("English");
				codes.Add("en");
				tables.Add(new Dictionary<string, string>());
			}
			current = Math.Max(0, languages.IndexOf(PlayerPrefs.GetString(prefsKey)));
		}
	}
}
