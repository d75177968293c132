using AlraVex;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// Ends a single player game: the board reports on this manager's bus when the player sent all the cards (won) or
	/// got stuck (lost). The game pauses, stops once the last cards landed, and TheGameHasFinished carries the
	/// EndGameResultSinglePlayer.
	/// </summary>
	public class SinglePlayerEndGameManager : BelriLin
	{
		public IEventBus bus;
		protected Player player;
		protected bool gameFinished;
		protected Sequence stopSequence;

		public float waitBeforeStop = 1.5f;

		public SinglePlayerEndGameManager(Player player)
		{
			this.player = player;
			bus = EventBus.BusFactory();
			bus.SetNameForDebug("SinglePlayerEndGameManager");
			player.gameData.board.endGameManagerBus = bus;
			player.gameData.SetStuck(false);
			AttachListeners();
		}

		private void AttachListeners()
		{
			bus.AddListener<BoardChannel.UserFinishedGame>(this, OnFinishedGame);
			bus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
		}

		private void RemoveListeners()
		{
			bus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);
		}

		private void OnFinishedGame(BoardChannel.UserFinishedGame e)
		{
			EndTheGame();
		}

		private void OnUserGotStuck(BoardChannel.UserGotStuck e)
		{
			EndTheGame();
		}

		protected void EndTheGame()
		{
			if (gameFinished)
			{
				return;
			}
			gameFinished = true;

			var gameResult = new EndGameResultSinglePlayer(player);
			EventBus.Instance.Publish(new GameChannel.PauseGame(gameResult));
			EventBus.Instance.Publish(new GameChannel.BeforeStopGame(gameResult));
			this.Log("Single player game finished: " + gameResult.GetResult() + " - stopping in " + waitBeforeStop + "s");
			stopSequence = DOTween.Sequence().AppendInterval(waitBeforeStop).AppendCallback(() =>
			{
				// The result again: the cards still flying home have landed, and the bonuses are counted.
				StopTheGame(new EndGameResultSinglePlayer(player));
			});
		}

		protected void StopTheGame(EndGameResultSinglePlayer gameResult)
		{
			stopSequence = null;
			EventBus.Instance.Publish(new GameChannel.StopGame());
			EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(gameResult));
		}

		private void AtPauseGame(GameChannel.PauseGame e)
		{
			if (stopSequence != null && e.temporaryResult == null)
			{
				stopSequence.Pause();
			}
		}

		private void AtResumeGame(GameChannel.ResumeGame e)
		{
			if (stopSequence != null)
			{
				stopSequence.Play();
			}
		}

		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			RemoveListeners();
		}

		public override string ToString()
		{
			return "SinglePlayerEndGameManager for " + (player != null ? player.GetFirstName() : "null");
		}
	}
}
