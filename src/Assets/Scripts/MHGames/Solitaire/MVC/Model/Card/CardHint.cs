/*
 * Light card used for hints, holding only suit, value and a fromFoundation flag, with the same
 * red/black rules, value-change event and shallow Clone as the full card model.
 * CardHintViewAttributes reads its suit, color and value to pick sprites.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using Jalbelio.Events;

namespace AlraVex {
    [Serializable, ExecuteInEditMode]
    public class CardHint : MHObject, ICard, ICloneable {
        [SerializeField]
        private CardSuit _cardSuit;
        [SerializeField]
        private CardValue _cardValue;

        /// <summary>
        /// Public flag that nothing in this class reads.
        /// </summary>
        public bool fromFoundation = false;

        public IEventBus myBus = EventBus.BusFactory();

        public CardHint(CardSuit suit, CardValue value) {
            this._cardSuit = suit;
            this._cardValue = value;
        }

        #region Getters and Setters
        public CardValue Value {
            get { return this._cardValue; }
            set {
                if (this._cardValue != value) {
                    // A new event is built for each value change; suit changes publish nothing.
                    var e = new PrivateChannel.PropertyUpdate<CardValue>();
                    e.oldValue = this._cardValue;
                    this._cardValue = value;
                    e.newValue = this._cardValue;
                    this.myBus.Publish(e);
                }
            }
        }

        public CardSuit Suit {
            get { return this._cardSuit; }
            set { this._cardSuit = value; }
        }
        #endregion

        public bool IsColorRed() {
            return _cardSuit == CardSuit.DIAMOND || _cardSuit == CardSuit.HEART;
        }

        public bool IsColorBlack() {
            return _cardSuit == CardSuit.CLUB || _cardSuit == CardSuit.SPADE;
        }

        public override string ToString()
        {
            // Produces text such as "CardHint A♠" from the CardDebug tables, throwing for an entry
            // missing from them.
            return "CardHint " +
            CardDebug.CardValueText[this._cardValue] + CardDebug.CardSuitText[this._cardSuit];
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
