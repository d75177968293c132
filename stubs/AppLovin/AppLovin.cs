// Stand-in for the AppLovin SDK for Unity: a plain ad network with no ads. No interstitial ever loads, so
// none is shown: a preload or a show answers "LOADINTERFAILED" to the listener object (by its name, with
// SendMessage("onAppLovinEventReceived"), as the SDK does) on the next frame. Calls are kept in Calls.
using System.Collections.Generic;
using UnityEngine;

public static class AppLovin
{
	/// <summary>The calls the game made, in order (InitializeSdk, PreloadInterstitial, ShowInterstitial...).</summary>
	public static readonly List<string> Calls = new List<string>();
	static readonly List<string> pending = new List<string>();
	static string listener;
	static bool hooked;

	static void Hook()
	{
		if (hooked) return;
		hooked = true;
		Engine.OnFrame += Deliver;
		Engine.OnReset += () => { pending.Clear(); Calls.Clear(); listener = null; };
	}

	static void Answer(string ev) { Hook(); pending.Add(ev); }

	static void Deliver()
	{
		if (pending.Count == 0) return;
		var events = new List<string>(pending);
		pending.Clear();
		var target = listener == null ? null : GameObject.Find(listener);
		if (target == null) return;
		foreach (var ev in events) target.SendMessage("onAppLovinEventReceived", ev, SendMessageOptions.DontRequireReceiver);
	}

	public static void SetUnityAdListener(string gameObjectName) { Calls.Add("SetUnityAdListener " + gameObjectName); listener = gameObjectName; }
	public static void InitializeSdk() { Calls.Add("InitializeSdk"); }
	public static void PreloadInterstitial() { Calls.Add("PreloadInterstitial"); Answer("LOADINTERFAILED"); }
	public static bool HasPreloadedInterstitial() { return false; }
	public static void ShowInterstitial() { Calls.Add("ShowInterstitial"); Answer("LOADINTERFAILED"); }
}
