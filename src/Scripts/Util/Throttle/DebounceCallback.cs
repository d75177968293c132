using System;
using System.Collections;
using Jalbelio.Base;
using UnityEngine;

/// <summary>
/// Runs the action once, throttleTime seconds after the last of a burst of triggers.
/// </summary>
public class DebounceCallback
{
	public float throttleTime = 1f;

	private readonly Action action;
	private float dueTime;
	private bool pending;

	public DebounceCallback(Action action, string name = "DebounceCallback")
	{
		this.action = action;
	}

	public void Trigger()
	{
		dueTime = Time.time + throttleTime;
		if (!pending)
		{
			pending = true;
			MHObject.mono.StartCoroutine(WaitAndRun());
		}
	}

	/// <summary>
	/// Runs a pending action now.
	/// </summary>
	public void ForceFinish()
	{
		if (pending)
		{
			pending = false;
			action();
		}
	}

	private IEnumerator WaitAndRun()
	{
		while (pending && Time.time < dueTime)
		{
			yield return null;
		}
		ForceFinish();
	}
}
