/*
 * Decides encouragement messages from board events and remembers three things between calls: a run
 * of foundation moves, whether the all-revealed message was shown, and whether the local player
 * led. Init and Clear reset that memory, so it lasts one game. The first board in the list is
 * treated as the local one, and the others matter only to the lead check.
 */
using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.BoardMessages {
	/// <summary>
	/// The encouragement messages of a tournament board (the ids are localisation keys):
	/// a King sent to an empty tableau pile, three cards in a row sent home, a suit completed, a tableau pile emptied,
	/// the last face down card turned, and the local player taking the lead.
	/// </summary>
	public class BoardMessagesConditions : IBoardMessagesConditions {
		public const string MESSAGE_KING_TO_EMPTY_PILE = "BOARD_MESSAGE_KING_TO_EMPTY_PILE";
		public const string MESSAGE_FOUNDATION_STREAK = "BOARD_MESSAGE_FOUNDATION_STREAK";
		public const string MESSAGE_SUIT_COMPLETE = "BOARD_MESSAGE_SUIT_COMPLETE";
		public const string MESSAGE_PILE_CLEARED = "BOARD_MESSAGE_PILE_CLEARED";
		public const string MESSAGE_ALL_CARDS_REVEALED = "BOARD_MESSAGE_ALL_CARDS_REVEALED";
		public const string MESSAGE_TAKE_THE_LEAD = "BOARD_MESSAGE_TAKE_THE_LEAD";

		/// <summary>
		/// The message fires when the run equals this count exactly, so with the default 3 a fourth
		/// move in a row shows nothing more.
		/// </summary>
		public int foundationStreakLength = 3;

		protected List<SolitaireBoardModel> boards = new List<SolitaireBoardModel>();
		protected int foundationStreak;
		protected bool allCardsRevealedShown;
		protected bool wasLeading;

		protected SolitaireBoardModel localBoard {
			get { return boards.Count > 0 ? boards[0] : null; }
		}

		public void Init(List<SolitaireBoardModel> boards) {
			// A null list becomes empty, so localBoard gives null and every check returns null.
			this.boards = boards != null ? boards : new List<SolitaireBoardModel>();
			foundationStreak = 0;
			allCardsRevealedShown = false;
			wasLeading = false;
		}

		public void Clear() {
			boards = new List<SolitaireBoardModel>();
			foundationStreak = 0;
			allCardsRevealedShown = false;
			wasLeading = false;
		}

		public BoardMessagesChannel.ShowMessage CheckCardsMovedFromPileToPile(BoardChannel.MoveCardsFromPileToPileWithAnimation e) {
			if (localBoard == null || e.sentCards == null || e.sentCards.Count == 0 || e.toPile == null) {
				return null;
			}
			if (!localBoard.isMyPile(e.toPile) || e.moveCardSource != BoardChannel.MoveCardSource.PLAYER_INPUT) {
				return null;
			}
			// The target must still be an empty tableau pile when the move is announced, and only
			// the first sent card is tested.
			if (e.toPile.pileType == CardPileType.Pile && e.toPile.cards.Count == 0 && e.sentCards[0].Value == CardValue.KING) {
				return new BoardMessagesChannel.ShowMessage(MESSAGE_KING_TO_EMPTY_PILE);
			}
			return null;
		}

		public BoardMessagesChannel.ShowMessage CheckCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e) {
			if (localBoard == null || e.board != localBoard || e.cards == null || e.cards.Count == 0) {
				return null;
			}
			// Dealt and undone moves neither extend nor break the run; any other move to a
			// non-foundation pile resets it.
			if (e.moveCardSource == BoardChannel.MoveCardSource.DEALER || e.moveCardSource == BoardChannel.MoveCardSource.UNDO) {
				return null;
			}
			if (e.pileTo.pileType != CardPileType.Foundation) {
				foundationStreak = 0;
				return null;
			}
			foundationStreak++;
			// A King landing takes precedence over the streak: if it is the third move in a row,
			// only the suit message is returned. The run counts events, not cards.
			if (e.GetLastCard().Value == CardValue.KING) {
				return new BoardMessagesChannel.ShowMessage(MESSAGE_SUIT_COMPLETE);
			}
			if (foundationStreak == foundationStreakLength) {
				return new BoardMessagesChannel.ShowMessage(MESSAGE_FOUNDATION_STREAK);
			}
			return null;
		}

		public BoardMessagesChannel.ShowMessage CheckCardsReachedDestinationWithDelay(BoardChannel.AfterCardsReachedDestination e) {
			if (localBoard == null || e.board != localBoard || !localBoard.dealWasDone) {
				return null;
			}
			// Shown at most once between Init calls, and it takes the place of a pile-cleared
			// message from the same move.
			if (!allCardsRevealedShown && CountFaceDownTableauCards() == 0) {
				allCardsRevealedShown = true;
				return new BoardMessagesChannel.ShowMessage(MESSAGE_ALL_CARDS_REVEALED);
			}
			CardPileModel from = e.GetOriginalFrom();
			if (from != null && from.pileType == CardPileType.Pile && from.cards.Count == 0 && e.moveCardSource == BoardChannel.MoveCardSource.PLAYER_INPUT) {
				return new BoardMessagesChannel.ShowMessage(MESSAGE_PILE_CLEARED);
			}
			return null;
		}

		public BoardMessagesChannel.ShowMessage CheckScore() {
			if (localBoard == null || localBoard.player == null || localBoard.player.gameData == null || boards.Count < 2) {
				return null;
			}
			int myScore = localBoard.player.gameData.GetPlayerScore();
			// Ties do not lead: scores of 10 and 10 give nothing, and 15 against 10 gives the
			// message once. It comes back only after the lead is lost and then gained again.
			bool leading = myScore > 0;
			for (int i = 1; i < boards.Count; i++) {
				var other = boards[i];
				if (other != null && other.player != null && other.player.gameData != null && other.player.gameData.GetPlayerScore() >= myScore) {
					leading = false;
				}
			}
			bool tookTheLead = leading && !wasLeading;
			wasLeading = leading;
			return tookTheLead ? new BoardMessagesChannel.ShowMessage(MESSAGE_TAKE_THE_LEAD) : null;
		}

		protected int CountFaceDownTableauCards() {
			int count = 0;
			foreach (CardPileModel pile in localBoard.pilesTableau) {
				count += pile.GetFaceDownCardsCount();
			}
			return count;
		}
	}
}
