namespace MagicPowerUp
{
	/// <summary>Whether the magic power-up can be used now (a face down tableau card exists and the game allows it).</summary>
	public enum MagicState
	{
		Enabled,
		Disabled
	}
}
