using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Translated texts by key, from the Resources table "Localization/&lt;language code&gt;" (a JSON object of key: text).
/// Placeholders are written {name}; a key without a text reads as the key itself.
/// </summary>
public static class Language
{
	private static Dictionary<string, string> texts;
	private static LanguageCode loadedLanguage;

	public static LanguageCode CurrentLanguage()
	{
		switch (Application.systemLanguage)
		{
			case SystemLanguage.German: return LanguageCode.DE;
			case SystemLanguage.French: return LanguageCode.FR;
			case SystemLanguage.Spanish: return LanguageCode.ES;
			case SystemLanguage.Italian: return LanguageCode.IT;
			case SystemLanguage.Portuguese: return LanguageCode.PT;
			default: return LanguageCode.EN;
		}
	}

	public static string Get(string key)
	{
		if (texts == null || loadedLanguage != CurrentLanguage())
		{
			loadedLanguage = CurrentLanguage();
			var table = Resources.Load<TextAsset>("Localization/" + loadedLanguage) ?? Resources.Load<TextAsset>("Localization/" + LanguageCode.EN);
			texts = table == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(table.text);
		}

		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}

	public static string Get(string key, Dictionary<string, string> replacements)
	{
		string text = Get(key);
		foreach (var pair in replacements)
		{
			text = text.Replace("{" + pair.Key + "}", pair.Value);
		}
		return text;
	}

	public static string Get(string key, string replacement)
	{
		return Get(key).Replace("{0}", replacement);
	}
}
