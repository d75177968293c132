using Jalbelio.Base;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using System.Collections;
using DG.Tweening;

namespace AlraVex
{
	/**
	 * The solitaire board doesn't know anything about who is playing. It doesn't care (local human player, AI, remote user) - whatever.
	 */
	[System.Serializable]
	public class SolitaireBoardModel : MHObject
	{
		public IEventBus myBus = EventBus.BusFactory();
		public IEventBus endGameManagerBus;

		// All the piles have the same "pileChanged" event name.
		// If you need an event to only a certain pile use the pile's bus.
		public Jalbelio.Events.PrivateChannel.PropertyUpdate<CardPileModel> pileChanged = new Jalbelio.Events.PrivateChannel.PropertyUpdate<CardPileModel>();
		public IDeckDealer dealer;
		public Shuffler<Card> shuffler;

		public byte pileMovingFamilyCount = 8;
		protected List<Sequence> moveAnimationsQueue = new List<Sequence> (10);
		protected List<BoardChannel.MoveCardsFromPileToPileWithAnimation> moveAnimationsQueueEvents = new List<BoardChannel.MoveCardsFromPileToPileWithAnimation>(10);

		public bool dealWasDone = false;
		int countTableaus = 7;

		public BoardState boardState;

		public List<CardPileModel> allPiles = new List<CardPileModel>();

		// Animation speeds (times)
		protected Dictionary<string, float> cardAnimationDuration = new Dictionary<string, float>{
			{ "player_deck_reset", 0.4f},
			{ "player_magic", 0.7f},
			{ "player_draw", 0.3f},
			{ "player_foundation", 0.6f},
			{ "player_default", 0.3f},
		};

		public int powerupBlockers = 0;

		public byte faceUpPileCardsAtDeal = 1;

		private List<Card> atMoveCards;

		/*
		 * Pile Models TABLEAU (see the TABLEAUS properties further of in the Class)
		 * 
		 * When you add a Pile Model - see comments in BoardView.cs
		 * 
		 * There are some parts in the code that are hardcoded to assume that there are 7 Tableau Piles.
		 * debug search for '7'
		 */

		/**
		 * SolitaireBoardModel CONSTRUCTOR
		 * 
		 * shuffler - possibly a seeded PRNG
		 * shuffleId - if a shuffler wasn't given, needed to seed the new shuffler created
		 */
		public SolitaireBoardModel(int shuffleId = 1, Player player=null, Shuffler<Card> shuffler = null, ICardRules cardRules=null, int movingPileCount = 8)
		{
			this.player = player;
			this.cardRules = cardRules;
			if (this.cardRules == null) {
				this.cardRules = new CardRulesKlondike (false);
			}
			if (this.player != null) {
				this.myBus.SetNameForDebug("Board " + this.player.ToString());
			}

			this.shuffleId = shuffleId; // - maybe used in the future when we want to start a new board?  Or reconstruct one?
			cardModelToPileModel = new Dictionary<Card, CardPileModel>(52);

			deckModel = new Deck<Card>(); // A basic deck of 52 named cards
			deckModel.Init();

			pileDraw = new CardPileModel(CardPileType.Deck_Draw);
			pileDiscard = new DeckDiscardPileModel();
			pileFoundations = new Dictionary<CardSuit, FoundationPileModel>(4);
			pilesTableau = new List<CardPileModel>(countTableaus);
			// Values above 255 wrap in this byte cast. At least 2 are needed: pile 0 holds the
			// deck and the first free one is reserved for deck reset.
			pileMovingFamilyCount = (byte)movingPileCount;
			pileMovingFamily = new List<MovingPileModel>(pileMovingFamilyCount);
			for (byte i = 0; i < pileMovingFamilyCount; i++) {
				pileMovingFamily.Add(new MovingPileModel());
			}
				
			// isMyPile checks this list, so any pile a move refers to must be added here.
			allPiles.Add (pileDraw);
			allPiles.Add (pileDiscard);
			allPiles.AddRange (pileMovingFamily.ToArray());

			foreach (CardSuit suit in System.Enum.GetValues(typeof(CardSuit))) {
				var p = new FoundationPileModel(suit);
				pileFoundations.Add (suit, p);
				allPiles.Add (p);
			}

			for (int i = 0; i < countTableaus; i++) {
				CardPileModel p = new CardPileModel(CardPileType.Pile);
				pilesTableau.Add (p);
				p.pileBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>> (this, AtPileHighlightChanged);
				allPiles.Add (p);
			}

			pileDraw.pileBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>> (this, AtPileHighlightChanged);
			pileDiscard.pileBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>> (this, AtPileHighlightChanged);

			if (shuffler == null) {
				shuffler = new Shuffler<Card>();
			}
			this.shuffler = shuffler;
			// Shuffles the deck's list in place with shuffleId as the seed; the same seed and
			// shuffler give the same deal.
			this.shuffler.ShuffleList(deckModel.GetItems(), shuffleId);
			// Put the whole deck in the shuffle pile.. This is the shuffle pile that is visible to the user.
			pileMovingFamily[0].AddCards(deckModel.GetItems());
			for (int i = 0; i < pileMovingFamily[0].cards.Count; i++) {
				cardModelToPileModel[pileMovingFamily[0].cards[i]] = pileMovingFamily[0];
				pileMovingFamily[0].cards[i].myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace>>(this, AtCardFaceChanged);
				pileMovingFamily[0].cards[i].myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<CardHighlight>>(this, AtCardHighlightChanged);
			}

			boardState = new BoardState(myBus);

			AddListeners ();

			// This is the first pile we should "right click" with, to send cards to deck (Klondike style).
			deckResetMovingPile = GetFirstFreeMovingPile();
			deckResetMovingPile.SetReserved ("flatDeckReset");
		}

