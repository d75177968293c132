using System;
using UnityEngine;

/// <summary>
/// Runs the action at most once per throttleTime seconds: a trigger within that time after the last run is dropped
/// (a double tap runs a button once).
/// </summary>
public class ThrottleCallback
{
	public float throttleTime = 0.3f;
	public bool debug;

	private readonly Action action;
	private readonly string name;
	private float lastRun = float.NegativeInfinity;

	public ThrottleCallback(Action action, string name = "ThrottleCallback")
	{
		this.action = action;
		this.name = name;
	}

	public void Trigger()
	{
		float now = Time.realtimeSinceStartup;
		if (now - lastRun < throttleTime)
		{
			if (debug)
			{
				Logger.Info(name + " throttled");
			}
			return;
		}
		lastRun = now;
		if (debug)
		{
			Logger.Info(name + " triggered");
		}
		action();
	}
}
