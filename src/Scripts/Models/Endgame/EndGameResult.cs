/*
 * Decides how a finished game ended for the local player, using the list of players and their game
 * data. The constructor stores the players, finds the local one and immediately runs
 * EstablishGameResult. That method sets result once: a loss if any game data is missing, otherwise
 * a draw, a win or a loss, with wins and losses refined into a variant when exactly 52 cards were
 * sent. Callers then read the outcome through the getters, and SetResultForfeit can overwrite it
 * later. IsAnyWin and IsAnyLose group the result values into win and loss families.
 */
using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
	public class EndGameResult : MHObject, IEndGameResult
	{
		protected List<Player> players;
		protected ResultType result;
		protected int lossPointsDifference;
		private Player localPlayer;
		protected bool fullTimeElapsed;
		/// <summary>
		/// Leaves players null and computes no result, so GetLocalUser returns null for an instance
		/// built this way.
		/// </summary>
		public EndGameResult()
		{
			
		}

		public EndGameResult(List<Player> players, bool fullTimeElapsed = false)
		{
			this.players = players;
			// The local player must be found before EstablishGameResult runs, since every check
			// compares against it.
			localPlayer = GetLocalUser();
			this.fullTimeElapsed = fullTimeElapsed;
			EstablishGameResult();           
		}

		private void EstablishGameResult()
		{
			if (!AllPlayersFinishedLoading())
			{
				Logger.Error("EndGameManager : Not all players finished loading when setting game result! Default to loss!");
				result = ResultType.Lost;
				return;
			}

			// A draw is checked first: any opponent with exactly the local score makes the game a
			// draw, even if a third player scored higher.
			bool isDraw = Check_Draw();
			if (isDraw)
			{
				result = ResultType.Draw;
			}
			else
			{
				var isWin = Check_Win();
				if (isWin)
				{
					if (Check_Win_4K())
					{
						result = ResultType.Won4K;
					}
					else
					{
						result = ResultType.Won;
					}

				}
				else
				{
					// Only losses record the score gap; for wins and draws lossPointsDifference
					// keeps its default of 0.
					lossPointsDifference = GetLossPointsDifference();
					if (Check_Lose_4K())
					{
						result = ResultType.Lost4K;
					}
					else
					{
						result = ResultType.Lost;
					}
				}
			}
		}

		private bool Check_Draw()
		{
			foreach (Player player in players)
			{
				if (!player.isLocalPlayer)
					if (player.gameData.GetPlayerScore() == localPlayer.gameData.GetPlayerScore())
						return true;
			}
			return false;
		}

		private bool Check_Win()
		{
			// Only a strictly higher score replaces the leader, so on a tie the first such player
			// in list order leads, and the local player wins only if it is that leader.
			int maxScore = 0;
			Player winner = new Player();
			foreach (Player player in players)
			{
				if (player.gameData.GetPlayerScore() > maxScore)
				{
					maxScore = player.gameData.GetPlayerScore();
					winner = player;
				}
			}

			return winner.isLocalPlayer;
		}

		private bool Check_Win_4K()
		{
			if (localPlayer.gameData.board == null)
				return false;

			// A 4K win needs exactly 52 cards sent by the local player.
			if (localPlayer.gameData.CardsSent == 52)
			{
				return true;
			}
			return false;
		}

		private bool Check_Lose_4K()
		{
			if (!AllPlayersFinishedLoading())
				return false;

			foreach (Player player in players)
			{
				if (!player.isLocalPlayer && player.gameData.CardsSent == 52)
				{
					return true;
				}
			}
			return false;
		}

		private int GetLossPointsDifference()
		{
			if (!AllPlayersFinishedLoading())
				return 154;

			// Takes the lowest opponent score below 154 and subtracts the local score: opponents
			// at 120 and 90 with a local score of 80 give 90 - 80 = 10, and if every opponent is
			// above 154 the result is 154 minus the local score.
			int maxScore = 154;
			foreach (Player player in players)
			{
				if (!player.isLocalPlayer)
				{
					int iScore = player.gameData.GetPlayerScore();
					if (iScore < maxScore)
					{
						maxScore = iScore;
					}
				}
			}

			int nScore = GetLocalUser().gameData.GetPlayerScore();
			int difference = maxScore - nScore;
			return difference;
		}

		public int GetLocalUserScore()
		{
			if (localPlayer == null || localPlayer.gameData == null)
				return 0;
			return localPlayer.gameData.GetPlayerScore();
		}

		public int GetLocalUserCardsSent()
		{
			if (localPlayer == null || localPlayer.gameData == null)
				return 0;
			return localPlayer.gameData.CardsSent;
		}

		public int GetLocalUserCardsSentFirst()
		{
			if (localPlayer == null || localPlayer.gameData == null)
				return 0;
			return localPlayer.gameData.CardsSentFirst;
		}
		public virtual Player GetLocalUser()
		{
			if (players != null)
			{
				foreach (Player player in players)
				{
					if (player.isLocalPlayer)
					{
						return player;
					}
				}
			}
			return null;
		}
		public ResultType GetResult()
		{
			return result;
		}

		public virtual int GetLossPointDifference()
		{
			return lossPointsDifference;
		}

		public List<Player> GetPlayers()
		{
			return players;
		}

		public bool GetWasFullTimeElapsed()
		{
			return fullTimeElapsed;
		}

		public bool IsAnyWin()
		{
			switch (result)
			{
				case ResultType.Won:
				case ResultType.Won4K:
					return true;
				default:
					return false;
			}
		}

		public bool IsAnyLose()
		{
			switch (result)
			{
				case ResultType.Lost:
				case ResultType.Lost4K:
				case ResultType.Abandon:
				case ResultType.Forfeit:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Overwrites whatever EstablishGameResult chose, and IsAnyLose then reports true.
		/// </summary>
		public void SetResultForfeit()
		{
			result = ResultType.Forfeit;
		}

		/// <summary>
		/// Returns false when the local player or any player has no gameData; the result checks use
		/// it as a guard before reading scores.
		/// </summary>
		protected bool AllPlayersFinishedLoading()
		{
			bool playersFinishedLoading = true;
			if (localPlayer == null || localPlayer.gameData == null)
				playersFinishedLoading = false;
			else
			{
				foreach (Player player in players)
				{
					if (player.gameData == null)
					{
						playersFinishedLoading = false;
						break;
					}
				}
			}

			return playersFinishedLoading;
		}

	}
}
