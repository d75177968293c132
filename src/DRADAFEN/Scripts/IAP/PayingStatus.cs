namespace DRADAFEN
{
	/// <summary>
	/// How much a player has paid so far; stored as an int and compared in this order (nonPayer &lt; regular &lt; dolphin).
	/// any targets a package to every status.
	/// </summary>
	public enum PayingStatus
	{
		noData = 0,
		any = 1,
		nonPayer = 2,
		regular = 3,
		dolphin = 4
	}
}
