/*
 * Maps a card to its face sprite and its text colour. Face-down cards get the shared back sprite.
 * Other cards index the per-suit array for jacks, queens, kings, or all remaining values by the
 * suit enum's integer value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    [Serializable]
    public class CardViewAttributes : MonoBehaviour
    {
        /// <summary>
        /// Counts the names in CardSuit; it sets the default length of each per-suit array.
        /// </summary>
        static readonly int numSuits = Enum.GetNames(typeof(CardSuit)).Length;

        public Sprite cardBack;

        public Color redColor;
        public Color blackColor;

        [Serializable]
        public class CardViewSuit
        {
            public CardSuit cardSuit;
            public Sprite cardSprite;
        }

        /// <summary>
        /// Indexed by (int)card.Suit, so entry i must hold the sprite for the suit whose value is
        /// i; the cardSuit field is never consulted.
        /// </summary>
        public CardViewSuit[] cardViewSuitRegular = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitJack = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitQueen = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitKing = new CardViewSuit[numSuits];


        /// <summary>
        /// Returns the back sprite for a face-down card; any other card falls through to the sprite
        /// chosen by value and suit.
        /// </summary>
        public Sprite GetResourceSprite(Card card)
        {
            if (card.IsFaceDown())
                return cardBack;

            switch (card.Value)
            {
                case CardValue.JACK:
                    return cardViewSuitJack[(int)card.Suit].cardSprite;
                case CardValue.QUEEN:
                    return cardViewSuitQueen[(int)card.Suit].cardSprite;
                case CardValue.KING:
                    return cardViewSuitKing[(int)card.Suit].cardSprite;
                default:
                    return cardViewSuitRegular[(int)card.Suit].cardSprite;
            }
        }


        /// <summary>
        /// Same lookup as GetResourceSprite but without the face-down check, so it always returns
        /// the face sprite.
        /// </summary>
        public Sprite GetResourceSpriteForMagic(Card card)
        {
            switch (card.Value)
            {
                case CardValue.JACK:
                    return cardViewSuitJack[(int)card.Suit].cardSprite;
                case CardValue.QUEEN:
                    return cardViewSuitQueen[(int)card.Suit].cardSprite;
                case CardValue.KING:
                    return cardViewSuitKing[(int)card.Suit].cardSprite;
                default:
                    return cardViewSuitRegular[(int)card.Suit].cardSprite;
            }
        }


        /// <summary>
        /// Picks between the two inspector colours using the card's own red test.
        /// </summary>
        public Color GetCardColor(Card card)
        {
            if (card.IsColorRed())
                return redColor;
            else
                return blackColor;
        }

        /// <summary>
        /// The base body copies nothing.
        /// </summary>
        public virtual void CopyValuesFrom(CardViewAttributes fromObj)
        {
        }

    }

}
