using System;

/// <summary>
/// The player's identity on this install: an id made at the first start and kept in the prefs (stats and
/// leaderboard keys start with it), and the user's lifetime in days since that first start.
/// </summary>
public static class MHSessionID
{
	private const string SessionIdKey = "mh_session_id";
	private const string FirstStartKey = "mh_session_first_start";
	private const int SecondsPerDay = 24 * 60 * 60;

	public static string Get()
	{
		string id = (string)MHPlayerPrefs.GetPref(PrefType.STRING, SessionIdKey, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
			MHPlayerPrefs.SetPref(PrefType.STRING, SessionIdKey, id);
		}
		return id;
	}

	/// <summary>Whole days since the first start on this install (0 on the first day).</summary>
	public static int GetUserLifetime()
	{
		int now = DateTimeUtil.GetUnixTimestamp();
		int firstStart = (int)MHPlayerPrefs.GetPref(PrefType.INT, FirstStartKey, 0);
		if (firstStart == 0)
		{
			firstStart = now;
			MHPlayerPrefs.SetPref(PrefType.INT, FirstStartKey, firstStart);
		}
		return Math.Max(0, (now - firstStart) / SecondsPerDay);
	}
}
