using System.Collections.Generic;

namespace AlraVex
{
	/// <summary>
	/// The bracket of a tournament: the matches of every round, advanced round by round.
	/// </summary>
	public interface ITreeProgression
	{
		List<List<PlayerMatch>> GetGeneratedPlayerMatches();

		int GetMaxNumberOfRounds();

		/// <summary>
		/// Plays the matches of the current round that have no winner yet and moves the winners to the next round.
		/// </summary>
		void DoProgress();

		/// <summary>
		/// Picks the winner of the final.
		/// </summary>
		void SelectWinnerAtEndTournament();
	}
}
