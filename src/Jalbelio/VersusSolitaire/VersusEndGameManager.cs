/*
 * Decides when a versus match ends and announces the end on the global bus. The constructor
 * creates a private bus, gives it to every player's board as endGameManagerBus, subscribes, and
 * clears each player's stuck flag. A finished game, every player getting stuck, or every end-game
 * timer elapsing leads to FindTheWinner, which pauses the game and stops it after two seconds. A
 * quit instead forfeits and then resets navigation. theGameWillFinish lets only the first of these
 * paths run.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Navigation;
using Jalbelio.Timers;

namespace Jalbelio.VersusSolitaire {
	public class VersusEndGameManager : MHObject {
		public List<Player> allPlayers;
		public IEventBus bus;
		/// <summary>
		/// Counts ElapsedEndGameTimer events. The winner is decided when the count equals the
		/// number of players.
		/// </summary>
		private int timersFinished;
		/// <summary>
		/// Counts UserGotStuck events, compared against the number of players in OnUserGotStuck.
		/// </summary>
		private int newGameButtonsPressed;
		private bool theGameWillFinish;
		private Sequence doomsDaySequence;
		private SmarterTimer countdown;
		public int endGameTimerDuration = 60;

		public VersusEndGameManager(List<Player> players) {
			allPlayers = players;
			bus = EventBus.BusFactory();
			bus.SetNameForDebug("EndGameManager");
			AttachPlayersBoardToMyBus();
			AttachListeners();
			timersFinished = 0;
			foreach (var player in players) {
				player.gameData.SetStuck(false);
			}
		}

		private void AttachPlayersBoardToMyBus() {
			foreach (var player in allPlayers) {
				player.gameData.board.endGameManagerBus = bus;
			}
		}

		private void AttachListeners() {
			bus.AddListener<BoardChannel.UserFinishedGame>(this, OnFinishedGame);
			bus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);
			bus.AddListener<BoardChannel.ElapsedEndGameTimer>(this, OnEndGameTimerFinished);
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
			EventBus.Instance.AddListener<GameVersusChannel.QuitTournament>(this, AtQuitTournament);
		}

		private void AtQuitTournament(GameVersusChannel.QuitTournament ev) {
			if (theGameWillFinish) {
				Debug.Log("Something tried to finish a finished game, after finish.");
				return;
			}

			theGameWillFinish = true;
			// Reads allPlayers[0] and allPlayers[1], so at least two players are required.
			var gameResult = new EndGameResultVersus(allPlayers[0], allPlayers[1], ResultType.Forfeit);
			EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame(gameResult));
			EventBus.Instance.Publish<GameChannel.BeforeStopGame>(new GameChannel.BeforeStopGame());
			// 0.1 s after the pause, the game is stopped, and 0.1 s after that the navigation
			// stack is reset. AtPauseGame and AtResumeGame pause and resume this sequence.
			doomsDaySequence = DOTween.Sequence().AppendInterval(0.1f).AppendCallback(() => {
				StopTheGame(gameResult);
			}).AppendInterval(0.1f).AppendCallback(() => {
				EventBus.Instance.Publish<NavigationChannel.ResetStack>(new NavigationChannel.ResetStack());
			});
		}

		private void RemoveListeners() {
			bus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);
			// The timer's event listeners are cleared before the reference is dropped, so the
			// timer can no longer call into this manager.
			if (countdown != null) {
				countdown.StatusChanged.RemoveAllListeners();
				countdown.StepChanged.RemoveAllListeners();
				countdown = null;
			}
		}

		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e) {
			RemoveListeners();
		}

		public void AtPauseGame(GameChannel.PauseGame e)
		{
			if (doomsDaySequence != null) {
				doomsDaySequence.Pause();
			}
		}

		public void AtResumeGame(GameChannel.ResumeGame e)
		{
			if (doomsDaySequence != null) {
				doomsDaySequence.Play();
			}
		}

		private void FindTheWinner() {
			if (theGameWillFinish) {
				Debug.Log("Something tried to finish a finished game, after finish.");
				return;
			}

			theGameWillFinish = true;
			var gameResult = new EndGameResultVersus(allPlayers[0], allPlayers[1]);
			EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame(gameResult));
			EventBus.Instance.Publish<GameChannel.BeforeStopGame>(new GameChannel.BeforeStopGame());
			// The result is built again when the two-second delay ends, so it reflects the
			// players' state at that moment.
			doomsDaySequence = DOTween.Sequence().AppendInterval(2f).AppendCallback(() => {
				gameResult = new EndGameResultVersus(allPlayers[0], allPlayers[1]);
				StopTheGame(gameResult);
			});
		}

		protected void StopTheGame(EndGameResultVersus gameResult) {
			// StopGame goes out before TheGameHasFinished, and this manager removes its own
			// listeners when it receives TheGameHasFinished.
			EventBus.Instance.Publish<GameChannel.StopGame>(new GameChannel.StopGame());
			EventBus.Instance.Publish<GameChannel.TheGameHasFinished>(
				new GameChannel.TheGameHasFinished(gameResult));
			Logger.Info("Game has finished!");
		}

		private void OnUserGotStuck(BoardChannel.UserGotStuck e) {
			newGameButtonsPressed++;
			// With two players, the first stuck event gives a count of 1. Every board's new-game
			// button is enabled and a countdown starts for the stuck user. The second event gives
			// a count of 2 and ends the game. The count does not check which user sent the event.
			if (newGameButtonsPressed == allPlayers.Count) {
				FindTheWinner();
			}
			else {
				foreach (var player in allPlayers) {
					player.gameData.board.myBus.Publish<BoardChannel.EnableNewGameButton>(
						new BoardChannel.EnableNewGameButton());
				}

				// Every non-final stuck event creates a new countdown and passes it with
				// StartEndGameTimer, so the timer view can display it.
				countdown = new SmarterTimer("VersusEndGameTimer_", 1);
				countdown.startValueSeconds = endGameTimerDuration;
				countdown.endValueSeconds = 0;
				bus.Publish<BoardChannel.StartEndGameTimer>(new BoardChannel.StartEndGameTimer(e.user, countdown));

				this.Log("Starte timer VersusEndGameTimer from:to " +
				          endGameTimerDuration.ToString() + ":0");
				countdown.StartCount();
			}
		}

		private void OnEndGameTimerFinished(BoardChannel.ElapsedEndGameTimer e) {
			timersFinished++;
			if (timersFinished == allPlayers.Count) {
				FindTheWinner();
			}
		}

		private void OnFinishedGame(BoardChannel.UserFinishedGame e) {
			FindTheWinner();
		}
	}
}
