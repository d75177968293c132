namespace Jalbelio.Navigation
{
	/// <summary>
	/// The screen ManagerStarter opens first (ConfigMain.Default_screen_to_start holds its number, -1 for the default).
	/// </summary>
	public enum MainScreen
	{
		Tournament,
		ZeroMagicShopModal,
		TournamentCooldownModal,
		TournamentWinModal,
		FacebookExampleModal,
		GameResultsModal,
		TournamentNoTree,
		PracticeGame
	}
}
