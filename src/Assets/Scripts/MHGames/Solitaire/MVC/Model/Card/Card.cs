/*
 * Playing-card model holding suit, value, face, highlight, stars-trail and interactable state, and
 * announcing changes on its own event bus so views can follow. Each setter compares first and
 * publishes only on a real change, with the old and new values. Face, highlight, trail and
 * interactable changes reuse one event object per property, filled in place before each publish,
 * while a value change builds a fresh event. Clone is a shallow copy, so a copy shares the bus and
 * those event objects with the original.
 */
using System;
using Jalbelio.Base;
using UnityEngine;

namespace AlraVex {
	[Serializable, ExecuteInEditMode]
	public class Card : MHObject, ICard, ICloneable {
		[SerializeField]
		private CardSuit _cardSuit;
		[SerializeField]
		private CardValue _cardValue;
		[SerializeField]
		private CardFace _cardFace;
		[SerializeField]
		private CardHighlight _cardHighlight = CardHighlight.NOT_HIGHLIGHTED;
		[SerializeField]
		private CardStarsTrail _cardStarsTrail = CardStarsTrail.STARS_TRAIL_DISABLED;
		[SerializeField]
		private bool _cardInteractable;
		public bool ignoreArrangeCardForMagicCard = false;
		public bool sendWrongMoveEvent = true;
		/// <summary>
		/// Card events are published on this bus, obtained from BusFactory when the card is built;
		/// views must subscribe here.
		/// </summary>
		public Jalbelio.Events.IEventBus myBus = Jalbelio.Events.EventBus.BusFactory();
		public Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace> cardFaceChanged = new Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace>();
		public Jalbelio.Events.PrivateChannel.PropertyUpdate<CardHighlight> cardHighlightChanged = new Jalbelio.Events.PrivateChannel.PropertyUpdate<CardHighlight>();
		public Jalbelio.Events.PrivateChannel.PropertyUpdate<CardStarsTrail> cardTrailChanged = new Jalbelio.Events.PrivateChannel.PropertyUpdate<CardStarsTrail>();
		public Jalbelio.Events.PrivateChannel.PropertyUpdate<bool> cardInteractableChanged = new Jalbelio.Events.PrivateChannel.PropertyUpdate<bool>();
		public bool hasViewInTransit = false;

		/// <summary>
		/// Sets the sender on the face and highlight events and clears the debug name; the trail
		/// sender is left unset by this constructor.
		/// </summary>
		public Card() {
			this.cardFaceChanged.sender = this;
			this.cardHighlightChanged.sender = this;
			this.myBus.SetNameForDebug(null);
		}
		#region Getters and Setters

		/// <summary>
		/// Also sets the trail sender but not the debug name; face, highlight, trail and
		/// interactable keep their field defaults.
		/// </summary>
		public Card(CardSuit suit, CardValue value) {
			this._cardSuit = suit;
			this._cardValue = value;
			this.cardFaceChanged.sender = this;
			this.cardHighlightChanged.sender = this;
			this.cardTrailChanged.sender = this;
		}

		public CardValue Value {
			get { return _cardValue; }
			set {
				if (_cardValue != value) {
					var e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<CardValue>();
					e.oldValue = this._cardValue;
					this._cardValue = value;
					e.newValue = this._cardValue;
					myBus.Publish(e);
				}
			}
		}

		public CardSuit Suit {
			get { return _cardSuit; }
			// Unlike Value, changing the suit publishes nothing, so listeners are not told of suit
			// changes.
			set { this._cardSuit = value; }
		}

		public bool IsInteractable {
			get { return _cardInteractable; }
			set {
				if (_cardInteractable == value) {
					return;
				}
				// The name lets a listener for bool property updates tell which property changed.
				this.cardInteractableChanged.name = "interactable";
				this.cardInteractableChanged.oldValue = this._cardInteractable;
				this._cardInteractable = value;
				this.cardInteractableChanged.newValue = this._cardInteractable;
				this.myBus.Publish(this.cardInteractableChanged);
			}
		}
		#endregion

		public bool IsFaceUp() {
			return _cardFace == CardFace.FACEUP;
		}

		public bool IsFaceDown() {
			return _cardFace == CardFace.FACEDOWN;
		}

		public bool IsColorRed() {
			return _cardSuit == CardSuit.DIAMOND || _cardSuit == CardSuit.HEART;
		}

		public bool IsColorBlack() {
			return _cardSuit == CardSuit.CLUB || _cardSuit == CardSuit.SPADE;
		}

		public bool IsHighlighted() {
			return _cardHighlight == CardHighlight.HIGHLIGHTED;
		}

		public bool HasStarsTrail()
		{
			return this._cardStarsTrail == CardStarsTrail.STARS_TRAIL_ENABLED;
		}

		public void TurnFaceDown() {
			if ( _cardFace != CardFace.FACEDOWN ) {
				this.cardFaceChanged.oldValue = this._cardFace;
				this._cardFace = CardFace.FACEDOWN;
				this.cardFaceChanged.newValue = this._cardFace;
				this.myBus.Publish(this.cardFaceChanged);
			}
		}

		/// <summary>
		/// Uses PublishWithFeedback rather than Publish and carries withAnimation; that flag stays
		/// on the shared event object, so a later TurnFaceDown publish carries the last value set
		/// here.
		/// </summary>
		public void TurnFaceUp(bool withAnimation = false) {
			if ( _cardFace != CardFace.FACEUP ) {
				this.cardFaceChanged.oldValue = this._cardFace;
				this._cardFace = CardFace.FACEUP;
				this.cardFaceChanged.newValue = this._cardFace;
				this.cardFaceChanged.sender = this;
				this.cardFaceChanged.withAnimation = withAnimation;
				this.myBus.PublishWithFeedback(this.cardFaceChanged);
                
            }
		}
		
		public void SetHighlight(CardHighlight highlighted)
		{
			if (this._cardHighlight != highlighted)
			{
				this.cardHighlightChanged.oldValue = this._cardHighlight;
				this._cardHighlight = highlighted;
				this.cardHighlightChanged.newValue = this._cardHighlight;
				this.myBus.Publish(this.cardHighlightChanged);
			}
		}
		
		public void SetStarsTrail(CardStarsTrail starsTrail)
		{
			if (this._cardStarsTrail != starsTrail)
			{
				this.cardTrailChanged.oldValue = this._cardStarsTrail;
				this._cardStarsTrail = starsTrail;
				this.cardTrailChanged.newValue = this._cardStarsTrail;
				this.myBus.Publish(this.cardTrailChanged);
			}
		}

		public override string ToString()
		{
			// Builds text such as "Card 10♥ UP", with " locked" appended when the card is not
			// interactable; a suit or value missing from the CardDebug tables makes the lookup
			// throw.
			return "Card " +
			CardDebug.CardValueText[this._cardValue] + CardDebug.CardSuitText[this._cardSuit]
																	+ (IsFaceUp() ? " UP" : " DOWN")
																	+ (this.IsInteractable ? string.Empty : " locked");
		}

		/// <summary>
		/// Shallow copy: reference fields, including myBus and the event objects, point at the same
		/// instances as the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
