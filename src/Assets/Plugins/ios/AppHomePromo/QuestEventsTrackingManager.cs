/*
 * Turns tournament round-end and undo events into quest condition events sent through the
 * inherited LogEvent, keeping per-round state in a TournamentTracking attached by
 * SetTournamentTracking. At round end the result is stored on the last round and the conditions
 * are logged. Tracking is dropped after a practice round or a finished tournament, and a
 * SendQuestProgressToServer event is published either way.
 */
using UnityEngine;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.QuestsV2;


namespace AlraVex
{
	public class QuestEventsTrackingManager : TrackingBase
	{
		TournamentTracking tournamentTracking;

		public QuestEventsTrackingManager (UserManager userManager, MagicManager magicManager )
		{
			this.userManager = userManager;
			this.magicManager = magicManager;
		}

		public void SetTournamentTracking(TournamentTracking tournamentTracking)
		{
			this.tournamentTracking = tournamentTracking;
		}

		public void UnsetTournamentTracking()
		{
			this.tournamentTracking = null;
		}

		protected bool TournamentTrackingIsValid()
		{
			return tournamentTracking != null && tournamentTracking.GetLastRound() != null;
		}

		public void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			int roundNumber = e.lastPlayedRoundNumber;

			var result = e.gameResult as EndGameResult;

			// Without attached tracking or an EndGameResult, no condition is logged, but progress
			// is still published at the end of the method.
			if (tournamentTracking != null && result != null)
			{
				tournamentTracking.GetLastRound().SetEndGameResult(result);

				// The checks sit in three separate try blocks, so an exception in one group is
				// logged and the later groups still run.
				try {
					if (e.gameResult.IsAnyWin()) {
						LogEvent("Quest", "Condition", "Round won");
					}

					if (e.gameResult.IsAnyWin() && e.tournament.IsFinishedWithFinalePlayed()) {
						LogEvent("Quest", "Condition", "Tournament won");
					}

					// A round-3 win scoring 154 logs 150p, 154p, 150p r3 and 154p r3, while a
					// score of 151 in that round logs only 150p and 150p r3.
					if (e.gameResult.IsAnyWin() && tournamentTracking.GetLastRound().IsHighScore()) {
						LogEvent("Quest", "Condition", "150p");
						if (tournamentTracking.GetLastRound().IsMaxScore()) {
							LogEvent("Quest", "Condition", "154p");
						}
							
						if (roundNumber == 3) {
							LogEvent("Quest", "Condition", "150p r3");
							if (tournamentTracking.GetLastRound().IsMaxScore()) {
								LogEvent("Quest", "Condition", "154p r3");
							}
						}
					}
				} catch (System.Exception ex) {
					Debug.LogException(ex);
				}

				try {
					if (e.gameResult.IsAnyWin() && tournamentTracking.GetLastRound().usedMagic) {
						LogEvent("Quest", "Condition", "Win magic round");
					}

					if (tournamentTracking.WonRematch()) {
						LogEvent("Quest", "Condition", "Draw win");
					}

					// The card counts go out as the event value, on wins and losses alike.
					LogEvent ("Quest", "Condition", "Foundation cards", e.gameResult.GetLocalUserCardsSent());
					LogEvent ("Quest", "Condition", "Bonus cards sent", e.gameResult.GetLocalUserCardsSentFirst());
				} catch (System.Exception ex) {
					Debug.LogException(ex);
				}

				try {
					if (!e.WasPractice() && e.tournament.IsFinishedWithFinalePlayed() && tournamentTracking.FourKingAllRounds()) {
						LogEvent("Quest", "Condition", "4k all rounds");
					}

					// Tracking is cleared only after the 4k check above, which reads every stored
					// round.
					if (e.WasPractice() || e.tournament.IsFinishedWithFinalePlayed()) {
						tournamentTracking.Reset();
						this.tournamentTracking = null;
					}
				} catch (System.Exception ex) {
					Debug.LogException(ex);
				}
			}

			EventBus.Instance.Publish (new QuestChannel.SendQuestProgressToServer());
		}

		public void AtUserUsedUndo(BoardChannel.UndoActionEventValid e)
		{
			if (TournamentTrackingIsValid()) {
				// The flag makes only the first undo of each round log an event.
				if (!tournamentTracking.GetLastRound().usedUndo) {
					tournamentTracking.GetLastRound().usedUndo = true;

					LogEvent("Quest", "Condition", "First undo in round");
				}
			}
		}
	}
}
