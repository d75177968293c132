/*
 * Holds the card list of one solitaire pile. Index 0 is the bottom card and the last entry is the
 * top card. The methods query, add, remove, flip and change the interactability of those cards.
 * The add methods only log errors when a rule is broken and still add the card, so callers must
 * check moves first. Highlight changes go out on pileBus as a PropertyUpdate event, which
 * CardPileViewModel listens to in order to toggle its highlight object. The subclasses fix the
 * pile type for discard, foundation and moving piles, and the moving pile also keeps its source
 * pile and a reservation name.
 */
namespace AlraVex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Jalbelio.Base;
    using Jalbelio.Events;
    using static Jalbelio.Events.PrivateChannel;
    using UnityEngine;

    [Serializable]
    public class CardPileModel : MHObject
    {
        /// <summary>
        /// Each pile gets its own bus instance, so highlight listeners subscribe per pile.
        /// </summary>
        public IEventBus pileBus = EventBus.BusFactory();
        /// <summary>
        /// A single event object serves every highlight change; both constructors set its sender to
        /// this pile.
        /// </summary>
        PropertyUpdate<PileHighlight> pileHighlightChanged = new PropertyUpdate<PileHighlight>();
        /// <summary>
        /// Starts as NOT_HIGHLIGHTED, so a first SetHighlight(NOT_HIGHLIGHTED) publishes nothing.
        /// </summary>
        private PileHighlight _pileHighlight = PileHighlight.NOT_HIGHLIGHTED;
        /// <summary>
        /// Public but hidden in the inspector: other classes read this list directly, for example
        /// CardPileViewModel uses its order to place card views.
        /// </summary>
        [HideInInspector]
        public List<Card> cards = new List<Card>();

        public CardPileModel(CardPileType type)
        {
            pileType = type;
            pileHighlightChanged.sender = this;
        }

        public CardPileModel(CardPileType type, List<Card> cards)
        {
            pileType = type;
            // Keeps the caller's list itself, not a copy, so later changes made through either
            // reference are shared.
            this.cards = cards;
            pileHighlightChanged.sender = this;
        }


        public CardPileType pileType { get; private set; }


        /// <summary>
        /// Returns the bottom card, or null when the pile is empty.
        /// </summary>
        public Card GetFirstCard()
        {
            if (cards.Count > 0)
                return this.cards[0];
            else
                return null;
        }

        /// <summary>
        /// Returns the top card, or null when the pile is empty.
        /// </summary>
        public Card GetLastCard()
        {
            if (cards.Count > 0)
                return this.cards[this.cards.Count - 1];
            else
                return null;
        }

        /// <summary>
        /// Scans from the bottom and returns the lowest face-up card, or null when the pile is
        /// empty or every card is face down; with cards down, down, up, up it returns index 2.
        /// </summary>
        public Card GetFirstVisibleCard()
        {
            if (cards.Count == 0)
            {
                return null;
            }
            for (byte index = 0; index < cards.Count; ++index)
            {
                if (cards[index].IsFaceUp())
                    return cards[index];
            }
            return null;
        }

        /// <summary>
        /// Returns a new list running from the given card to the top, including that card; faces
        /// are not checked here. With A, B, C, D and card B it returns B, C, D.
        /// </summary>
        public List<Card> GetVisibleCardsAfter(Card card)
        {
            if (cards.Count == 0)
            {
                return new List<Card>();
            }
            var ix = cards.IndexOf(card);
            // A card that belongs to another pile logs an error and yields an empty list instead
            // of throwing.
            if (ix < 0) {
                Logger.Error("GetVisibleCardsAfter called with a card that is not in this pilemodel");
                return new List<Card>();
            }
            return cards.GetRange(ix, cards.Count - ix);
        }

        /// <summary>
        /// Returns a new list from the lowest face-up card to the top, or an empty list when no
        /// card is face up; ToString uses it for its visible count.
        /// </summary>
        public List<Card> GetListOfVisibleCards()
        {
            for (byte index = 0; index < cards.Count; ++index)
            {
                if (cards[index].IsFaceUp())
                    return cards.GetRange(index, cards.Count - index);
            }
            return new List<Card>();
        }

        public int GetCardsCount()
        {
            return cards.Count;
        }

        /// <summary>
        /// Returns the live list, so a caller that changes it changes the pile.
        /// </summary>
        public List<Card> GetCardsList()
        {
            return cards;
        }

        /// <summary>
        /// Gives the card directly under the given one; with A, B, C and card C it returns B.
        /// </summary>
        public Card GetCardBelow(Card card)
        {
            // With fewer than two cards, no card can have one below it.
            if (cards.Count < 2)
            {
                return null;
            }
            else
            {
                int index = cards.IndexOf(card);
                // The bottom card has nothing under it.
                if (index == 0)
                {
                    return null;
                }
                else
                {
                    return cards[index - 1];
                }
            }
        }

        /// <summary>
        /// The checks below only log errors; the card is always appended as the new top.
        /// </summary>
        public virtual void AddCard(Card newCard)
        {
            // Foundation and tableau piles expect the new card's Value to be one above the top
            // card's Value, with the same suit; an empty pile accepts any card.
            if (pileType == CardPileType.Foundation || pileType == CardPileType.Tableau)
            {
                if (cards.Count > 0)
                {
                    if (cards[cards.Count - 1].Value != newCard.Value - 1)
                    {
                        Debug.LogError("Added a card in pile breaking the value " + newCard + " over " + cards[cards.Count - 1]);
                    }
                    if (cards[cards.Count - 1].Suit != newCard.Suit)
                    {
                        Debug.LogError("Added a card in pile breaking the suit " + newCard + " over " + cards[cards.Count - 1]);
                    }
                }
            }
            // A moving pile is expected to hold one batch at a time; a second add logs an error
            // but still appends.
            if (this.pileType == CardPileType.Moving && cards.Count > 0)
            {
                Debug.LogError("Adding card to moving pile, but already has cards " + cards[0].ToString() + " and  now " + newCard.ToString() + " name " + this.ToString());
            }
            this.cards.Add(newCard);
        }

        /// <summary>
        /// Unlike AddCard, this method makes no value or suit checks, only the moving-pile check.
        /// </summary>
        public virtual void AddCards(List<Card> newCards)
        {
            if (this.pileType == CardPileType.Moving && this.cards.Count > 0)
            {
                Debug.LogError("Adding cards to moving pile, but already has cards " + this.cards[0].ToString() + " and  now " + newCards[0].ToString() + " name " + this.ToString());
            }
            this.cards.AddRange((IEnumerable<Card>)newCards);
        }

        /// <summary>
        /// Does nothing on an empty pile.
        /// </summary>
        public void RemoveLastCard()
        {
            if (this.cards.Count > 0)
            {
                this.cards.RemoveAt(this.cards.Count - 1);
            }
        }

        /// <summary>
        /// Removes only the first occurrence of the card; a card that is not in the pile is
        /// ignored.
        /// </summary>
        public void RemoveCard(Card toRemove)
        {
            this.cards.Remove(toRemove);
        }

        /// <summary>
        /// Removes each listed card by reference and skips any card that is not in the pile.
        /// </summary>
        public void RemoveCards(List<Card> toRemoveCards)
        {
            for (int index = 0; index < toRemoveCards.Count; ++index)
                this.cards.Remove(toRemoveCards[index]);
        }

        /// <summary>
        /// Cuts everything from startIndex to the top; with 5 cards and startIndex 2, indices 2, 3
        /// and 4 go and 2 cards remain. An index at or past the count changes nothing.
        /// </summary>
        public void RemoveCardsStartingIndex(int startIndex)
        {
            if (startIndex >= this.cards.Count)
                return;
            this.cards.RemoveRange(startIndex, this.cards.Count - startIndex);
        }

        /// <summary>
        /// Flips the top card only when it is face down and returns true only when a flip happened;
        /// the draw pile never flips here.
        /// </summary>
        public bool TurnFaceUpLastCard(bool withAnimation = false)
        {
            if (pileType == CardPileType.Deck_Draw)
                return false;
            Card lastCard = this.GetLastCard();
            if (lastCard != null && lastCard.IsFaceDown())
            {
                lastCard.TurnFaceUp(withAnimation);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Has no pile-type exclusion, unlike TurnFaceUpLastCard.
        /// </summary>
        public bool TurnFaceDownLastCard()
        {
            Card lastCard = this.GetLastCard();
            if (lastCard != null && lastCard.IsFaceUp())
            {
                lastCard.TurnFaceDown();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// An index at or past the end returns false.
        /// </summary>
        public bool TurnFaceDownCardAt(int indexCard)
        {
            if (indexCard >= this.cards.Count)
                return false;
            Card card = this.cards[indexCard];
            if (card != null && card.IsFaceUp())
            {
                card.TurnFaceDown();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Collects the cards whose IsInteractable is false. An interactable face-down card that is
        /// not in transit is logged as an error and is not added.
        /// </summary>
        public List<Card> GetBlockedCards()
        {
            List<Card> cardList = new List<Card>();
            for (int index = 0; index < this.cards.Count; ++index)
            {
                if (!this.cards[index].IsInteractable)
                {
                    cardList.Add(this.cards[index]);
                }
                else if (this.cards[index].IsFaceDown() && !this.cards[index].hasViewInTransit)
                {
                    Debug.LogError("Found Card " + this.cards[index] + " faceDown but interactable == bug");
                }
            }
            return cardList;
        }

        /// <summary>
        /// Gets the face down cards. Ignores Interactable property.
        /// </summary>
        /// <returns>The face down cards.</returns>
        public List<Card> GetFaceDownCards()
        {
            List<Card> cardList = new List<Card>();
            for (int index = 0; index < this.cards.Count; ++index)
            {
                if (this.cards[index].IsFaceDown())
                {
                    cardList.Add(this.cards[index]);
                }
            }
            return cardList;
        }

        /// <summary>
        /// Searchs the first card (from top) in this pile with an specific suit and value
        /// returns null if none found
        /// </summary>
        /// <returns>The card.</returns>
        /// <param name="suit">Suit.</param>
        /// <param name="value">Value.</param>
        public Card SearchCard(CardSuit suit, CardValue value)
        {
            if (cards.Count == 0)
            {
                return null;
            }
            // Scans from the top down, so the topmost matching card is returned.
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                if (cards[i].Suit == suit && cards[i].Value == value)
                {
                    return cards[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Foundation piles ignore requests to clear the highlight, so this method never turns
        /// their highlight off.
        /// </summary>
        public void SetHighlight(PileHighlight highlighted)
        {
            if (this.pileType == CardPileType.Foundation && highlighted == PileHighlight.NOT_HIGHLIGHTED)
            {
                return;
            }
            // Publishes only on a real change, and fills the old and new values in before
            // publishing.
            if (this._pileHighlight != highlighted)
            {
                pileHighlightChanged.oldValue = _pileHighlight;
                this._pileHighlight = highlighted;
                pileHighlightChanged.newValue = _pileHighlight;

                this.pileBus.Publish<PropertyUpdate<PileHighlight>>(pileHighlightChanged);
            }
        }

        public bool IsHighlighted()
        {
            // Only HIGHLIGHTED counts; any other PileHighlight value reads as false.
            return this._pileHighlight == PileHighlight.HIGHLIGHTED;
        }

        public override string ToString()
        {
            return "Card Pile Model " + pileType + " has " + cards.Count + " cards and " + GetListOfVisibleCards().Count + " are visible";
        }

        #region Card Count
        public byte GetFaceDownCardsCount()
        {
            // Builds the full face-down list, then casts its count to byte.
            return (byte)GetFaceDownCards().Count;
        }

        public byte GetBlockedCardsCount()
        {
            // Builds the full blocked list, then casts its count to byte.
            return (byte)GetBlockedCards().Count;
        }

        #endregion

        #region Interactable cards
        public void SetInteractableToAll(bool newState)
        {
            // Applies to every card, including cards in transit.
            foreach (var card in cards)
            {
                card.IsInteractable = newState;
            }
        }

        /// <summary>
        /// Sets the interactable to last cards in model. Does not count cards in transit.
        /// </summary>
        /// <param name="count">Count.</param>
        /// <param name="newState">New state.</param>
        public void SetInteractableToLast(int count, bool newState)
        {
            var cardsCount = 0;
            // Walks from the top down. Cards in transit get the new state but do not count toward
            // count. With count 2, a top card in transit and two resting cards below it, three
            // cards change. A count of 0 or less still changes the first resting card from the
            // top, because the check comes after the increment.
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                cards[i].IsInteractable = newState;
                if ( !cards[i].hasViewInTransit ) {
                    cardsCount++;
                    if (cardsCount >= count)
                        break;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A discard pile whose overrides only forward to the base, so it behaves like the base with
    /// the Deck_Discard type.
    /// </summary>
    public class DeckDiscardPileModel : CardPileModel
    {
        public DeckDiscardPileModel()
            : base(CardPileType.Deck_Discard)
        {
        }

        public override void AddCard(Card newCard)
        {
            base.AddCard(newCard);
        }

        public override void AddCards(List<Card> newCards)
        {
            base.AddCards(newCards);
        }

        public override string ToString()
        {
            return "Deck Discard Pile Model  has " + this.cards.Count + " cards ";
        }
    }

    /// <summary>
    /// A foundation pile with a fixed suit; DrawTouchInput reads SuitType to build the ace hint.
    /// </summary>
    public class FoundationPileModel : CardPileModel
    {
        private CardSuit _suitType;

        public FoundationPileModel(CardSuit suit) : base(CardPileType.Foundation) 
        {
            this.SuitType = suit;
        }


        public CardSuit SuitType
        {
            get
            {
                return this._suitType;
            }
            set
            {
                this._suitType = value;
            }
        }

        public override string ToString()
        {
            return "Foundation Pile Model  SuitType is " + this.SuitType + " has " + this.cards.Count + " cards ";
        }
    }

    /// <summary>
    /// Moving Pile Model
    /// Is always empty when there are no cards in movement
    /// </summary>
    public class MovingPileModel : CardPileModel
    {
        /// <summary>
        /// Source pile of the cards that are moving; PileViewFinder uses it in place of the moving
        /// pile when it looks for a destination.
        /// </summary>
        private CardPileModel _fromPileModel;
        //daca e null spunem ca nu e rezervat, intoarce un string - modulul care l-a rezervat
        protected string reserved = null;

        public MovingPileModel() : base(CardPileType.Moving)
        {
        }

        public CardPileModel FromPileModel
        {
            get
            {
                return this._fromPileModel;
            }
            set
            {
                this._fromPileModel = value;
            }
        }

        public override string ToString()
        {
            return "Moving Pile Model has " + this.cards.Count + " cards with " + this.GetListOfVisibleCards().Count + " visible R" + this.reserved;
        }

        /// <summary>
        /// True while any card sits in the moving pile.
        /// </summary>
        public bool HasCards()
        {
            return this.cards.Count > 0;
        }

        public bool IsReserved()
        {
            // Reserved means a non-null name is stored; SetReserved(null) clears the reservation.
            return this.reserved != null;
        }

        public void SetReserved(string moduleName)
        {
            this.reserved = moduleName;
        }
    }
}
