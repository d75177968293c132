using System.Collections.Generic;

namespace AlraVex
{
	/// <summary>
	/// The rules of a solitaire game: which cards may go where, which cards may be picked up,
	/// and what a beginner's card hint shows.
	/// </summary>
	public interface ICardRules
	{
		bool CanAddCards(Card card, CardPileModel toPile);
		bool CanAddCards(Card card, CardPileModel toPile, CardPileModel fromPile);
		bool CanAddCards(List<Card> cards, CardPileModel toPile, CardPileModel fromPile);

		/// <summary>Recomputes Card.IsInteractable for every card of the pile.</summary>
		void UpdateCardsInteractableProperty(CardPileModel pile);
		void UpdateCardsInteractableProperty(CardPileModel pile, BoardChannel.MoveCardSource moveCardSource);

		bool CardCanBeMovedFrom(Card card, CardPileModel pile);

		/// <summary>The card that could be played on the given card; Value NONE when there is none.</summary>
		CardHint GetCardHintForCard(Card card, CardPileModel pile);
	}
}
