using AlraVex;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// Ends a single player game: the board reports on this manager's bus when the player sent all the cards (won) or
	/// got stuck (lost). The game pauses, stops once the last cards landed, and TheGameHasFinished carries the
	/// EndGameResultSinglePlayer (made again at the stop: the cards still flying home have landed, and the bonuses are
	/// counted). The shared flow is in SoloEndGameManager.
	/// </summary>
	public class SinglePlayerEndGameManager : SoloEndGameManager
	{
		public SinglePlayerEndGameManager(Player player) : base(player, "SinglePlayerEndGameManager")
		{
		}

		/// <summary>
		/// A win and a stuck board take the same path. Any difference comes from the result built
		/// for the player, not from this event.
		/// </summary>
		protected override void OnFinishedGame(BoardChannel.UserFinishedGame e)
		{
			EndTheGame();
		}

		protected override void OnUserGotStuck(BoardChannel.UserGotStuck e)
		{
			EndTheGame();
		}

		protected void EndTheGame()
		{
			// Both arguments are factories: the result is built when it is needed, and the log
			// text is built from it.
			EndTheGame(() => new EndGameResultSinglePlayer(player),
				gameResult => "Single player game finished: " + gameResult.GetResult());
		}

		public override string ToString()
		{
			// Checks for null, so this works before a player is set.
			return "SinglePlayerEndGameManager for " + (player != null ? player.GetFirstName() : "null");
		}
	}
}
