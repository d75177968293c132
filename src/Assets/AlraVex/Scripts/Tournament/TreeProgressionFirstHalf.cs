/*
 * Runs the same single-elimination bracket as TreeProgression, but reshuffles the players every
 * time a round's match list is built until the local player sits in the first half of the list.
 * PlayerMatchInTree links a match to the two matches that fed it and to the slot handlers and
 * avatar views that draw its two players.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

namespace AlraVex {

	public class PlayerMatchInTree {
		public PlayerMatchInTree previousMatch1;
		public PlayerMatchInTree previousMatch2;
		public PlayerMatch match;
		public TreeAvatarSlotHandler treeAvatarSlotHandler1;
		public TreeAvatarSlotHandler treeAvatarSlotHandler2;
		public AvatarView avatarView1;
		public AvatarView avatarView2;
	}
	
	public class TreeProgressionFirstHalf : MHObject, ITreeProgression {
		private List<List<PlayerMatch>> generatedPlayerMatches;
		private List<PlayerMatch> playerMatches;
		private Shuffler<Player> shuffler;
		
		public TreeProgressionFirstHalf(List<Player> players) {
			generatedPlayerMatches = new List<List<PlayerMatch>>();
			playerMatches = GetMatchList(players);
			generatedPlayerMatches.Add(playerMatches);
		}

		public List<List<PlayerMatch>> GetGeneratedPlayerMatches() {
			return generatedPlayerMatches;
		}

		/// <summary>
		/// Returns 0 for an empty history; otherwise 4 first-round matches give log2(8) = 3 rounds.
		/// </summary>
		public int GetMaxNumberOfRounds() {
			if (generatedPlayerMatches.Count > 0) {
				return Mathf.RoundToInt(Mathf.Log(generatedPlayerMatches[0].Count * 2, 2));
			}
			return 0;
		}

		public void DoProgress() {
			playerMatches = GetProgressionMatchList(playerMatches);            
			generatedPlayerMatches.Add(playerMatches);
		}

		public void SelectWinnerAtEndTournament() {
			SelectWinningPlayer(playerMatches[0]);
		}

		private List<PlayerMatch> GetMatchList(List<Player> players) {
			// Runs for the first round and again on each DoProgress, so winners are reshuffled
			// before being paired rather than kept in bracket order.
			shuffler = new Shuffler<Player>();
			// local player should be in the first half of the tree
			List<Player> findResult = players.FindAll(delegate(Player p) { return p.isLocalPlayer == true; });
			// Repeats until the local player's index is below Count / 2; with 8 players that means
			// index 0 to 3. Each pass hands the shuffle a new random value from 0 to 999.
			while (players.IndexOf(findResult[0]) >= players.Count / 2)
				shuffler.ShuffleList(players, Random.Range(0, 1000));
			List<PlayerMatch> matchlist = new List<PlayerMatch>();
			for (var i = 0; i < players.Count; i += 2) {
				if (i + 1 < players.Count) {
					matchlist.Add(new PlayerMatch(players[i], players[i + 1]));
				}
			}

			return matchlist;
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
			// The local player always advances. Only matches between two other players are decided
			// by Random.Range(0, 2), which returns 0 or 1.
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
