/// <summary>
/// The game's version (section "version" of ConfigManager's settings).
/// </summary>
public class ConfigVersion
{
	public string version;
	public string lastCommit;

	/// <summary>The version as major.minor.patch, e.g. "1.2.23".</summary>
	public string GetFullVersion()
	{
		return version;
	}

	/// <summary>The version as one comparable number: major * 10000 + minor * 100 + patch (1.2.23 is 10223).</summary>
	public int GetFullVersionParsed()
	{
		int parsed = 0;
		string[] parts = (version ?? string.Empty).Split('.');
		for (int i = 0; i < 3; i++)
		{
			int part = 0;
			if (i < parts.Length)
			{
				int.TryParse(parts[i], out part);
			}
			parsed = parsed * 100 + part;
		}
		return parsed;
	}

	public string GetLastCommit()
	{
		return lastCommit;
	}
}
