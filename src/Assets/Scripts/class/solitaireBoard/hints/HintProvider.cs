/*
 * Picks the single hint to show for the current board, trying card moves in a fixed priority:
 * discard or tableau to foundation, then tableau to tableau, then discard to tableau. With no card
 * move available, it falls back to magic, drawing or a deck reset, based on pile counts, the flip
 * count and whether magic is enabled. The magic flag is tracked from MagicStateEvents on the board
 * bus. Each condition is evaluated on ordered pile pairs and the first non-null hint wins, so
 * array and loop order decide which of several valid moves is suggested.
 */
using Jalbelio.Base;
using AlraVex;

namespace HintPowerUp
{
	public class HintStrategy : MHObject
	{
		protected SolitaireBoardModel boardModel;
		protected ICondition[] foundationMoves;
		protected ICondition[] pileMoves;
		protected ICondition[] discardMoves;
		/// <summary>
		/// Starts true and follows MagicStateEvent: any state other than Enabled makes it false.
		/// </summary>
		protected bool magicStateEnabled = true;

		public HintStrategy (SolitaireBoardModel boardModel)
		{
			this.boardModel = boardModel;

			foundationMoves = new ICondition[]
			{
				new HintCondition.CardsToFoundation(boardModel),
			};

			pileMoves = new ICondition[]
			{
				new HintCondition.UnlockCardOrEmptySpace(boardModel),
				new HintCondition.MoveKingFromPile(boardModel),
			};
			
			discardMoves = new ICondition[]
			{
				new HintCondition.MoveKingFromDiscard(boardModel),
				new HintCondition.MoveCardFromDiscard(boardModel),
			};

			magicStateEnabled = true;

			boardModel.myBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
		}

		private void AtMagicStateEvent(BoardChannel.MagicStateEvent e)
		{
			this.magicStateEnabled = e.state == MagicPowerUp.MagicState.Enabled;
			if (!magicStateEnabled)
				Log("magicStateEnabled " + magicStateEnabled);
		}

		public Hint getAvailableHint()
		{
			Hint hint = this.getAvailableCardMove();

			if (hint != null)
				return hint;

			// Magic comes before drawing once more than one flip has happened since the last
			// foundation move; with 2 flips and magic enabled, the magic hint is returned even if
			// cards are left to draw.
			if(this.boardModel.boardState.numFlipsSinceLastFoundationMove > 1 && magicStateEnabled)
				return Hint.GetMagicHint();

			int discardCount = this.boardModel.pileDiscard.GetCardsCount();
			int drawCount = this.boardModel.pileDraw.GetCardsCount();

			if (drawCount >= 1) //Standard - draw pile has something to draw
				return Hint.GetDrawHint( this.boardModel.pileDraw.GetLastCard(), this.boardModel.pileDraw, this.boardModel.pileDiscard);
			
			// Reached only when the draw pile is empty; two or more discard cards suggest a reset.
			if (discardCount >= 2) // - if all cards are dealt, discard has enough cards, reset the deck to draw pile straightaway
				return Hint.GetDeckResetHint (this.boardModel.pileDraw);
			
			// By this point draw is already 0 and discard is at most 1, so only the magic
			// condition actually decides.
			if (drawCount == 0 && discardCount <= 1 && magicStateEnabled)
				return Hint.GetMagicHint ();

			Log("getAvailableHint return NULL discard:" + discardCount + " draw:" + drawCount + " magic state: " + magicStateEnabled);

			// Null means no move, draw, reset or magic hint applies, and HintManager turns it into
			// Disabled.
			return null;
		}

		public Hint getAvailableCardMove()
		{
			Hint hint = null;

			foreach(ICondition hintCondition in foundationMoves)
			{
				hint = CheckFoundation(hintCondition);

				if (hint != null)
					return hint;
			}

			foreach(ICondition hintCondition in pileMoves) //A->B, Tableau->Tableau
			{
				hint = CheckPile(hintCondition);
				
				if (hint != null)
					return hint;
			}

			foreach(ICondition hintCondition in discardMoves)
			{
				hint = CheckDiscard(hintCondition);

				if (hint != null)
					return hint;
			}

			// No hint - just wait...

			return hint;
		}

		protected Hint CheckFoundation(ICondition hintCondition)
		{
			// The discard pile is tried against every foundation before any tableau pile is, so a
			// discard-to-foundation move wins over tableau ones.
			foreach(CardPileModel foundationPile in boardModel.pileFoundations.Values)
			{
				Hint hint = hintCondition.Evaluate(this.boardModel.pileDiscard, foundationPile);

				if (hint != null)
					return hint;
			}
			
			foreach(CardPileModel pileFrom in boardModel.pilesTableau)
			{
				foreach(CardPileModel pileTo in boardModel.pileFoundations.Values)
				{
					Hint hint = hintCondition.Evaluate(pileFrom, pileTo);

					if (hint != null)
						return hint;
				}
			}
			
			return null;
		}

		protected Hint CheckPile(ICondition hintCondition)
		{
			foreach(CardPileModel pileFrom in boardModel.pilesTableau)
			{
				foreach(CardPileModel pileTo in boardModel.pilesTableau)
				{
					// Skips pairing a pile with itself; every other ordered pair is tried, so
					// moves from A to B and from B to A are checked separately.
					if(pileFrom != pileTo)
					{
						Hint hint = hintCondition.Evaluate(pileFrom, pileTo);

						if(hint != null)
							return hint;
					}
				}
			}

			return null;
		}

		protected Hint CheckDiscard(ICondition hintCondition)
		{
			// Only the discard pile is a source here; the targets are the tableau piles in order.
			foreach (CardPileModel pileTo in boardModel.pilesTableau)
			{
				Hint hint = hintCondition.Evaluate(this.boardModel.pileDiscard, pileTo);
				if(hint != null)
					return hint;
			}
			
			return null;
		}
	}
}
