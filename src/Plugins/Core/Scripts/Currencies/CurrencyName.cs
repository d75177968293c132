namespace Jalbelio.Currencies
{
	/// <summary>
	/// The currencies by name; the lower-case name is the one the servers (CIL, quests) send and keep.
	/// </summary>
	public enum CurrencyName
	{
		Magic,
		Diamonds,
		Coins,
		PiggyBank,
		TournamentWithoutCooldown,
		InGameTime
	}
}
