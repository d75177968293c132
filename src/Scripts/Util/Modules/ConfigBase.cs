using UnityEngine;

/// <summary>
/// Base of the configuration assets (module bundles, modules, palettes). Their values are set in the
/// editor and read by the game; a change at run time is refused.
/// </summary>
public abstract class ConfigBase : ScriptableObject
{
	protected void RejectChange()
	{
		if (Application.isPlaying)
		{
			throw new UnityException(GetType().Name + " " + name + " is configuration and can't be changed while the game runs");
		}
	}
}
