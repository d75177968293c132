using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>Deals the cards of initialPile to the tableau piles and the rest to finalUsableDeck, by publishing moves on eventBus.</summary>
	public interface IDeckDealer
	{
		void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus);
	}
}
