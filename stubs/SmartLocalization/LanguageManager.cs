// Stand-in for SmartLocalization's LanguageManager: the English texts from data/localization/en.json (a flat JSON object, key -> text); a missing key gives the key itself.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode, englishName;
		public SmartCultureInfo(string languageCode, string englishName)
		{
			this.languageCode = languageCode;
			this.englishName = englishName;
		}
	}

	public class LanguageManager
	{
		static LanguageManager instance;
		readonly Dictionary<string, string> texts;

		public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }
		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

		// The stand-in ships one language.
		LanguageManager()
		{
			CurrentlyLoadedCulture = new SmartCultureInfo("en", "English");
			var file = Path.Combine(StandIn.DataPath, "localization", CurrentlyLoadedCulture.languageCode + ".json");
			texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
		}

		public string GetTextValue(string key)
		{
			string text;
			return texts.TryGetValue(key, out text) ? text : key;
		}

		public bool HasKey(string key) { return texts.ContainsKey(key); }
	}
}
