/*
 * Creates a NaggingManager when the app starts and keeps it in this module for the module's
 * lifetime.
 */
using UnityEngine;

[System.Serializable]
public class NaggingManagerMHModule : MHModule
{
	private AlraVex.NaggingManager naggingManager;

	public NaggingManagerMHModule () : base ()
	{
	}

	public override void AtStartApp () 
	{
		// A new instance is made on every AtStartApp call and replaces any earlier one.
		naggingManager = new AlraVex.NaggingManager();
		if (naggingManager == null)
		{
			throw new UnityEngine.UnityException("Could not create NaggingManager!");
		} 
	}
}
