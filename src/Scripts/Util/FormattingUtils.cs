using System;
using System.Globalization;

/// <summary>
/// Number formats for the UI.
/// </summary>
public static class FormattingUtils
{
	private static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

	/// <summary>
	/// A number in at most three significant digits with a thousands suffix: 950, 1.2K, 45.3K, 120K, 3.4M.
	/// </summary>
	public static string DoubleToShortString(double number)
	{
		string sign = number < 0 ? "-" : string.Empty;
		double value = Math.Abs(number);
		int suffix = 0;
		while (value >= 1000 && suffix < Suffixes.Length - 1)
		{
			value /= 1000;
			suffix++;
		}

		if (suffix == 0)
		{
			return sign + Math.Floor(value).ToString(CultureInfo.InvariantCulture);
		}

		// Truncate rather than round, so 999,999 reads 999K and not 1000K.
		double shown = value >= 100 ? Math.Floor(value) : Math.Floor(value * 10) / 10;
		return sign + shown.ToString("0.#", CultureInfo.InvariantCulture) + Suffixes[suffix];
	}
}
