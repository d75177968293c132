/// <summary>
/// Where the tracked tournament was started from (the tracking labels of TournamentStartOrigin).
/// </summary>
public enum StartOrigin
{
	UNKNOWN,
	MAIN_MENU,
	COOLDOWN,
	COOLDOWN_AFTER_LOSS,
	WITHOUT_COOLDOWN,
	TOURNAMENT_WIN,
	AFTER_PRACTICE
}
