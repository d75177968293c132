using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Single player: every game is a one round tournament of the local player alone, on a new deal.
	/// New game from the menu bar (NewGameSinglePlayerPressed; a redeal keeps the deal) gives up the game running: it ends
	/// lost, the game screen closes and the flow opens it again, which deals. Announced as the sticky BaseTournamentManager.
	/// </summary>
	public class SinglePlayerTournamentManager : BaseTournamentManager
	{
		protected Player user;

		protected IEndGameResult lastGameResult;

		protected PlayerMatch currentMatch;

		protected ShuffleModel redealShuffle;

		public SinglePlayerTournamentManager()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => user = e.instance.userPlayer);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGamePressed);
			// Announcing itself as the sticky provider lets PlayerRealtimeModifiersBase pick up
			// the current tournament model.
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
		}

		/// <summary>
		/// Starts the game: a new deal from shuffleManager (after a redeal, the deal of the game given up).
		/// </summary>
		public void StartTournament(ShuffleManager shuffleManager)
		{
			List<Player> players = new List<Player>();
			// Before the user arrives, the tournament has no players, and the match is built with
			// a null user.
			if (user != null)
			{
				players.Add(user);
			}

			List<ShuffleModel> shuffles = new List<ShuffleModel>();
			// A redeal shuffle is used for one game only, then the next game gets a fresh deal.
			shuffles.Add(redealShuffle ?? shuffleManager.GetRandomShuffleModelForGame(1, TournamentType.Normal));
			redealShuffle = null;

			TournamentModel model = new TournamentModel(players, shuffles, 1);
			List<List<PlayerMatch>> matches = new List<List<PlayerMatch>>();
			currentMatch = new PlayerMatch(user, null);
			matches.Add(new List<PlayerMatch> { currentMatch });
			model.SetTournamentPlayerMatches(matches);

			tournamentModel = model;
			// GetGameResult returns null until this game finishes.
			lastGameResult = null;
			tournamentStarted = true;
			EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Normal));
		}

		/// <summary>
		/// Clearing the model makes a later redeal press find no shuffle, so the next game deals
		/// fresh.
		/// </summary>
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
			// EndTournament clears tournamentStarted, so a second finish event for the same game
			// is ignored.
			if (!tournamentStarted || e.gameResult == null)
			{
				return;
			}

			lastGameResult = e.gameResult;
			if (currentMatch != null && e.gameResult.IsAnyWin())
			{
				// A loss leaves the match with no winner.
				currentMatch.SetWinner(user);
			}
			EndTournament(e.gameResult.IsAnyWin());
		}

		private void AtNewGamePressed(GameChannel.NewGameSinglePlayerPressed e)
		{
			// This runs on every press, so a plain new game also clears a stored redeal. The
			// shuffle is read before the game ends.
			redealShuffle = e.isRedeal && tournamentModel != null ? tournamentModel.GetCurrentShuffle() : null;
			// With no running game or end game bus, the press only records the redeal choice.
			if (tournamentStarted && user != null && user.gameData.board != null && user.gameData.board.endGameManagerBus != null)
			{
				user.gameData.SetStuck(true); // the end game manager ends the game given up as lost
			}
		}

		public override IEndGameResult GetGameResult()
		{
			return lastGameResult;
		}
	}
}
