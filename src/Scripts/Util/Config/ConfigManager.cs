using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's settings, read once from the Resources asset "Config/GameSettings" (a JSON object with the
/// sections main, urls, version, store, apiKeys and googleAnalytics).
/// The game servers' base URLs point at this machine; the environment variable GAME_SERVER_URL
/// (e.g. http://127.0.0.1:8765) overrides the asset's server address, so tests and the player can point
/// them at a local stand-in server.
/// </summary>
public static class ConfigManager
{
	public const string SettingsPath = "Config/GameSettings";

	private static JObject settings;
	private static ConfigMain configMain;
	private static ConfigUrls configUrls;
	private static ConfigVersion configVersion;
	private static ConfigStore configStore;
	private static ConfigApiKeys configApiKeys;

	public static ConfigMain ConfigMain
	{
		get
		{
			if (configMain == null)
			{
				configMain = Section("main").ToObject<ConfigMain>();
			}
			return configMain;
		}
	}

	public static ConfigUrls ConfigUrls
	{
		get
		{
			if (configUrls == null)
			{
				configUrls = Section("urls").ToObject<ConfigUrls>();
			}
			return configUrls;
		}
	}

	public static ConfigVersion ConfigVersion
	{
		get
		{
			if (configVersion == null)
			{
				configVersion = Section("version").ToObject<ConfigVersion>();
			}
			return configVersion;
		}
	}

	public static ConfigStore ConfigStore
	{
		get
		{
			if (configStore == null)
			{
				configStore = Section("store").ToObject<ConfigStore>();
			}
			return configStore;
		}
	}

	public static ConfigApiKeys ConfigApiKeys
	{
		get
		{
			if (configApiKeys == null)
			{
				configApiKeys = Section("apiKeys").ToObject<ConfigApiKeys>();
			}
			return configApiKeys;
		}
	}

	/// <summary>
	/// Sets the Google Analytics component's tracking codes and app data from the settings.
	/// </summary>
	public static void LoadGoogleAnalyticsSettingsForCurrentProject(GoogleAnalyticsV4 gav4)
	{
		if (gav4 == null)
		{
			throw new ArgumentNullException("gav4");
		}

		JObject ga = Section("googleAnalytics");
		gav4.androidTrackingCode = (string)ga["androidTrackingCode"];
		gav4.IOSTrackingCode = (string)ga["IOSTrackingCode"];
		gav4.otherTrackingCode = (string)ga["otherTrackingCode"];
		gav4.productName = ConfigMain.App_name;
		gav4.bundleIdentifier = ConfigMain.Bundle_identifier;
		gav4.bundleVersion = ConfigVersion.GetFullVersion();
	}

	private static JObject Section(string name)
	{
		if (settings == null)
		{
			TextAsset asset = Resources.Load<TextAsset>(SettingsPath);
			if (asset == null)
			{
				throw new UnityException("ConfigManager: the settings asset " + SettingsPath + " is missing");
			}
			settings = JObject.Parse(asset.text);
		}

		JObject section = settings[name] as JObject;
		if (section == null)
		{
			throw new UnityException("ConfigManager: the settings have no section " + name);
		}
		return section;
	}
}
