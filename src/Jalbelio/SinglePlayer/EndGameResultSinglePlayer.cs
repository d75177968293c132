using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// The result of a single player game: won (Won4K, all four kings home) when all cards reached the foundations,
	/// lost otherwise. It keeps the seconds played and the parts of the score.
	/// </summary>
	public class EndGameResultSinglePlayer : EndGameResult
	{
		protected int secondsPlayed;
		protected PlayerScoreSinglePlayerData scoreData;

		public EndGameResultSinglePlayer(Player player, bool fullTimeElapsed = false)
			: base(new List<Player> { player }, fullTimeElapsed)
		{
			// A player who never finished loading always loses.
			if (!AllPlayersFinishedLoading())
			{
				result = ResultType.Lost;
			}
			else if (player.gameData.board != null && player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount())
			{
				result = ResultType.Won4K;
			}
			else
			{
				result = ResultType.Lost;
			}

			if (player.gameData != null && player.gameData.boardTimer != null)
			{
				// Without a board timer, secondsPlayed stays 0.
				secondsPlayed = player.gameData.boardTimer.GetSecondsPlayed();
			}

			var score = player.managers != null ? player.managers.scoreManager as PlayerScoreSinglePlayer : null;
			// Falls back to empty score data when there is no single-player score manager.
			scoreData = score != null ? score.GetScoreData() : new PlayerScoreSinglePlayerData();
		}

		public int GetSecondsPlayed()
		{
			return secondsPlayed;
		}

		public PlayerScoreSinglePlayerData GetScoreData()
		{
			return scoreData;
		}
	}
}
