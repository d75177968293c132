/*
 * Builds a single-elimination bracket from a list of players and advances it one round per
 * DoProgress call. Every round's match list is kept so the whole tree can be drawn. Adjacent
 * players are paired, and each round's winners are paired again in order. The local player wins
 * any match they are in.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

namespace AlraVex {

	public class TreeProgression : MHObject, ITreeProgression {
		private List<List<PlayerMatch>> generatedPlayerMatches;
		private List<PlayerMatch> playerMatches;
		
		public TreeProgression(List<Player> players) {
			generatedPlayerMatches = new List<List<PlayerMatch>>();
			playerMatches = GetMatchList(players);			
			generatedPlayerMatches.Add(playerMatches);
		}

		public List<List<PlayerMatch>> GetGeneratedPlayerMatches() {
			return generatedPlayerMatches;
		}

		/// <summary>
		/// With 8 first-round matches this is log2(16) = 4 rounds; the rounding absorbs float error
		/// from Mathf.Log.
		/// </summary>
		public int GetMaxNumberOfRounds() {
			return Mathf.RoundToInt(Mathf.Log(generatedPlayerMatches[0].Count * 2, 2));
		}

		public void DoProgress() {
			playerMatches = GetProgressionMatchList(playerMatches);			
			generatedPlayerMatches.Add(playerMatches);
		}

		public void SelectWinnerAtEndTournament() {
			SelectWinningPlayer(playerMatches[0]);
		}
		
		
		private List<PlayerMatch> GetMatchList(List<Player> players) {
			List<PlayerMatch> playerMatches = new List<PlayerMatch>();
			// Players pair in order (0 vs 1, 2 vs 3); with an odd count the last player is left
			// without a match.
			for (var i = 0; i < players.Count; i += 2) {
				if (i + 1 < players.Count) {
					playerMatches.Add(new PlayerMatch(players[i], players[i + 1]));
				}
			}

			return playerMatches;
		}

		private List<PlayerMatch> GetProgressionMatchList(List<PlayerMatch> playerMatches) {
			List<Player> players = new List<Player>();
			foreach (PlayerMatch match in playerMatches) {
				players.Add(SelectWinningPlayer(match));
			}
			return GetMatchList(players);
		}

		private Player SelectWinningPlayer(PlayerMatch match) {
			Player player1 = match.GetPlayer1();
			Player player2 = match.GetPlayer2();
			Player winner;
			if (player1.isLocalPlayer) {
				winner = player1;
			}
			else if (player2.isLocalPlayer) {
				winner = player2;
			}
			else {
				winner = (Random.Range(0, 2) == 0) ? player1 : player2;
			}
			match.SetWinner(winner);
			return winner;
		}
		

	}
}
