/*
 * Extends the shared stats manager so that tournament events update its counters. A tournament
 * that ends with the user winning adds one to tournament wins. Each tournament round start adds
 * one to played games, and each tournament start adds one to tournaments played. Every setter is
 * called with true as its second argument.
 */
using Jalbelio.Events;


namespace Jalbelio.InstantSolitaire 
{
	public class InstantSolitaireStatsManager : StatsManager {

		protected override void AddListeners(){
			EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, delegate(TournamentChannel.TournamentEnded ev) {
				if (ev.userWon) {
					this.SetTournamentWins(this.GetTournamentWins() + 1, true);
				}
			});
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, delegate (NavigationChannelTournament.TournamentRoundStart ev) {
				this.SetNumPlayedGames(numPlayedGames + 1, true);
			});

			EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, delegate (TournamentChannel.TournamentStarted ev) {
				this.SetTournamentsPlayed(this.GetTournamentsPlayed() + 1, true);
			});
		}
	}
}
