/*
 * Supplies the suit sprites, value sprites and text color that a hint view draws for a CardHint,
 * all configured in the inspector. Foundation sprites come from indexing cardSuits by the suit's
 * enum value. Tableau sprites are found by searching cardSuits for a suit chosen only from the
 * card's color, so the order of the array matters only for foundation lookups. Value sprites are
 * matched by card value in cardViewValues, and the color is one of two fixed fields.
 */
using System;
using UnityEngine;
using Jalbelio.VersusSolitaire;

namespace AlraVex
{
    [Serializable]
    public class CardHintViewAttributes : MonoBehaviour
    {
        /// <summary>
        /// One slot per name in CardSuit, so the default array length follows the enum.
        /// </summary>
        private static readonly int numSuits = Enum.GetNames(typeof(CardSuit)).Length;
        public CardViewAttributes.CardViewSuit[] cardSuits = new CardViewAttributes.CardViewSuit[numSuits];
        public VersusCardViewAttributes.CardViewValue[] cardViewValues;
        public Color redColor;
        public Color blackColor;

        public Sprite GetSuitFoundation(CardHint card)
        {
            // No search happens here: element i must hold the suit whose enum value is i, and a
            // shorter array throws on an out-of-range index.
            return this.cardSuits[(int)card.Suit].cardSprite;
        }

        /// <summary>
        /// Only the card's color and isUpSuit decide the sprite, not its own suit: a red card gets
        /// DIAMOND when up and HEART otherwise, and a black card gets CLUB or SPADE.
        /// </summary>
        public Sprite GetSuitTableau(CardHint card, bool isUpSuit)
        {
            if (card.IsColorRed())
            {
                if (isUpSuit)
                {
                    return this.GetSpriteForSuit(CardSuit.DIAMOND);
                }
                else
                {
                    return this.GetSpriteForSuit(CardSuit.HEART);
                }
            }
            else
            {
                if (isUpSuit)
                {
                    return this.GetSpriteForSuit(CardSuit.CLUB);
                }
                else
                {
                    return this.GetSpriteForSuit(CardSuit.SPADE);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first entry for the suit and throws when no entry
        /// matches.
        /// </summary>
        private Sprite GetSpriteForSuit(CardSuit suit)
        {
            for (int i = 0; i < this.cardSuits.Length; ++i)
            {
                if (this.cardSuits[i].cardSuit == suit)
                {
                    return this.cardSuits[i].cardSprite;
                }
            }
            throw new UnityException("Suit not found in cardSuits - CartHintViewAttributes");
        }

        public Color GetCardColor(CardHint card)
        {
            if (card.IsColorRed())
            {
                return this.redColor;
            }
            else
            {
                return this.blackColor;
            }
        }

        public Sprite GetValueSprite(CardHint card)
        {
            // An empty or null table throws, but a table with no entry for the card's value
            // returns null instead.
            if (this.cardViewValues == null || this.cardViewValues.Length == 0)
            {
                throw new UnityException("cardViewValues is null or empty in CardHintViewAttributes!");
            }

            for (int i = 0; i < this.cardViewValues.Length; ++i)
            {
                if (this.cardViewValues[i].cardValue == card.Value)
                {
                    return this.cardViewValues[i].cardValueSprite;
                }
            }
            return null;
        }
    }
}
