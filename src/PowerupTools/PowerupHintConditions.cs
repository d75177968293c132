/*
 * Hint conditions that each inspect a pair of piles and return a card-move Hint from the first
 * pile to the second, or null. Each one first rejects a missing card or one whose view is still in
 * transit. It then asks board.cardRules whether the move is allowed, and finally applies its own
 * test of whether the move is worth suggesting.
 */
namespace HintPowerUp
{
	using AlraVex;
	
	public class HintCondition
	{
		public class CardsToFoundation : ICondition, IPileFoundationCondition
		{
			public CardsToFoundation(SolitaireBoardModel board) : base()
			{
				this.board = board;
			}

			public SolitaireBoardModel board { get; private set; }

			public Hint Evaluate(CardPileModel firstPile, CardPileModel foundationPile)
			{
				var cardToMove = firstPile.GetLastCard();

				if (cardToMove == null || !cardToMove.IsInteractable || cardToMove.hasViewInTransit)
				{
					return null;
				}

				// The source pile is also passed to the rules here, unlike in the other
				// conditions.
				var rulesValid = (board.cardRules.CanAddCards(cardToMove, foundationPile, firstPile));
				if (rulesValid)
				{
					return Hint.GetCardHint(cardToMove, firstPile, foundationPile);
				}

				return null;
			}
		}

		public class UnlockCardOrEmptySpace : ICondition, IPilePileCondition
		{
			public UnlockCardOrEmptySpace(SolitaireBoardModel board) : base()
			{
				this.board = board;
			}

			public SolitaireBoardModel board { get; private set; }

			public Hint Evaluate(CardPileModel firstPile, CardPileModel secondPile)
			{
				// The target must show a card, so this condition never proposes a move onto an
				// empty pile.
				var cardToMove = firstPile.GetFirstVisibleCard();
				var topCardOnPile = secondPile.GetFirstVisibleCard();

				if (cardToMove == null || cardToMove.hasViewInTransit || !cardToMove.IsInteractable)
				{
					return null;
				}

				if (topCardOnPile == null)
				{
					// No empty spaces on those boards
					return null;
				} 

				var rulesValid = board.cardRules.CanAddCards(cardToMove, secondPile);
				if (!rulesValid)
				{
					return null;
				}

				var underCard = firstPile.GetCardBelow(cardToMove);

				// Worked cases: a card with nothing beneath it gives canUnlockEmptySpace, since
				// moving it empties the pile. A queen over a non-interactable card gives
				// canUnlockCard. A king over such a card gives neither; MoveKingFromPile handles
				// it when that card is face down.
				bool canUnlockEmptySpace = (underCard == null && secondPile.GetCardsCount() > 0);
				bool canUnlockCard = (cardToMove.Value != CardValue.KING && underCard != null && !underCard.IsInteractable);

				if (canUnlockEmptySpace || canUnlockCard)
				{
					return Hint.GetCardHint(cardToMove, firstPile, secondPile);
				}

				return null;
			}

			public override string ToString()
			{
				return "UnlockCardOrEmptySpace";
			}
		}

		public class MoveKingFromPile : ICondition, IPilePileCondition
		{
			public MoveKingFromPile(SolitaireBoardModel board) : base()
			{
				this.board = board;
			}

			public SolitaireBoardModel board { get; private set; }

			public Hint Evaluate(CardPileModel firstPile, CardPileModel secondPile)
			{
				var cardToMove = firstPile.GetFirstVisibleCard();

				if (cardToMove == null || cardToMove.hasViewInTransit)
				{
					return null;
				}

				var rulesValid = board.cardRules.CanAddCards(cardToMove, secondPile);
				if (!rulesValid)
				{
					return null;
				}

				var underCard = firstPile.GetCardBelow(cardToMove);

				// Only a king resting on a face-down card qualifies; a king already at the bottom
				// of its pile is not suggested here. Unlike UnlockCardOrEmptySpace, IsInteractable
				// is not checked.
				bool canMoveKingAndUnlock = (cardToMove.Value == CardValue.KING && underCard != null && underCard.IsFaceDown());

				if (canMoveKingAndUnlock)
				{
					return Hint.GetCardHint(cardToMove, firstPile, secondPile);
				}

				return null;
			}

			public override string ToString()
			{
				return "MoveKingFromPile";
			}
		}

		public class MoveKingFromDiscard : ICondition, IDiscardPileCondition
		{
			public MoveKingFromDiscard(SolitaireBoardModel board) : base()
			{
				this.board = board;
			}

			public SolitaireBoardModel board { get; private set; }

			public Hint Evaluate(CardPileModel discardPile, CardPileModel secondPile)
			{
				var cardToMove = discardPile.GetLastCard();

				if (cardToMove == null || cardToMove.hasViewInTransit)
				{
					return null;
				}

				var rulesValid = board.cardRules.CanAddCards(cardToMove, secondPile);
				if (!rulesValid)
				{
					return null;
				}

				// Any king on top of the discard pile that the rules accept is suggested; no card
				// beneath it is examined.
				bool canMoveKingAndUnlock = (cardToMove.Value == CardValue.KING);

				if (canMoveKingAndUnlock)
				{
					return Hint.GetCardHint(cardToMove, discardPile, secondPile);
				}

				return null;
			}

			public override string ToString()
			{
				return "MoveKingFromDiscard";
			}
		}

		public class MoveCardFromDiscard : ICondition, IDiscardPileCondition
		{
			public MoveCardFromDiscard(SolitaireBoardModel board) : base()
			{
				this.board = board;
			}

			public SolitaireBoardModel board { get; private set; }

			public Hint Evaluate(CardPileModel discardPile, CardPileModel secondPile)
			{
				var cardToMove = discardPile.GetLastCard();

				if (cardToMove == null || cardToMove.hasViewInTransit)
				{
					return null;
				}

				var rulesValid = board.cardRules.CanAddCards(cardToMove, secondPile);
				if (!rulesValid)
				{
					return null;
				}

				// The target's last card must exist and be face up, so this condition never
				// suggests a move onto an empty pile.
				bool foundationHasCard = (secondPile.GetLastCard() != null && secondPile.GetLastCard().IsFaceUp());

				if (foundationHasCard)
				{
					return Hint.GetCardHint(cardToMove, discardPile, secondPile);
				}

				return null;
			}

			public override string ToString()
			{
				return "MoveCardFromDiscard";
			}
		}
	}
}
