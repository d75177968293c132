using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// The main settings of the game (section "main" of ConfigManager's settings).
/// </summary>
public class ConfigMain
{
	public string App_name;

	[JsonConverter(typeof(StringEnumConverter))]
	public ProjectList.ProjectCode projectCode;

	/// <summary>The game's identifier on the game servers (CIL game id, crash report tag).</summary>
	public string configBundle;

	/// <summary>The game's name on the leaderboard server.</summary>
	public string Leaderboard_game;

	/// <summary>The screen the tournament flavour opens at start (a MainScreen value), or -1 for the scene's choice.</summary>
	public int Default_screen_to_start = -1;

	/// <summary>The platform code sent to the servers (e.g. "android", "ios").</summary>
	public string projectUnityPlatform;

	/// <summary>Seconds between two sends of the analytics queue.</summary>
	public float Mhanalytics_send_interval = 30f;

	/// <summary>The project's name in the analytics URL.</summary>
	public string Mhanalytics_code;

	public string Bundle_identifier;

	/// <summary>The client identifier sent to the game servers: the project code and the platform, e.g. "tow1_android".</summary>
	public string GetProjectAndPlatform()
	{
		return projectCode.ToString().ToLower() + "_" + projectUnityPlatform;
	}
}
