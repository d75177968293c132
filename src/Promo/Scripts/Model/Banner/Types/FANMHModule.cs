using System;
using UnityEngine;

/// <summary>
/// Creates the project's Facebook Audience Network side at app start, so the FAN banner types can tell whether an ad
/// is available (in this build: never).
/// </summary>
[Serializable]
public class FANMHModule : MHModule
{
	private Jalbelio.FAN.FANManager fan;

	public override void AtStartApp()
	{
		fan = new Jalbelio.FAN.FANManager();
		if (fan == null)
		{
			throw new UnityException("Could not create FANManager");
		}
	}
}
