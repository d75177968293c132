/*
 * Deals a starting layout by publishing move events on the given bus rather than moving cards
 * itself. Pile i receives i+1 cards, taken in order from a copy of the initial pile. Every card
 * left over goes to the usable deck in one final move.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
    public class DeckDealer : MHObject, IDeckDealer
	{
	    private CardPileModel initialDeckPile;
	    private CardPileModel finalUsableDeck;
	    private IList<CardPileModel> pilesList;
		private IEventBus eventBus;
	    private int indexToDeal;
	    List<Card> initialDeckCards;

	    public DeckDealer()
		{
		}

		public void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus)
		{
		    this.finalUsableDeck = finalUsableDeck;
		    this.pilesList = pilesList;
		    this.initialDeckPile = initialPile;
			this.eventBus = eventBus;
            // Ranges come from this copy, so indexes stay fixed whatever handlers do to
            // initialPile.cards. Resetting indexToDeal on the next line lets DealCards run again.
            initialDeckCards = new List<Card>(initialPile.cards);
		    indexToDeal = 0;
            DealCardsToPiles();
            DealCardsToDeck();
		}

		void DealCardsToPiles()
		{
		    for (int i = 0; i < pilesList.Count; i++)
		    {
		        // With 7 piles this takes 1+2+...+7 = 28 cards; GetRange throws if fewer remain.
		        int numberOfCardsToDeal = i + 1;
		        CardPileModel tableauPile = pilesList[i];

		        eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(initialDeckCards.GetRange(indexToDeal, numberOfCardsToDeal), initialDeckPile, tableauPile, BoardChannel.MoveCardSource.DEALER));

		        indexToDeal += numberOfCardsToDeal;
		    }
		}

		void DealCardsToDeck()
		{
		    // Sends everything from indexToDeal to the end; with 52 cards and 7 piles that is 24.
		    eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(initialDeckCards.GetRange(indexToDeal, initialDeckCards.Count - indexToDeal), initialDeckPile, finalUsableDeck, BoardChannel.MoveCardSource.DEALER));
		}

        public override string ToString()
        {
            return string.Format("[DeckDealer]");
        }
    }
}
