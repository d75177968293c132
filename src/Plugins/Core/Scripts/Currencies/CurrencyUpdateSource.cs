namespace Jalbelio.Currencies
{
	/// <summary>
	/// Why a currency balance changed.
	/// </summary>
	public enum CurrencyUpdateSource
	{
		StartingAmount,
		InstallConversion,
		Shop,
		Reward,
		InGame,
		TournamentRoundWin,
		ClearCooldown,
		FTUEReward,
		QuestsV2,
		Debug
	}
}
