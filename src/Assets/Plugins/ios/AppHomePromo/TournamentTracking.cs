/*
 * Keeps an ordered list of RoundTracking entries and appends one per RoundStarted. RoundFinished
 * and GetLastRound act on the newest entry, and Reset empties the list.
 */
using System.Collections.Generic;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.Base;

namespace AlraVex
{
	public class TournamentTracking
	{
		List<RoundTracking> rounds = new List<RoundTracking>();

		public TournamentTracking ()
		{
		}

		public bool WonRematch()
		{
			// A Draw followed by Won or Won4K in the last two rounds counts as a won rematch, and
			// fewer than two rounds gives false.
			if (rounds.Count >= 2) {
				RoundTracking lastRound = rounds[rounds.Count - 1];
				RoundTracking beforeLastRound = rounds[rounds.Count - 2];

				if (beforeLastRound.GetResult() == ResultType.Draw) {
					if (lastRound.GetResult() == ResultType.Won || lastRound.GetResult() == ResultType.Won4K) {
						return true;
					}
				}
			}
			return false;
		}

		public bool FourKingAllRounds()
		{
			// Draw counts as passing here and an empty list returns true, while the results Draw,
			// Won4K, Won return false at the third round.
			foreach (RoundTracking round in rounds) {
				var result = round.GetResult();
				if (result != ResultType.Draw && result != ResultType.Won4K) {
					return false;
				}
			}

			return true;
		}

		public void RoundStarted()
		{
			rounds.Add(new RoundTracking());
		}

		public void RoundFinished(EndGameResult result)
		{
			if (rounds == null || rounds.Count == 0) {
				return;
			}

			rounds[rounds.Count - 1].SetEndGameResult(result);
		}

		public RoundTracking GetLastRound()
		{
			if (rounds == null || rounds.Count == 0) {
				return null;
			}

			return rounds[rounds.Count - 1];
		}

		public void Reset ()
		{
			rounds = new List<RoundTracking>();
		}

	}
}
