/// <summary>
/// Where a tournament was started from.
/// </summary>
public enum TournamentStartOrigin
{
	MainMenu,
	TournamentCooldown,
	TournamentCooldownAfterLoss,
	TournamentWithoutCooldown,
	TournamentWin,
	AfterPractice
}
