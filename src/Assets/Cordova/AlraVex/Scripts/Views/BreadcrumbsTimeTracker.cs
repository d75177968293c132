using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Timed breadcrumbs: each Track(category, action) notes how long after the previous step of the same
/// category it came (the first step of a category counts from 0) and leaves it in the
/// crash reporter's "breadcrumbs" tab, so a report shows where and how slowly a flow (e.g. a tree round) went.
/// </summary>
public class BreadcrumbsTimeTracker
{
	private static BreadcrumbsTimeTracker instance;

	private readonly Dictionary<string, float> lastTimeByCategory = new Dictionary<string, float>();

	public static BreadcrumbsTimeTracker Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new BreadcrumbsTimeTracker();
			}
			return instance;
		}
	}

	public void Track(string category, string action)
	{
		float now = Time.realtimeSinceStartup;
		float last;
		float sincePrevious = lastTimeByCategory.TryGetValue(category, out last) ? now - last : 0f;
		lastTimeByCategory[category] = now;

		string seconds = sincePrevious.ToString("0.00", CultureInfo.InvariantCulture);
		Bugsnag.AddToTab("breadcrumbs", category, action + " (+" + seconds + "s)");
		if (Debug.isDebugBuild)
		{
			Debug.Log("Breadcrumb " + category + ": " + action + " +" + seconds + "s");
		}
	}
}
