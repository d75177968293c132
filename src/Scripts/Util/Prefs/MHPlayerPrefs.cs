/*
 * Stores typed values in Unity's PlayerPrefs, with the PrefType choosing how to read and write
 * them. Bools are kept as ints 0/1. An array keeps its length under the key itself and item i
 * under key_i. Every write and delete ends with PlayerPrefs.Save. GetPref returns object, so
 * callers cast to the type they asked for.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Typed player prefs over Unity's PlayerPrefs: bools as 0/1, arrays as a count plus one entry per item.
/// </summary>
public static class MHPlayerPrefs
{
	public static object GetPref(PrefType type, string key, object defaultValue)
	{
		// A missing key gives the caller's default for every type, arrays included.
		if (!PlayerPrefs.HasKey(key))
		{
			return defaultValue;
		}

		switch (type)
		{
			case PrefType.INT:
				return PlayerPrefs.GetInt(key);
			case PrefType.BOOL:
				return PlayerPrefs.GetInt(key) != 0;
			case PrefType.FLOAT:
				return PlayerPrefs.GetFloat(key);
			case PrefType.STRING:
				return PlayerPrefs.GetString(key);
			default:
				// Only the two array types reach here, since the four scalar types return above.
				return GetPrefArray(type, key);
		}
	}

	public static void SetPref(PrefType type, string key, object value)
	{
		switch (type)
		{
			case PrefType.INT:
				// Convert accepts any number type or a numeric string, e.g. a long 5 or "5". A
				// value outside the int range throws.
				PlayerPrefs.SetInt(key, Convert.ToInt32(value, CultureInfo.InvariantCulture));
				break;
			case PrefType.BOOL:
				PlayerPrefs.SetInt(key, (bool)value ? 1 : 0);
				break;
			case PrefType.FLOAT:
				PlayerPrefs.SetFloat(key, Convert.ToSingle(value, CultureInfo.InvariantCulture));
				break;
			case PrefType.STRING:
				PlayerPrefs.SetString(key, (string)value);
				break;
			case PrefType.INT_ARRAY:
				var ints = (int[])value;
				// For key "ids" holding [4, 7], the count 2 goes under "ids" and the items under
				// "ids_0" and "ids_1". Reads stop at the stored count.
				PlayerPrefs.SetInt(key, ints.Length);
				for (int i = 0; i < ints.Length; i++)
				{
					PlayerPrefs.SetInt(key + "_" + i, ints[i]);
				}
				break;
			case PrefType.STRING_ARRAY:
				var strings = (string[])value;
				PlayerPrefs.SetInt(key, strings.Length);
				for (int i = 0; i < strings.Length; i++)
				{
					PlayerPrefs.SetString(key + "_" + i, strings[i]);
				}
				break;
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// An array pref; an empty array when the key was never set.
	/// </summary>
	public static object GetPrefArray(PrefType type, string key)
	{
		// An unset key gives count 0 and thus an empty array.
		int count = PlayerPrefs.GetInt(key, 0);
		if (type == PrefType.INT_ARRAY)
		{
			var ints = new int[count];
			for (int i = 0; i < count; i++)
			{
				ints[i] = PlayerPrefs.GetInt(key + "_" + i);
			}
			return ints;
		}

		var strings = new string[count];
		for (int i = 0; i < count; i++)
		{
			strings[i] = PlayerPrefs.GetString(key + "_" + i);
		}
		return strings;
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeletePref(string key)
	{
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}

	public static void ClearAll()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}
}
