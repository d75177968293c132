using System;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// What PlayerScore and PlayerScoreSinglePlayer share: the player and board they score, telling a move of cards into
	/// or out of a foundation (the moves that score), and dropping their listeners when the game stops.
	/// </summary>
	public abstract class PlayerScoreBase : MHObject
	{
		protected Player player;
		protected SolitaireBoardModel board;

		protected PlayerScoreBase(Player player)
		{
			this.player = player;
			// Read once here, so the player's gameData and board must exist before the score
			// object is made.
			this.board = player.gameData.board;
		}

		/// <summary>
		/// Whether the moved cards went into or out of a foundation (toFoundation says which); false when no card moved or
		/// the move stayed on one side (pile to pile, or foundation to foundation).
		/// </summary>
		protected static bool CrossesFoundation(BoardChannel.AfterCardsReachedDestination e, out bool toFoundation)
		{
			toFoundation = false;
			// If no cards moved, nothing scores.
			if (e.cards == null || e.cards.Count == 0) {
				return false;
			}
			CardPileModel from = e.GetOriginalFrom();
			// A move with no original pile counts as not coming from a foundation.
			bool fromFoundation = from != null && from.pileType == CardPileType.Foundation;
			toFoundation = e.pileTo.pileType == CardPileType.Foundation;
			// Tableau to foundation gives true with toFoundation true; foundation to tableau gives
			// true with toFoundation false; foundation to foundation gives false.
			return fromFoundation != toFoundation;
		}

		protected void RemoveListeners()
		{
			if (board != null) {
				board.myBus.RemoveAllListeners(this);
			}
			EventBus.Instance.RemoveAllListeners(this);
		}

		protected virtual void AtStopGame(GameChannel.StopGame e)
		{
			// An exception while removing listeners is logged, so it never reaches the publisher
			// of StopGame.
			try {
				RemoveListeners();
			} catch (Exception ex) {
				UnityEngine.Debug.LogException(ex);
			}
		}
	}
}
