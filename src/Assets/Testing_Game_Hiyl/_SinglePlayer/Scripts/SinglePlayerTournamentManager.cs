using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Single player: every game is a one round tournament of the local player alone, on a new deal.
	/// Announced as the sticky BaseTournamentManager.
	/// </summary>
	public class SinglePlayerTournamentManager : BaseTournamentManager
	{
		protected Player user;

		protected IEndGameResult lastGameResult;

		protected PlayerMatch currentMatch;

		public SinglePlayerTournamentManager()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => user = e.instance.userPlayer);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
		}

		/// <summary>
		/// Starts the game: a new deal from shuffleManager.
		/// </summary>
		public void StartTournament(ShuffleManager shuffleManager)
		{
			List<Player> players = new List<Player>();
			if (user != null)
			{
				players.Add(user);
			}

			List<ShuffleModel> shuffles = new List<ShuffleModel>();
			shuffles.Add(shuffleManager.GetRandomShuffleModelForGame(1, TournamentType.Normal));

			TournamentModel model = new TournamentModel(players, shuffles, 1);
			List<List<PlayerMatch>> matches = new List<List<PlayerMatch>>();
			currentMatch = new PlayerMatch(user, null);
			matches.Add(new List<PlayerMatch> { currentMatch });
			model.SetTournamentPlayerMatches(matches);

			tournamentModel = model;
			lastGameResult = null;
			tournamentStarted = true;
			EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Normal));
		}

		public override void StartNewTournament()
		{
			tournamentStarted = false;
			tournamentModel = null;
		}

		public override void EndTournament(bool userWon)
		{
			tournamentStarted = false;
			EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(userWon));
		}

		private void AtGameFinished(GameChannel.TheGameHasFinished e)
		{
			if (!tournamentStarted || e.gameResult == null)
			{
				return;
			}

			lastGameResult = e.gameResult;
			if (currentMatch != null && e.gameResult.IsAnyWin())
			{
				currentMatch.SetWinner(user);
			}
			EndTournament(e.gameResult.IsAnyWin());
		}

		public override IEndGameResult GetGameResult()
		{
			return lastGameResult;
		}
	}
}