		public Player player { get; private set; }

		public Deck<Card> deckModel { get; private set; }

		public CardPileModel pileDraw { get; private set; }
		public DeckDiscardPileModel pileDiscard { get; private set; }

		public Dictionary<CardSuit, FoundationPileModel> pileFoundations { get; private set; }

		public List<CardPileModel> pilesTableau { get; private set; }
	
		public List<MovingPileModel> pileMovingFamily { get; private set; }

		public bool canDrag {
			get;
			set;
		}

		public bool moveWithAnimations {
			get;
			set;
		}

		public bool shouldHandleNewGameButton {
			get;
			set;
		}

		public int shuffleId {
			get;
			private set;
		}

		public Dictionary<Card, CardPileModel> cardModelToPileModel { get; private set; }

		public MovingPileModel deckResetMovingPile { get; private set; }

		public ICardRules cardRules { get; private set; }


		private void AddListeners()
		{
			myBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
			myBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCardsFromPileToPileWithAnimation);
			myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);

			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}

		private void RemoveListeners()
		{
			myBus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);
		}
	
		public void StartDeal ()
		{
			if (dealer == null) {
				dealer = new DeckDealer();
			}
			// The dealer takes its cards from moving pile 0, where the constructor put the
			// shuffled deck.
			dealer.DealCards(pileDraw, pilesTableau, pileMovingFamily [0], myBus);

			// THEN, turn 1 face up card in each pile
			foreach (CardPileModel pile in pilesTableau) {
				// Turns the last faceUpPileCardsAtDeal cards face up, e.g. 5 cards and 1 turns
				// only index 4; Mathf.Max keeps piles shorter than that count from going below
				// index 0.
				for (int i = pile.cards.Count - 1; i >= Mathf.Max(0, pile.cards.Count - faceUpPileCardsAtDeal); i--) {
					pile.cards [i].TurnFaceUp();
				}

				// Klondike Specific - all at once - set the isInteractable property to all cards in the pile, based on the turned-face-up ones
				cardRules.UpdateCardsInteractableProperty(pile);
			}

			cardRules.UpdateCardsInteractableProperty(pileDiscard);
			cardRules.UpdateCardsInteractableProperty(pileDraw);

			// Set last; several handlers act differently until the deal is marked done.
			this.dealWasDone = true;
		}

		public override string ToString ()
		{
			return "Board for " + (player == null ? "null" : player.ToString());
		}

		/*
		 * This is the authority.
		 * 
		 * To send a card from the draw pile to a tableau pile, the view sends a MoveCardsFromPileToPile command.
		 * When there are two ways to send cards, this is the ONLY part of the code that must handle
		 * moving the cards from one location to the other.
		 * Handle it here and when you receive a board channel event telling you to change something, there is only
		 * one place you need to go to check 
		 * 
		 * Sometimes the view doesn't want to have this method perform the move automatically, when the view is moving
		 * the cards itself, like when the user is animating a move or when the user is dragging cards, or when 
		 * we do a right click automatic send.
		 */
		public void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e)
		{
			if (!isMyPile(e.fromPile)) {
				throw new UnityException("AtMoveCardsFromPileToPile but not (from) my pile " + e.fromPile);
			}

			if (!isMyPile(e.toPile)) {
				throw new UnityException("AtMoveCardsFromPileToPile but not (to) my pile " + e.toPile);
			}

			bool toPileWasMoving = e.toPile.pileType == CardPileType.Moving;
			bool fromPileWasMoving = e.fromPile.pileType == CardPileType.Moving;

			if (e.sentCards.Count == 0) {
				throw new System.Exception ("AtMoveCardsFromPileToPile  e.sentCards.Count == 0" + e.moveCardSource);
			}

			// Only checked after the deal; during the deal every card passes through here without
			// it.
			if (dealWasDone) {
				// Keep the 4 base piles pure - only pross an event for valid cards
				if (pileFoundations [e.sentCards [0].Suit].cards.Count > 0
				    && e.sentCards [0].Value < pileFoundations[e.sentCards [0].Suit].GetLastCard().Value) {
					throw new UnityException ("Moved a card that supposed to be in foundation!!" + e.sentCards [0].ToString () + " by " + e.moveCardSource.ToString () + " from " + e.fromPile.ToString () + " to " + e.toPile.ToString ());
				}
			}

			// Is it a natural move?  Well then if the card was already in transit it is a dragon.
			if (!e.fromAnimation && e.sentCards [0].hasViewInTransit && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC) {
				this.Log ("SBM", new string[]{"ignoring move because " + e.sentCards[0].ToString() + " hasViewInTransit"});
				return;
			}

			// Work on a copy, so removing cards from the pile leaves e.sentCards as sent.
			atMoveCards = new List<Card> (e.sentCards);
			var wasPartOfSequence = false;
			// For a tableau pile, the move takes the cards GetVisibleCardsAfter returns for the
			// first sent card, not only the cards in the event.
			if (!e.fromAnimation && e.fromPile.pileType == CardPileType.Pile && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC) {
				atMoveCards = e.fromPile.GetVisibleCardsAfter (atMoveCards[0]);
				wasPartOfSequence = true;
				if (atMoveCards.Count == 0) {
					throw new System.Exception ("MoveCardsFromPileToPile GetVisibleCardsAfter().Count == 0" + e.moveCardSource + " e.sentCards.Count " + e.sentCards.Count + " " + e.sentCards[0]);
				}
			}

			for (int i = 0; i < atMoveCards.Count; i++) {
				if (atMoveCards [i] == null) {
					throw new UnityException ("AtMoveCardsFromPileToPile try to move a NULL card wtf" + wasPartOfSequence);
				}
				// The card-to-pile map is updated before the pile lists change; AtCardFaceChanged
				// and GetPileForCard read this map.
				cardModelToPileModel [atMoveCards [i]] = e.toPile;
			}

			// Captured before RemoveCards and AddCards change the piles.
			bool movedCardWasFirstVisible = e.MovedCardWasFirstVisible();

			e.fromPile.RemoveCards (atMoveCards);
			e.toPile.AddCards (atMoveCards);

			if (toPileWasMoving) {
				(e.toPile as MovingPileModel).FromPileModel = e.fromPile;
			}

			// If we are starting an animation, it will handle moving the cards itself.
			// Same goes when the game is first being dealt and we will animate the cards without addressing the views.
			if (!e.fromAnimation && dealWasDone) {
				myBus.Publish<BoardChannel.UpdateMoveCardViewsFromPileToPile> (new BoardChannel.UpdateMoveCardViewsFromPileToPile (atMoveCards, e.fromPile, e.toPile, e.moveCardSource));
			}

			BoardChannel.AfterCardsReachedDestination afterEvent = new BoardChannel.AfterCardsReachedDestination (atMoveCards, e.fromPile, e.toPile, this, e.moveCardSource);
			afterEvent.movedCardWasFirstVisible = movedCardWasFirstVisible;

			// After the move is complete and the explicit command is released, we say - "+moveComplete" so other things can happen (power ups track an order of events like that).
			// Don't do this when it's just going into a moving pile.  That is accomplished with the AnimateTo Event.
			if (!e.fromAnimation && !e.isRollback && !toPileWasMoving) {
				myBus.Publish<BoardChannel.AfterCardsReachedDestination> (afterEvent);
			}

			// Show the last card of the from Pile
			if (!e.fromAnimation && !e.isRollback && !fromPileWasMoving && !toPileWasMoving) {
				e.fromPile.TurnFaceUpLastCard ();
			}

			// Notify the rules of the game that a valid move has been completed, so it can recalculate the inputaccess modes of its cards
			if (!e.fromAnimation && dealWasDone) {
				cardRules.UpdateCardsInteractableProperty( e.GetOriginalFrom(), e.moveCardSource );
				cardRules.UpdateCardsInteractableProperty( e.toPile, e.moveCardSource );
			}

			// Failed MOVING PILE - rollback? - hint
			if (e.isRollback && !toPileWasMoving && !e.isShortSwipe) {
				myBus.Publish<BoardChannel.MoveCardFailed> (new BoardChannel.MoveCardFailed (new List<Card> (atMoveCards)));
				if (e.userTargetPile != null) {
					myBus.Publish<BoardChannel.MoveCardFromPileToPileFailed> (new BoardChannel.MoveCardFromPileToPileFailed (e.fromPile, e.userTargetPile));
				}
			}

		}

		public void AtMoveCardsFromPileToPileWithAnimation(BoardChannel.MoveCardsFromPileToPileWithAnimation e) {
			if (e.fromPile == e.toPile) {
				this.Log ("SBM", "Ignore move card with animation becausee.fromPile == e.toPile", e.sentCards[0].ToString(), "to", e.toPile.ToString());
			 	if (e.callback != null) {
					e.callback.Invoke(false);
				 }
				return;
			}

			if (e.obeyTheRules && !cardRules.CanAddCards (e.sentCards, e.toPile, e.fromPile)) {
				this.Log ("SBM-MPA Abandon - cannot add cards to destination (1)", e.sentCards [0].ToString (), "to", e.toPile.ToString ());
				if (e.callback != null) {
					e.callback.Invoke (false);
				}
				return;
			}

			// This replaces the event's own sentCards list, so the callback and later listeners
			// see the full run.
			if (e.fromPile.pileType == CardPileType.Pile && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC) {
				e.sentCards = e.fromPile.GetVisibleCardsAfter (e.sentCards[0]);
			}

			foreach (var c in e.sentCards) {
				if (c == null) {
					throw new System.Exception ("ExecuteCardAnimation but card is null");
				}
				// Every event carries a meta cards list of possibly multiple cards - no way to know in which sequence some listeners will respond.
				if (c.hasViewInTransit && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC) {
					this.Log ("SBM-MPA", "Abandon - one of the cards is already in move", c.ToString ());
					if (e.callback != null) {
						e.callback.Invoke (false);
					}
					return;
				}
			}

			// A caller-given reserved moving pile must be empty and is not released when the
			// animation ends; a pile taken from the free list is reserved under a "move_" label
			// and released on completion.
			if (e.useReservedMovingPile == null) {
				MovingPileModel mpile = GetFirstFreeMovingPile ();

				// When no more empty moving piles available - abandon the animation
				if (mpile == null) {
					this.Log ("SBM", "Ignore move card with animation becausee no available moving pile");
					if (e.callback != null) {
						e.callback.Invoke (false);
					}
					return;
				}

				mpile.SetReserved ("move_" + e.sentCards [0].ToString ());
				moveAnimationsQueue.Add (ActuallyMoveTheCardsAndViews (e, mpile));
			} else {

				if (e.useReservedMovingPile.cards.Count > 0) {
					this.Log ("SBM", "Ignore move card with animation becausee useReservedMovingPile has cards in it !!" + e.useReservedMovingPile.ToString ());
					if (e.callback != null) {
						e.callback.Invoke (false);
					}
					return;
				}

				moveAnimationsQueue.Add (ActuallyMoveTheCardsAndViews (e, e.useReservedMovingPile, true));
			}
				

		}
			
		protected Sequence ActuallyMoveTheCardsAndViews(BoardChannel.MoveCardsFromPileToPileWithAnimation e, MovingPileModel mpile, bool isReservedMPile=false) {

			if (e.sentCards.Count == 0) {
				Debug.LogError ("e.sentCards received emtpy (report from ActuallyMoveTheCardsAndViews)");
			}
			var movedCardWasFirstVisible = e.MovedCardWasFirstVisible();

			float duration = GetAnimationDurationCard (e);
			// Slow down while another foundation animation is running and the draw or discard pile
			// still holds cards, e.g. a foundation move takes 0.6 * 1.6 = 0.96 s and a draw 0.3 *
			// 1.6 = 0.48 s.
			if (IsAnyCardMovingNowToFoundation ()) {
				if (pileDraw.cards.Count > 0 || pileDiscard.cards.Count > 0) {
					duration *= 1.6f;
				}
			}

			// Added before the start event so IsAnyCardMovingNowToDiscard and
			// IsAnyCardMovingNowToFoundation see this move for its whole duration; OnComplete
			// removes it.
			moveAnimationsQueueEvents.Add (e);
			BoardChannel.MoveCardsFromPileToPileStart startEvent = new BoardChannel.MoveCardsFromPileToPileStart(e.sentCards, e.fromPile, e.toPile, e.moveCardSource, e.isRollback, duration);
			myBus.Publish<BoardChannel.MoveCardsFromPileToPileStart> (startEvent);

			foreach (Card c in e.sentCards) {
				// Set before MoveCardsFromPileToPile is published below; AtMoveCardsFromPileToPile
				// ignores in-transit cards unless the event is fromAnimation or MAGIC, and other
				// callers read this flag to refuse a second move of the same cards until
				// OnComplete clears it.
				c.hasViewInTransit = true;
			}

			// Do it now and not after the animation - otherwise we could have dealt 2 cards with the same animation thread.
			if (e.fromPile.pileType == CardPileType.Deck_Draw) {
				cardRules.UpdateCardsInteractableProperty (e.GetOriginalFrom());
			}

			if (e.toPile.pileType == CardPileType.Foundation) {
				myBus.Publish<BoardChannel.SendToFoundationAnimationStarted>(new BoardChannel.SendToFoundationAnimationStarted());
			}

			// MoveValidity will tell the listening views to disable active pile views and card views.
			myBus.Publish<BoardChannel.MoveCardsFromPileToPile> (new BoardChannel.MoveCardsFromPileToPile (e.sentCards, e.fromPile, e.toPile, e.moveCardSource, false, true, false));

			if (e.sentCards.Count == 0) {
				Debug.LogError ("e.sentCards was assaulted and emptied in MoveCardsFromPileToPile (report from ActuallyMoveTheCardsAndViews)");
			}

			// MAGIC moves skip this first AnimateTo and only get the one toward the destination
			// below.
			if (e.moveCardSource != BoardChannel.MoveCardSource.MAGIC) {
				myBus.Publish<BoardChannel.MovingPileAnimateTo> (new BoardChannel.MovingPileAnimateTo(mpile, e.sentCards[0], 0));
			}

			mpile.FromPileModel = e.fromPile;
			myBus.Publish<BoardChannel.UpdateMoveCardViewsFromPileToPile>(new BoardChannel.UpdateMoveCardViewsFromPileToPile(e.sentCards, e.fromPile, mpile, e.moveCardSource));
			myBus.Publish<BoardChannel.MovingPileAnimateTo> (new BoardChannel.MovingPileAnimateTo(mpile, e.toPile, duration));

			Sequence s = DOTween.Sequence ();
			s.AppendInterval (duration);

			// Read before the animation; the completion step compares it with the pile's last card
			// at that time.
			Card fromPileLastCardBefore = e.fromPile.GetLastCard ();// see below for when it's done

			// Order on completion: views move from the moving pile to the destination, the
			// callback runs, the transit flags clear, the queue entries go, and a non-reserved
			// moving pile is released before the flip, the interactable update and
			// AfterCardsReachedDestination.
			s.OnComplete (delegate {

				myBus.Publish<BoardChannel.UpdateMoveCardViewsFromPileToPile>(new BoardChannel.UpdateMoveCardViewsFromPileToPile(e.sentCards, mpile, e.toPile, e.moveCardSource));
				if (e.callback != null) {
					e.callback.Invoke(true);
				}
				foreach(Card c in e.sentCards) {
					c.hasViewInTransit = false;
				}

				moveAnimationsQueueEvents.Remove(e);
				moveAnimationsQueue.Remove(s);

				if (!isReservedMPile) {
					mpile.SetReserved(null);
				}

				Card fromPileLastCardNow = e.fromPile.GetLastCard ();
				// Flip the from pile's last card only if it is still the card captured before the
				// animation; if another move changed that pile meanwhile, nothing is flipped here.
				if (e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && fromPileLastCardNow == fromPileLastCardBefore) {
					e.fromPile.TurnFaceUpLastCard (true); // Klondike specific
				}

				// CASE 3 - (actual card move complete) - notify of the requested actual move complete
				if (dealWasDone) {
					cardRules.UpdateCardsInteractableProperty (e.GetOriginalFrom (), e.moveCardSource);
					cardRules.UpdateCardsInteractableProperty (e.toPile, e.moveCardSource);
				}

				BoardChannel.AfterCardsReachedDestination afterEvent = new BoardChannel.AfterCardsReachedDestination(e.sentCards, e.fromPile, e.toPile, this, e.moveCardSource);
				afterEvent.movedCardWasFirstVisible = movedCardWasFirstVisible;
				myBus.Publish<BoardChannel.AfterCardsReachedDestination> (afterEvent);

				if (e.toPile.pileType == CardPileType.Foundation) {
					myBus.Publish<BoardChannel.SendToFoundationAnimationFinished>(new BoardChannel.SendToFoundationAnimationFinished());
				}
			});
			return s;
		}

		public bool IsAnyCardMovingNowToDiscard() {
			foreach (var event2 in moveAnimationsQueueEvents) {
				if (event2.toPile.pileType == CardPileType.Deck_Discard) {
					return true;
				}
			}
			return false;
		}

		public bool IsAnyCardMovingNowToFoundation() {
			foreach (var event2 in moveAnimationsQueueEvents) {
				if (event2.toPile.pileType == CardPileType.Foundation) {
					return true;
				}
			}
			return false;
		}

		/*
		 * moveAnimationsQueueEvents can be read from the the views to check if a certain type of pile is paricipating in a move animation.
		 * Possible use is to "yellow pulse" that pile.
		 * 
		 * The respecting move animation queue event is removed when the animation is complete.
		 */
		private void  StopCardAnimationQueue() {
			// Walk backwards and re-check the bound on each step: Kill(true) completes the
			// sequence, so its OnComplete runs and removes that sequence from moveAnimationsQueue,
			// which can shrink the list while this loop runs.
			for (int i = moveAnimationsQueue.Count - 1; i >= 0; i--) {
				if (i < moveAnimationsQueue.Count) {
					moveAnimationsQueue [i].Kill (true);
				}
			}
			moveAnimationsQueue.Clear ();
			moveAnimationsQueueEvents.Clear();
		}

		private float GetAnimationDurationCard(BoardChannel.MoveCardsFromPileToPileWithAnimation e ) {
			// Checks run in this order, so a MAGIC move to a foundation takes 0.7 s, not 0.6 s,
			// and a player's move into the draw pile takes 0.4 s whatever its source.
			if (e.moveCardSource == BoardChannel.MoveCardSource.PLAYER_INPUT && e.toPile.pileType == CardPileType.Deck_Draw) {
				return cardAnimationDuration["player_deck_reset"];
			}

			if (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC) {
				return cardAnimationDuration["player_magic"];
			}

			if (e.fromPile.pileType == CardPileType.Deck_Draw) {
				return cardAnimationDuration["player_draw"];
			}

			if (e.toPile.pileType == CardPileType.Foundation) {
				return cardAnimationDuration["player_foundation"];
			}

			return cardAnimationDuration["player_default"];
		}

		public bool IsBoardBusyWithAnimation() {
			return (moveAnimationsQueue != null ? moveAnimationsQueue.Count > 0 : false);
		}

		/**
		 * Instead of manually telling all the tableau piles in one place to update what's face up and what's face down...
		 * Instead when a card flips over - check the tableau to see if it's a new card that was not face down before.
		 *
		 * And as always, this is here instead of done client-side, so that if it cascades and ends up putting something face-up, it's an instigation
		 */
		public void AtCardFaceChanged(Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace> e) {
			// Flips during the deal are ignored; StartDeal updates the interactable state itself
			// once the deal is over.
			if (!dealWasDone) {
				return;
			}

			// Every card is mapped in the constructor, so this lookup only fails for a sender card
			// that is not in the map.
			cardRules.UpdateCardsInteractableProperty (cardModelToPileModel [e.sender as Card]);
			myBus.Publish<BoardChannel.AfterCardTurnFace>(new BoardChannel.AfterCardTurnFace(e.sender as Card, cardModelToPileModel[e.sender as Card], this));

			CheckBlockedCards ();
		}

		public void AtCardHighlightChanged(Jalbelio.Events.PrivateChannel.PropertyUpdate<CardHighlight> e) {
			Card c = e.sender as Card;
			myBus.Publish<BoardChannel.AfterCardHighlightChanged>(new BoardChannel.AfterCardHighlightChanged(c, this));
		}

		public void AtPileHighlightChanged(Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight> e) {
			var p = e.sender as CardPileModel;
			myBus.Publish<BoardChannel.AfterPileHighlightChanged>(new BoardChannel.AfterPileHighlightChanged(p, this));
		}
			
		private void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e) {
			Logger.Info ("UserFinishedGame with 4k");
			endGameManagerBus.Publish<BoardChannel.UserFinishedGame>(new BoardChannel.UserFinishedGame(player, true, false));
		}

		public void AtPauseGame(GameChannel.PauseGame e) {
		}

		public void AtResumeGame(GameChannel.ResumeGame e) {
		}

		protected void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
			StopCardAnimationQueue ();
		}

		public void AtStopGame(GameChannel.StopGame e)
		{
			StopCardAnimationQueue ();
			RemoveListeners();
		}

		// Convenience methods
		public bool isMyCard(Card card) {
			// Throws rather than returning false when no card is mapped.
			if (cardModelToPileModel == null || cardModelToPileModel.Count == 0) {
				throw new UnityException ("isMyCard called but cardModelToPileModel is empty (before start or after end)");
			}
			return cardModelToPileModel.ContainsKey (card);
		}

		public bool isMyPile(CardPileModel pile) {
			return allPiles.Contains (pile);
		}

		/// <summary>
		/// With obeyReservedStatus false, an empty but reserved pile can be returned too; null
		/// means none is empty.
		/// </summary>
		public MovingPileModel GetFirstFreeMovingPile(bool obeyReservedStatus = true) {
			foreach (var mpile in pileMovingFamily) {
				if (!mpile.HasCards()) {
					if (!obeyReservedStatus || (obeyReservedStatus && !mpile.IsReserved ())) {
						return mpile;
					}
				}
			}
			return null;
		}

		public Card GetCardBySuitAndValue(CardSuit suit, CardValue value) {
			foreach (Card c in cardModelToPileModel.Keys) {
				if (c.Suit == suit && c.Value == value) {
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// No reset while a card is animating into the discard pile, while the draw pile still has
		/// cards (unless checkDrawPile is false), or when the discard pile is empty.
		/// </summary>
		public bool CanDoDeckReset(bool checkDrawPile = true) {
			if (IsAnyCardMovingNowToDiscard()) {
				return false;
			}
			if (checkDrawPile && pileDraw.cards.Count > 0) {
				return false;
			}
			if (pileDiscard.GetCardsList().Count <= 0) {
				return false;
			}
			return true;
		}

		public CardPileModel GetPileForCard(Card c) {
			if (cardModelToPileModel.ContainsKey (c)) {
				return cardModelToPileModel [c];
			}

			return null;
		}

		public CardPileModel GetTableauPileForCard(Card c) {
			foreach (var p in pilesTableau) {
				if (p.cards.Contains (c)) {
					return p;
				}
			}
			return null;
		}

		protected void CheckBlockedCards() {
			foreach (var pile in pilesTableau) {
				if (pile.GetBlockedCardsCount () != 0) {
					myBus.Publish<BoardChannel.CheckFaceDownCards>(new BoardChannel.CheckFaceDownCards(true));
					return;
				}
			}
			myBus.Publish<BoardChannel.CheckFaceDownCards>(new BoardChannel.CheckFaceDownCards(false));
		}

		bool debugIsFillingFoundations = false;
		bool autoWinRunning = false;
		/// <summary>
		/// Only one fill runs at a time; an AutoWin event sets autoWinRunning, which stops the
		/// coroutine at its next check.
		/// </summary>
		public void FillFoundations() {
			if (!debugIsFillingFoundations) {
				myBus.AddListener<BoardChannel.AutoWin>(this, (e) => {
					autoWinRunning = true;
				});
				mono.StartCoroutine (FillFoundationsCoroutine ());
			}
		}

		IEnumerator FillFoundationsCoroutine() {
			
			debugIsFillingFoundations = true;

			foreach (KeyValuePair<CardSuit, FoundationPileModel> kv in pileFoundations) {

				// -1 stands for an empty foundation, so the loop starts at value 0; a top card of
				// value 4 starts it at 5. This assumes CardValue values run from 0 to count - 1.
				int cardValueInt = -1;
				if (kv.Value.GetLastCard () != null) {
					CardValue value = kv.Value.GetLastCard ().Value;
					cardValueInt = (int)value;
				}

				int cardValueCount = System.Enum.GetValues (typeof(CardValue)).Length;
				for (int i = cardValueInt+1; i < cardValueCount; i++) {
					if (autoWinRunning) {
						yield break;
					}
					Card c = GetCardBySuitAndValue (kv.Key, (CardValue)i);
					if (c != null) {

						// The local player gets the animated path and waits its duration; others
						// move at once and wait the MAGIC duration.
						if (player.isLocalPlayer) {
							// Enter the pipeline of the views
							BoardChannel.MoveCardsFromPileToPileWithAnimation e = new BoardChannel.MoveCardsFromPileToPileWithAnimation (c, cardModelToPileModel [c], pileFoundations [kv.Key], BoardChannel.MoveCardSource.MAGIC);
							AtMoveCardsFromPileToPileWithAnimation (e);

							if (autoWinRunning) {
								yield break;
							}
							yield return new WaitForSeconds (GetAnimationDurationCard (e));
						} else {
							BoardChannel.MoveCardsFromPileToPile aiNoAnimation = new BoardChannel.MoveCardsFromPileToPile (c, cardModelToPileModel [c], pileFoundations [kv.Key], BoardChannel.MoveCardSource.MAGIC, false, false);
							AtMoveCardsFromPileToPile (aiNoAnimation);

							if (autoWinRunning) {
								yield break;
							}
							yield return new WaitForSeconds (cardAnimationDuration["player_magic"]);
						}
					}
				}
			}
			myBus.RemoveAllListeners<BoardChannel.AutoWin> (this);
			debugIsFillingFoundations = false;
			autoWinRunning = false;
		}


	}
}
