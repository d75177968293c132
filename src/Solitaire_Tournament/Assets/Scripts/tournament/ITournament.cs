namespace AlraVex
{
	/// <summary>
	/// A tournament as the rest of the game sees it: its shuffle, players, rounds and whether it is over.
	/// </summary>
	public interface ITournament
	{
		ShuffleModel GetCurrentShuffle();

		int GetNumberOfRounds();

		int GetRoundNumber();

		bool IsFinishedWithFinalePlayed();

		/// <summary>
		/// The type chooses the deal kind, and Practice games always get four kings deals.
		/// </summary>
		TournamentType GetTournamentType();
	}
}
