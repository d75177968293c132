// Stand-in for Google Analytics for Unity (GoogleAnalyticsV4 and its hit builders): keeps every hit the
// game sends, in memory (Hits), under the tracking code of the platform, instead of sending it, and writes
// it to standard error ("GA event ...").
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	/// <summary>A hit as it would be sent: its kind and its parameters.</summary>
	public class Hit
	{
		public string kind;
		public string trackingCode;
		public Dictionary<string, string> parameters = new Dictionary<string, string>();
		public override string ToString() { return kind + " " + string.Join(" ", parameters); }
	}

	static GoogleAnalyticsV4 instance;

	public string androidTrackingCode;
	public string IOSTrackingCode;
	public string otherTrackingCode;
	public string productName;
	public string bundleIdentifier;
	public string bundleVersion;
	/// <summary>The hits sent, oldest first.</summary>
	public readonly List<Hit> Hits = new List<Hit>();

	public static GoogleAnalyticsV4 getInstance() { return instance; }

	void Awake() { instance = this; }
	void OnDestroy() { if (instance == this) instance = null; }

	string TrackingCode { get { return Application.platform == RuntimePlatform.Android ? androidTrackingCode : Application.platform == RuntimePlatform.IPhonePlayer ? IOSTrackingCode : otherTrackingCode; } }

	void Send(string kind, Dictionary<string, string> parameters)
	{
		var hit = new Hit { kind = kind, trackingCode = TrackingCode, parameters = parameters };
		Hits.Add(hit);
		System.Console.Error.WriteLine("GA " + hit);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Send("event", new Dictionary<string, string> { { "category", eventCategory }, { "action", eventAction }, { "label", eventLabel }, { "value", value.ToString() } });
	}

	public void LogException(ExceptionHitBuilder builder)
	{
		Send("exception", new Dictionary<string, string> { { "description", builder.GetExceptionDescription() }, { "fatal", builder.IsFatal().ToString() } });
	}
}

public class ExceptionHitBuilder
{
	string description = "";
	bool fatal;
	public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription) { description = exceptionDescription; return this; }
	public ExceptionHitBuilder SetFatal(bool fatal) { this.fatal = fatal; return this; }
	public string GetExceptionDescription() { return description; }
	public bool IsFatal() { return fatal; }
}
