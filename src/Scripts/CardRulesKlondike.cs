using System.Collections.Generic;

namespace AlraVex
{
	/// <summary>
	/// Klondike, draw one:
	/// - tableau: descending values of alternating colours; only a King goes to an empty tableau pile;
	/// - foundations: one pile per suit, ascending from the Ace;
	/// - the draw pile deals its top card to the discard pile; the discard pile goes back to the draw pile (deck reset);
	/// - a face up tableau card is picked up with the cards on it; only the top card of the draw and discard piles
	///   can be picked up.
	/// foundationCardsCanMove: the top card of a foundation may go back to a tableau pile (single player scores a penalty
	/// for it); otherwise a card sent home stays there (tournament).
	/// </summary>
	public class CardRulesKlondike : ICardRules
	{
		protected bool foundationCardsCanMove;

		public CardRulesKlondike(bool foundationCardsCanMove)
		{
			this.foundationCardsCanMove = foundationCardsCanMove;
		}

		#region Adding cards
		public bool CanAddCards(Card card, CardPileModel toPile)
		{
			return CanAddCards(card, toPile, null);
		}

		public bool CanAddCards(Card card, CardPileModel toPile, CardPileModel fromPile)
		{
			if (card == null) {
				return false;
			}
			return CanAddCards(new List<Card> { card }, toPile, fromPile);
		}

		public bool CanAddCards(List<Card> cards, CardPileModel toPile, CardPileModel fromPile)
		{
			if (cards == null || cards.Count == 0 || toPile == null || cards[0] == null) {
				return false;
			}
			fromPile = OriginalPile(fromPile);
			if (fromPile != null && fromPile == toPile) {
				return false;
			}

			Card first = cards[0];
			Card top = toPile.GetLastCard();

			switch (toPile.pileType) {
			case CardPileType.Foundation:
				if (cards.Count != 1) {
					return false;
				}
				if (fromPile != null && fromPile.pileType == CardPileType.Foundation) {
					return false;
				}
				var foundation = toPile as FoundationPileModel;
				if (foundation != null && foundation.SuitType != first.Suit) {
					return false;
				}
				if (top == null) {
					return first.Value == CardValue.ACE;
				}
				return top.Suit == first.Suit && (int)first.Value == (int)top.Value + 1;

			case CardPileType.Pile:
				if (fromPile != null && fromPile.pileType == CardPileType.Foundation && (!foundationCardsCanMove || cards.Count != 1)) {
					return false;
				}
				if (!IsOrderedRun(cards)) {
					return false;
				}
				if (top == null) {
					return first.Value == CardValue.KING;
				}
				if (!top.IsFaceUp()) {
					return false;
				}
				return top.IsColorRed() != first.IsColorRed() && (int)first.Value == (int)top.Value - 1;

			case CardPileType.Deck_Discard:
				return fromPile != null && fromPile.pileType == CardPileType.Deck_Draw && cards.Count == 1;

			case CardPileType.Deck_Draw:
				return fromPile != null && fromPile.pileType == CardPileType.Deck_Discard;

			case CardPileType.Moving:
				return toPile.cards.Count == 0;
			}
			return false;
		}
		#endregion

		#region Picking cards up
		public bool CardCanBeMovedFrom(Card card, CardPileModel pile)
		{
			if (card == null || pile == null || !pile.cards.Contains(card)) {
				return false;
			}
			switch (pile.pileType) {
			case CardPileType.Pile:
				return card.IsFaceUp();
			case CardPileType.Deck_Draw:
			case CardPileType.Deck_Discard:
				return pile.GetLastCard() == card;
			case CardPileType.Foundation:
				return foundationCardsCanMove && pile.GetLastCard() == card;
			case CardPileType.Moving:
				// The cards a finger drags wait in a moving pile until they are dropped (CardViewInput.CanDrag); cards in
				// transit are held back by their hasViewInTransit, and a touch by CardViewInput.CanTouch.
				return true;
			}
			return false;
		}

		public void UpdateCardsInteractableProperty(CardPileModel pile)
		{
			if (pile == null) {
				return;
			}
			switch (pile.pileType) {
			case CardPileType.Moving:
				// Cards in transit keep the state they had in their pile until they land.
				return;
			}
			for (int i = 0; i < pile.cards.Count; i++) {
				pile.cards[i].IsInteractable = CardCanBeMovedFrom(pile.cards[i], pile);
			}
		}

		public void UpdateCardsInteractableProperty(CardPileModel pile, BoardChannel.MoveCardSource moveCardSource)
		{
			// Every source of a move (player, magic, undo, dealer, AI...) leaves the pile under the same rules.
			UpdateCardsInteractableProperty(pile);
		}
		#endregion

		#region Hints
		public CardHint GetCardHintForCard(Card card, CardPileModel pile)
		{
			if (card == null || pile == null) {
				return new CardHint(CardSuit.CLUB, CardValue.NONE);
			}

			if (pile.pileType == CardPileType.Foundation) {
				// The next card of the suit goes on it
				var hint = new CardHint(card.Suit, card.Value == CardValue.KING ? CardValue.NONE : card.Value + 1);
				hint.fromFoundation = true;
				return hint;
			}

			if (pile.pileType == CardPileType.Pile && card.IsFaceUp() && card.Value != CardValue.ACE) {
				// One lower, of the other colour
				CardSuit suit = card.IsColorRed() ? CardSuit.CLUB : CardSuit.HEART;
				return new CardHint(suit, card.Value - 1);
			}

			return new CardHint(card.Suit, CardValue.NONE);
		}
		#endregion

		protected CardPileModel OriginalPile(CardPileModel pile)
		{
			var moving = pile as MovingPileModel;
			if (moving != null && moving.FromPileModel != null) {
				return moving.FromPileModel;
			}
			return pile;
		}

		/// <summary>True when each card goes on the one below it by the tableau rule.</summary>
		protected bool IsOrderedRun(List<Card> cards)
		{
			for (int i = 1; i < cards.Count; i++) {
				if (!cards[i].IsFaceUp() || cards[i].IsColorRed() == cards[i - 1].IsColorRed()
				    || (int)cards[i].Value != (int)cards[i - 1].Value - 1) {
					return false;
				}
			}
			return true;
		}
	}
}
