/*
 * Automatically draws a card when a player move lands on the draw pile while the discard pile is
 * empty, and issues a second undo when undoing that automatic draw. It listens for
 * AfterCardsReachedDestination on the board bus and counts consecutive non-undo moves that end on
 * the draw or discard pile. That count is shared state between the two Try methods: the draw path
 * makes the count grow, and the undo path reads it to decide whether to chain another undo.
 * AttachBoard must run before any events arrive, because both methods read the board through the
 * field it sets.
 */
using Jalbelio.Base;

namespace AlraVex {
	public class DeckDrawAfterReset : MHMonoBehaviour {
		private SolitaireBoardKlondikeVM boardViewModel;
        private int previousDeckDrawCounts = 0;
		public void AttachBoard(SolitaireBoardKlondikeVM boardViewModel) {
			// The field comes from the SolitaireBoardKlondikeVM on this same GameObject, while the
			// listener below is registered on the bus of the board passed in.
			this.boardViewModel = GetComponent<SolitaireBoardKlondikeVM>();
			boardViewModel.getModel().myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);
		}

		/// <summary>
		/// The counter is updated before the draw-pile filter, so moves onto the discard pile are
		/// counted too. Undo moves leave it unchanged, so it still describes the last forward moves
		/// when an undo arrives.
		/// </summary>
		public void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e) {
            if(e.moveCardSource != BoardChannel.MoveCardSource.UNDO) {
                if(e.pileTo.pileType == CardPileType.Deck_Draw || e.pileTo.pileType == CardPileType.Deck_Discard) {
                    previousDeckDrawCounts++;
                } else {
                    previousDeckDrawCounts = 0;
                }
            }
			// Only arrivals on the draw pile go on. The two Try methods accept different move
			// sources, so at most one of them acts for any event.
			if(e.pileTo.pileType != CardPileType.Deck_Draw) {
				return;
			}
			TryToDrawAnotherCard(e);

            TryToUndo2ndTime(e);
		}
        /// <summary>
        /// handles when to undo in the scenario when the player user the last move already found, to discard a particular card (that would be necessary due to presence on card in draw pile.)
        /// </summary>
        /// <param name="e">E.</param>
        protected void TryToUndo2ndTime(BoardChannel.AfterCardsReachedDestination e) {
            if(e.moveCardSource != BoardChannel.MoveCardSource.UNDO) {
                Log("discard because incorrect moveCardSource");
                return;
            }
            // The draw pile must be non-empty and the discard pile empty. For example, a non-undo
            // move onto the draw pile counts 1, and the automatic draw onto the discard pile
            // counts 2. Undoing that draw puts the card back with the discard pile empty, and
            // because 2 > 1 a further undo is published.
            if(boardViewModel.getModel().pileDiscard.cards.Count > 0) {
                Log("discard because incorrect pileDiscard count");
                return;
            }
            if(boardViewModel.getModel().pileDraw.cards.Count == 0) {
                Log("discard because incorrect pileDraw count");
                return;
            }
            if(previousDeckDrawCounts <= 1) {
                Log("discard because last move (so next undo) was not from deck");
                return;
            }
            boardViewModel.getModel().myBus.Publish(new BoardChannel.UndoActionEvent(false));
        }

		protected void TryToDrawAnotherCard(BoardChannel.AfterCardsReachedDestination e) {
			// Only direct player moves trigger the automatic draw. The draw published below is
			// itself tagged PLAYER_INPUT, but it lands on the discard pile and so does not
			// re-enter this method.
			if(e.moveCardSource != BoardChannel.MoveCardSource.PLAYER_INPUT) {
				Log("DDAR", "discard because incorrect MoveCardSource");
				return;
			}
			if(boardViewModel.getModel().pileDraw.cards.Count == 0) {
				Log("DDAR", "discard because incorrect pileDraw count");
				return;
			}
			if(boardViewModel.getModel().pileDiscard.cards.Count > 0) {
				Log("DDAR", "discard because incorrect pileDiscard count");
				return;
			}
			// Here it should only continue if the move came from the cursors
			Log("DDAR", "auto draw next card after rest ", boardViewModel.getModel().pileDraw.GetLastCard().ToString());
			// The same draw-top-to-discard move is sent as the animated or the plain event,
			// depending on the model's moveWithAnimations flag.
			if(boardViewModel.getModel().moveWithAnimations) {
				boardViewModel.getModel().myBus.Publish<BoardChannel.MoveCardsFromPileToPileWithAnimation>(
					new BoardChannel.MoveCardsFromPileToPileWithAnimation(
					boardViewModel.getModel().pileDraw.GetLastCard(), 
					boardViewModel.getModel().pileDraw, 
					boardViewModel.getModel().pileDiscard,
					BoardChannel.MoveCardSource.PLAYER_INPUT
				));
			} else {
				boardViewModel.getModel().myBus.Publish<BoardChannel.MoveCardsFromPileToPile>(
					new BoardChannel.MoveCardsFromPileToPile(
					boardViewModel.getModel().pileDraw.GetLastCard(), 
					boardViewModel.getModel().pileDraw, 
					boardViewModel.getModel().pileDiscard,
					BoardChannel.MoveCardSource.PLAYER_INPUT
				));
			}
		}
	}
}
