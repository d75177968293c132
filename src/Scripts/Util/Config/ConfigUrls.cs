using System;

/// <summary>
/// The addresses of the game servers (section "urls" of ConfigManager's settings). Each address in the
/// settings starts with "{server}", which stands for the server's base URL: the environment variable
/// GAME_SERVER_URL when set, else the settings' "server" value (on this machine, http://127.0.0.1:...).
/// </summary>
public class ConfigUrls
{
	public const string ServerUrlVariable = "GAME_SERVER_URL";

	/// <summary>Which set of base URLs these are (e.g. "local").</summary>
	public class BaseUrls
	{
		public string configType;
	}

	public string server;
	public BaseUrls configBaseUrls = new BaseUrls();

	public string mhapi_base;
	public string xpromo_base;
	public string cdn_base;
	public string mhanalytics_base;
	public string nagging_cdn_path;
	public string loggly_errors;

	/// <summary>The base of the game API (leaderboards, quests, CIL), without a trailing slash.</summary>
	public string Mhapi_base { get { return Resolve(mhapi_base); } }

	/// <summary>The cross-promotion API, ending with a slash.</summary>
	public string Xpromo_base { get { return Resolve(xpromo_base); } }

	/// <summary>The content server, ending with a slash.</summary>
	public string Cdn_base { get { return Resolve(cdn_base); } }

	/// <summary>The analytics endpoint; "{project}" stands for the analytics project code.</summary>
	public string Mhanalytics_base { get { return Resolve(mhanalytics_base); } }

	/// <summary>The nagging (version check) file's path on the content server.</summary>
	public string Nagging_cdn_path { get { return nagging_cdn_path; } }

	/// <summary>The crash log endpoint; "{TOKEN}" and "{TAG}" are filled by the reporter.</summary>
	public string Loggly_errors { get { return Resolve(loggly_errors); } }

	public string GetServerBase()
	{
		string fromEnvironment = Environment.GetEnvironmentVariable(ServerUrlVariable);
		string serverBase = string.IsNullOrEmpty(fromEnvironment) ? server : fromEnvironment;
		return serverBase == null ? string.Empty : serverBase.TrimEnd('/');
	}

	private string Resolve(string url)
	{
		return url == null ? null : url.Replace("{server}", GetServerBase());
	}
}
