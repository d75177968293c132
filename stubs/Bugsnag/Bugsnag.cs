// Stand-in for the Bugsnag crash-reporting SDK: keeps what the game sends (tabs of metadata, notified
// errors, breadcrumbs) in memory instead of sending it, for the run (an engine Reset forgets it), and writes
// each to standard error ("Bugsnag tab ..."). Only the members the game calls.
using System;
using System.Collections.Generic;

public static class Bugsnag
{
	public static readonly Dictionary<string, Dictionary<string, string>> Tabs = new Dictionary<string, Dictionary<string, string>>();

	static Bugsnag() { UnityEngine.Engine.OnReset += () => Tabs.Clear(); }

	public static void AddToTab(string tabName, string attributeName, string attributeValue)
	{
		Dictionary<string, string> tab;
		if (!Tabs.TryGetValue(tabName, out tab)) Tabs[tabName] = tab = new Dictionary<string, string>();
		tab[attributeName] = attributeValue;
		Console.Error.WriteLine("Bugsnag tab " + tabName + " " + attributeName + " = " + attributeValue);
	}
}
