/*
 * Holds a list pairing card values with sprites, next to the inherited card sprites, and finds a
 * value's sprite by scanning that list in order.
 */
using System;
using UnityEngine;

namespace Jalbelio.VersusSolitaire
{
    /// <summary>Card art of the versus (and dashboard) cards: the CardViewAttributes sprites plus one sprite per card value.</summary>
    [Serializable]
    public class VersusCardViewAttributes : AlraVex.CardViewAttributes
    {
        [Serializable]
        public class CardViewValue
        {
            public AlraVex.CardValue cardValue;
            public Sprite cardValueSprite;
        }

        public CardViewValue[] cardViewValues;

        public Sprite GetValueSprite(AlraVex.CardValue value)
        {
            if (cardViewValues == null)
            {
                return null;
            }
            for (int i = 0; i < cardViewValues.Length; ++i)
            {
                // The first matching entry wins and null entries are skipped; a missing list or an
                // unmatched value gives null.
                if (cardViewValues[i] != null && cardViewValues[i].cardValue == value)
                {
                    return cardViewValues[i].cardValueSprite;
                }
            }
            return null;
        }
    }
}
