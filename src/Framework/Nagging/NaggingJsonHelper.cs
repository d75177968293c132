/*
 * Loads the nagging settings from the CDN and passes them to a caller's callback as a
 * NaggingCDNJsonStruct. The struct holds the latest app version, the available session count and
 * the enabled flag, plus the Unix time at which it was created. CallCDNServer stores the callback
 * and starts the load. Loaded reads the two JSON sections, builds the struct and calls the stored
 * callback. A failed load is only logged, and the callback is not called.
 */
using System.Collections.Generic;
using Jalbelio.Base;

public struct NaggingCDNJsonStruct
{
    string latestVersion;
    int timestamp;
    int availableSessionCount;
    bool isEnabled;

    public NaggingCDNJsonStruct(string version, int sessionCount, bool enabled)
    {
        latestVersion = version;
        availableSessionCount = sessionCount;
        isEnabled = enabled;
        // The timestamp records when the struct was built, not when the data was published. It has
        // no setter.
        timestamp = DateTimeUtil.GetUnixTimestamp();
    }

    public string LatestAppVersion
    {
        get { return latestVersion; }
        set { latestVersion = value; }
    }

    public int SessionCountAvailable
    {
        get { return availableSessionCount; }
        set { availableSessionCount = value; }
    }

    public bool IsEnabled
    {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    public int TimeStamp
    {
        get { return timestamp; }
    }
}


public class NaggingJsonHelper : MHObject
{
	public delegate void Callback (NaggingCDNJsonStruct response);
	/// <summary>
	/// Only one handler is kept. A later CallCDNServer call replaces the handler that an earlier
	/// pending load will call.
	/// </summary>
	Callback jsonHandler;

	public NaggingJsonHelper () : base ()
	{
	}

	public void CallCDNServer(Callback jsonHandler)
	{
		// The URL is the configured CDN base followed by the nagging path.
		string naggingUrl = ConfigManager.ConfigUrls.Cdn_base + ConfigManager.ConfigUrls.Nagging_cdn_path;

		this.jsonHandler = jsonHandler;

		Logger.Info("Nagging CallCDNServer url is " + naggingUrl);
		LeanLoader.load(naggingUrl, new LLOptions()
			.setOnLoad(Loaded)
			.setOnError(FailToLoadJson)
		);
	}


	public void FailToLoadJson(string errorStr)
	{
		Logger.Info("NaggingJsonHelper failed to load with error " + errorStr);
	}


	public void Loaded(LeanJSON json)
	{
		// The version comes from update_fields. The two counts come from config_fields. A missing
		// key or a non-numeric value throws here, before the handler runs.
		NaggingCDNJsonStruct response = new NaggingCDNJsonStruct(((Dictionary<string, string>)json.Object("update_fields"))["latestAppVersion"],
			                               int.Parse(((Dictionary<string, string>)json.Object("config_fields"))["sessionsAvailable"]), 
			                               int.Parse(((Dictionary<string, string>)json.Object("config_fields"))["isEnabled"]) == 1 ? true : false);
		
		jsonHandler(response);

	
	}

}
