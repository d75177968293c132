/*
 * Deals a fixed test layout instead of a shuffle, again by publishing move events. It first looks
 * up every suit and value in the initial pile. It then walks each suit from the highest enum value
 * down. Values above 7 go to the tableau pile whose index equals the suit's number, and every
 * other card goes to the usable deck.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex
{
    using Jalbelio.Base;

    public class DeckDealerTestTableau : MHObject, IDeckDealer
    {

        private CardPileModel initialDeckPile;
        private CardPileModel finalDeckPile;
        private IList<CardPileModel> pilesList;
        private IEventBus eventBus;
        private int indexToDeal;

        Dictionary<CardSuit, Dictionary<CardValue, Card>> cache;

        public DeckDealerTestTableau()
        {
        }

        public void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus)
        {
            Log("DeckDealerTableau", new[] { "DealCards " });
            this.pilesList = pilesList;
            this.initialDeckPile = initialPile;
            this.eventBus = eventBus;
            finalDeckPile = finalUsableDeck;
            indexToDeal = 0;
            BuildCache();

            DealCardsToPiles();
        }


        private void BuildCache()
        {

            // Built before any move is published, so every lookup runs against the full initial
            // pile.
            cache = new Dictionary<CardSuit, Dictionary<CardValue, Card>>(4);
            foreach(CardSuit cardSuit in Enum.GetValues(typeof(CardSuit)))
            {
                cache[cardSuit] = new Dictionary<CardValue, Card>(13);
                foreach (CardValue cardValue in Enum.GetValues(typeof(CardValue)))
                {
                    if (cardValue == CardValue.NONE) continue;
                    cache[cardSuit][cardValue] = initialDeckPile.SearchCard(cardSuit, cardValue);
                }
            }

        }

        void DealCardsToPiles()
        {
            List<CardValue> cardValuesReverse = new List <CardValue> (13);

            foreach (CardValue cardValue in Enum.GetValues(typeof(CardValue)))
            {
                if (cardValue == CardValue.NONE) continue;
                // Inserting at the front reverses enum order: values declared A, B, C end up as C,
                // B, A.
                cardValuesReverse.Insert(0, cardValue);
            }

            foreach (CardSuit cardSuit in Enum.GetValues(typeof(CardSuit)))
            {
                foreach (CardValue cardValue in cardValuesReverse)
                {
                    Card searchedCard = cache[cardSuit][cardValue];

                    // Compares the enum's underlying number, so a value of 8 goes to the tableau
                    // and 7 goes to the deck. pilesList needs an entry at every suit's number.
                    if ((int)cardValue > 7)
                    {
                        eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(searchedCard, initialDeckPile, pilesList[(int)cardSuit], BoardChannel.MoveCardSource.DEALER));
                        // Called after the move is published, and only for tableau cards; deck
                        // cards are left as they are.
                        searchedCard.TurnFaceUp(false);
                    }
                    else
                    {
                        eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(searchedCard, initialDeckPile, finalDeckPile, BoardChannel.MoveCardSource.DEALER));
                    }

                    indexToDeal++;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[DeckDealerTestTableau]");
        }
    }
}
