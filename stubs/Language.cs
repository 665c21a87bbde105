// Stand-in for M2H Localization (Language, LanguageCode): looks keys up in <folder>/<CODE>/<Sheet>.txt (key=value lines); the folder is KNIGHTSPP_LANGUAGES or <app folder>/Languages.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum LanguageCode
{
	AA,
	AB,
	AS,
	BR,
	DE,
	EN,
	ES,
	IT,
}

public class Language
{
	const string PrefsKey = "M2H_lastLanguage";

	static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

	// The chosen language is kept in PlayerPrefs, so it survives a restart; EN when none was chosen.
	public static LanguageCode CurrentLanguage()
	{
		LanguageCode code;
		return Enum.TryParse(PlayerPrefs.GetString(PrefsKey, "EN"), out code) ? code : LanguageCode.EN;
	}

	public static void SwitchLanguage(LanguageCode code)
	{
		PlayerPrefs.SetString(PrefsKey, code.ToString());
	}

	public static void SwitchLanguage(string code)
	{
		SwitchLanguage((LanguageCode)Enum.Parse(typeof(LanguageCode), code, true));
	}

	// The text of key in that sheet of the current language, or "MISSING LANG:key".
	public static string Get(string key, string sheet)
	{
		string value;
		if (Sheet(CurrentLanguage(), sheet).TryGetValue(key, out value))
			return value;
		return "MISSING LANG:" + key;
	}

	static Dictionary<string, string> Sheet(LanguageCode code, string sheet)
	{
		string folder = Environment.GetEnvironmentVariable("KNIGHTSPP_LANGUAGES");
		if (string.IsNullOrEmpty(folder))
			folder = Path.Combine(AppContext.BaseDirectory, "Languages");
		string path = Path.Combine(folder, code.ToString(), sheet + ".txt");

		Dictionary<string, string> entries;
		if (sheets.TryGetValue(path, out entries))
			return entries;
		entries = new Dictionary<string, string>();
		if (File.Exists(path))
		{
			foreach (string line in File.ReadAllLines(path))
			{
				int eq = line.IndexOf('=');
				if (line.Trim().Length == 0 || line.StartsWith("//") || eq < 0)
					continue;
				entries[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}
		sheets[path] = entries;
		return entries;
	}
}
