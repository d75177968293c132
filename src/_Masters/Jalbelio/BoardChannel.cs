/*
 * Defines the event types for the board channel of a solitaire game. Each nested class derives
 * from BoardChannel, and through it from GameEvent, and is a plain data carrier whose constructor
 * copies its arguments into properties or fields. The events cover card and pile moves, drag and
 * touch input, highlights, hints, undo, the magic power-up, scores, end-of-game timers and a few
 * UI notices. The only logic is in two GetOriginalFrom helpers, MovedCardWasFirstVisible,
 * GetLastCard and isPositive. Completion callbacks share the AtFinish delegate, which reports a
 * success flag.
 */
using AlraVex;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.VersusSolitaire;
using Jalbelio.Timers;
using UnityEngine;

/// <summary>
/// Base of every nested event. Each event inherits channelName, so it carries the same channel
/// string as well as its own functionName where it declares one.
/// </summary>
public class BoardChannel : GameEvent
{
	public string channelName = "BoardChannel";

	/// <summary>
	/// Describes a move of one or more cards from fromPile to toPile. The three flags default to
	/// false, and only the eight-argument constructor sets userTargetPile, which stays null
	/// otherwise.
	/// </summary>
	public class MoveCardsFromPileToPile : BoardChannel
	{
		/// <summary>
		/// Subclasses below declare their own functionName, which hides this field rather than
		/// overriding it. A handler that holds the event through a MoveCardsFromPileToPile
		/// reference reads this string, not the subclass's.
		/// </summary>
		public string functionName = "MoveCardsFromPileToPile";

		public MoveCardsFromPileToPile(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false)
		{
			// Wraps the single card in a new list, so sentCards is a list for both constructors
			// and code such as MovedCardWasFirstVisible can index sentCards[0] the same way.
			this.sentCards = new List<Card>();
			this.sentCards.Add(sentCard);
			this.fromPile = fromPile;
			this.toPile = toPile;
			this.moveCardSource = moveCardSource;
			this.isRollback = isRollback;
			this.fromAnimation = fromAnimation;
			this.isShortSwipe = isShortSwipe;
		}

		public MoveCardsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false)
		{
			// Stores the caller's list itself, not a copy, so adding or removing cards in that
			// list afterwards changes what the event reports.
			this.sentCards = sentCards;
			this.fromPile = fromPile;
			this.toPile = toPile;
			this.moveCardSource = moveCardSource;
			this.isRollback = isRollback;
			this.fromAnimation = fromAnimation;
			this.isShortSwipe = isShortSwipe;
		} 

		/// <summary>
		/// Same as the list constructor but with no default values and an extra userTargetPile, so
		/// all eight arguments must be given.
		/// </summary>
		public MoveCardsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource
			, bool isRollback, bool fromAnimation, bool isShortSwipe, CardPileModel userTargetPile)
		{
			this.sentCards = sentCards;
			this.fromPile = fromPile;
			this.toPile = toPile;
			this.moveCardSource = moveCardSource;
			this.isRollback = isRollback;
			this.fromAnimation = fromAnimation;
			this.isShortSwipe = isShortSwipe;
			this.userTargetPile = userTargetPile;
		}

		public List<Card> sentCards{get; set;}
		public CardPileModel fromPile{get; set;}
		public CardPileModel toPile{get; set;}
		public CardPileModel userTargetPile{get; set;}
		public MoveCardSource moveCardSource{get; set;}
		public bool isRollback{get; set;}
		public bool fromAnimation{get; set;}
		public bool isShortSwipe{get; set;}

		public override string ToString()
		{
			string response = "MoveCard " + sentCards.ToString() + " from " + fromPile.ToString() + " to " + toPile.ToString() + " source " + moveCardSource.ToString();
			return response;
		}

		/// <summary>
		/// Looks past a temporary moving pile. If fromPile is a Moving pile that has a
		/// FromPileModel, that pile is returned; in every other case, including a moving pile whose
		/// FromPileModel is null, fromPile itself is returned. The cast relies on a pile typed
		/// Moving being a MovingPileModel.
		/// </summary>
		public CardPileModel GetOriginalFrom()
		{
			if (fromPile.pileType == CardPileType.Moving)
			{
				MovingPileModel mvmPile = (MovingPileModel)fromPile;
				
				if (mvmPile.FromPileModel != null)
				{
					return mvmPile.FromPileModel;
				}
			}

			return fromPile;
		}

		/// <summary>
		/// True when the pile the cards originally came from has no first visible card, or when
		/// that card is sentCards[0]. A null first card returns true before sentCards is indexed.
		/// Otherwise an empty sentCards throws when indexed.
		/// </summary>
		public bool MovedCardWasFirstVisible()
		{
			Card firstVisibleCardBeforeMove = GetOriginalFrom().GetFirstVisibleCard();

			return firstVisibleCardBeforeMove == null || firstVisibleCardBeforeMove == sentCards[0];
		}
	}

	/// <summary>
	/// A move event with all three flags forced to false and no userTargetPile; it adds only its
	/// own functionName.
	/// </summary>
	public class UpdateMoveCardViewsFromPileToPile : MoveCardsFromPileToPile
	{
		public string functionName = "UpdateMoveCardViewsFromPileToPile";

		public UpdateMoveCardViewsFromPileToPile(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource) : 
			base(sentCard, fromPile, toPile, moveCardSource, false, false, false)
		{
		}

		public UpdateMoveCardViewsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource) : 
			base(sentCards, fromPile, toPile, moveCardSource, false, false, false)
		{
			
		}
	}

	/// <summary>
	/// A move event that also says whether game rules apply (obeyTheRules, default true), with an
	/// optional reserved moving pile and an optional AtFinish callback. Here isRollback,
	/// fromAnimation and isShortSwipe are always false.
	/// </summary>
	public class MoveCardsFromPileToPileWithAnimation : MoveCardsFromPileToPile
	{
		public string functionName = "MoveCardsFromPileToPileWithAnimation";
		public bool obeyTheRules { get; private set; }
		/// <summary>
		/// No constructor sets this field, so it stays null unless it is assigned after the event
		/// is built.
		/// </summary>
		public MovingPileModel useReservedMovingPile;
		/// <summary>
		/// Null when one of the two constructors without a callback parameter is used.
		/// </summary>
		public AtFinish callback { get; private set; }

		public MoveCardsFromPileToPileWithAnimation(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool obeyTheRules = true) : 
			base(sentCard, fromPile, toPile, moveCardSource, false, false, false)
		{
			this.obeyTheRules = obeyTheRules;
			this.moveCardSource = moveCardSource;
		}

		public MoveCardsFromPileToPileWithAnimation(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool obeyTheRules = true) : 
			base(sentCards, fromPile, toPile, moveCardSource, false, false, false)
		{
			this.obeyTheRules = obeyTheRules;
			this.moveCardSource = moveCardSource;
		}

		public MoveCardsFromPileToPileWithAnimation(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, AtFinish callback, bool obeyTheRules = true) : 
			base(sentCard, fromPile, toPile, moveCardSource, false, false, false)
		{
			this.obeyTheRules = obeyTheRules;
			this.moveCardSource = moveCardSource;
			this.callback = callback;
		}

		public MoveCardsFromPileToPileWithAnimation(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, AtFinish callback, bool obeyTheRules = true) : 
			base(sentCards, fromPile, toPile, moveCardSource, false, false, false)
		{
			this.obeyTheRules = obeyTheRules;
			this.moveCardSource = moveCardSource;
			this.callback = callback;
		}
	}

	/// <summary>
	/// Asks for a moving pile to animate over animationTime toward a target given in one of two
	/// forms. Each constructor sets exactly one of toNextCardInPileModel and targetCardModel and
	/// leaves the other null.
	/// </summary>
	public class MovingPileAnimateTo : BoardChannel
	{
		public MovingPileAnimateTo (CardPileModel movingPileModel, CardPileModel toNextCardInPileModel, float animationTime)
		{
			this.movingPileModel = movingPileModel;
			this.toNextCardInPileModel = toNextCardInPileModel;
			this.animationTime = animationTime;
		}
		
		public MovingPileAnimateTo (CardPileModel movingPileModel, Card targetCard, float animationTime)
		{
			this.movingPileModel = movingPileModel;
			this.animationTime = animationTime;
			this.targetCardModel = targetCard;
		}
		
		public CardPileModel movingPileModel {get;private set;}
		public CardPileModel toNextCardInPileModel {get;private set;}
		public Card targetCardModel {get;private set;}
		public float animationTime {get;private set;}
		
		public override string ToString ()
		{
			return string.Format ("[MovingPileAnimateTo: movingPileModel={0}, toNextCardInPileModel={1}, targetCardModel={2}, animationTime={3}]", movingPileModel, toNextCardInPileModel, targetCardModel, animationTime);
		}
	}

	/// <summary>
	/// Carries the view of the pile the drag started from together with the view of the moving
	/// pile.
	/// </summary>
	public class MovingPileStartDrag : BoardChannel
	{
		public CardPileViewModel sourcePileView;
		public CardPileViewModel movingPileView;
		public string functionName = "MovingPileStartDrag";

		public MovingPileStartDrag (CardPileViewModel sourcePileView, CardPileViewModel movingPileView)
		{
			this.sourcePileView = sourcePileView;
			this.movingPileView = movingPileView;
		}
	}

	/// <summary>
	/// Carries only the pointer data of a drag update.
	/// </summary>
	public class MovingPileDrag : BoardChannel
	{
		public MHEventData e;
		public string functionName = "MovingPileDrag";

		public MovingPileDrag (MHEventData e)
		{
			this.e = e;
		}
	}

	public class MovingPileEndDrag : BoardChannel
	{
		/// <summary>
		/// Starts false and no constructor sets it, so any true value comes from code that writes
		/// this public field after the event is built.
		/// </summary>
		public bool destinationWasValidAndMoveWasMade;

		public MovingPileEndDrag (MHEventData e, CardViewModel cardViewModel, bool isShortSwipe = false)
		{
			this.e = e;
			this.cardViewModel = cardViewModel;
			this.isShortSwipe = isShortSwipe;
		}

		public MHEventData e {get; private set;}
		public CardViewModel cardViewModel {get; private set;}
		/// <summary>
		/// Unlike its sibling properties, this has a protected setter, so a subclass can change it;
		/// the constructor argument defaults to false.
		/// </summary>
		public bool isShortSwipe {get; protected set;}
	}
	
	/// <summary>
	/// Reports a touch on a card view. isStartDrag tells whether the touch begins a drag, and
	/// pointerData and the AtFinish callback are passed along unchanged.
	/// </summary>
	public class TouchCard : BoardChannel
	{
		public TouchCard(CardViewModel touchedCard, AtFinish callback, bool isStartDrag, MHEventData pointerData)
		{
			this.touchedCard = touchedCard;
			this.callback = callback;
			this.isStartDrag = isStartDrag;
			this.pointerData = pointerData;
		}

		public bool isStartDrag {get; private set;}
		public CardViewModel touchedCard {get; private set;}
		public AtFinish callback {get; private set;}
		public MHEventData pointerData {get; private set;}
	}

	/// <summary>
	/// TouchCardDiscarded, TouchCardSucceded and TouchCardFailed each carry only the card view
	/// involved, so the outcome is told by which type is raised, not by a field.
	/// </summary>
	public class TouchCardDiscarded : BoardChannel
	{
		public TouchCardDiscarded(CardViewModel touchedCard)
		{
			this.touchedCard = touchedCard;
		}

		public CardViewModel touchedCard {get; private set;}
	}

	public class TouchCardSucceded : BoardChannel
	{
		public TouchCardSucceded(CardViewModel cardViewModel)
		{
			this.cardViewModel = cardViewModel;
		}

		public CardViewModel cardViewModel {get; private set;}
	}
	
	public class TouchCardFailed : BoardChannel
	{
		public TouchCardFailed(CardViewModel cardViewModel)
		{
			this.cardViewModel = cardViewModel;
		}

		public CardViewModel cardViewModel {get; private set;}
	}

	/// <summary>
	/// The four highlight requests below each carry one card view or pile view. Highlight and
	/// dehighlight are separate event types, not one event with a flag.
	/// </summary>
	public class RequestCardHighlight : BoardChannel
	{
		public RequestCardHighlight (CardViewModel cardToHighlight)
		{
			this.cardToHighlight = cardToHighlight;
		}

		public CardViewModel cardToHighlight {get; private set;}
	}

	public class RequestCardDehighlight : BoardChannel
	{
		public string functionName = "RequestCardDehighlight";

		public RequestCardDehighlight (CardViewModel cardToDehighlight)
		{
			this.cardToDehighlight = cardToDehighlight;
		}

		public CardViewModel cardToDehighlight {get; private set;}
	}
	
	public class RequestPileHighlight : BoardChannel
	{
		public string functionName = "RequestPileHighlight";

		public RequestPileHighlight (CardPileViewModel pileToHighlight)
		{
			this.pileToHighlight = pileToHighlight;
		}
		
		public CardPileViewModel pileToHighlight {get; private set;}
	}
	
	public class RequestPileDehighlight : BoardChannel
	{
		public string functionName = "RequestPileDehighlight";

		public RequestPileDehighlight (CardPileViewModel pileToDehighlight)
		{
			this.pileToDehighlight = pileToDehighlight;
		}
		
		public CardPileViewModel pileToDehighlight {get; private set;}
	}

	/// <summary>
	/// forceDeckReset defaults to false, and moveCardSource records which origin asked for the
	/// reset.
	/// </summary>
	public class DeckReset : BoardChannel
	{
		public string functionName = "DeckReset";

		public DeckReset (MoveCardSource moveCardSource, bool forceDeckReset = false)
		{
			this.moveCardSource = moveCardSource;
			this.forceDeckReset = forceDeckReset;
		}

		public MoveCardSource moveCardSource {get; private set;}
		public bool forceDeckReset {get; private set;}
	}

	/// <summary>
	/// This event and the other events below with empty constructors carry no data, so the event
	/// type alone is the message.
	/// </summary>
	public class UndoDeckReset : BoardChannel
	{
		public string functionName = "UndoDeckReset";
		public UndoDeckReset () {}
	}

	public class HintActionEvent : BoardChannel
	{
		public string functionName = "HintActionEvent";
		public HintActionEvent () {}
	}

	public class HintActionEventValid : BoardChannel
	{
		public string functionName = "HintActionEventValid";
		public HintActionEventValid () {}
	}

	public class AutoHintActionEvent : BoardChannel
	{
		public string functionName = "AutoHintActionEvent";
		public AutoHintActionEvent () {}
	}

	public class HintAnimationRequestEvent : BoardChannel
	{
		public string functionName = "HintAnimationRequestEvent";
		public HintPowerUp.Hint hint;
		/// <summary>
		/// Starts true; only the two-argument constructor can turn tracking off.
		/// </summary>
		public bool shouldBeTracked = true;

		public HintAnimationRequestEvent (HintPowerUp.Hint hint)
		{
			this.hint = hint;
		}

		public HintAnimationRequestEvent (HintPowerUp.Hint hint, bool shouldTrack)
		{
			this.hint = hint;
			this.shouldBeTracked = shouldTrack;
		}
	}

	public class HintAnimationCancelled : BoardChannel
	{
		public HintAnimationCancelled () {}
	}

	/// <summary>
	/// HintAnimationFinish and HintAnimationStart hold the same pair, a hint type and the animated
	/// GameObject, and differ only by their type.
	/// </summary>
	public class HintAnimationFinish : BoardChannel
	{
		public HintAnimationFinish (HintPowerUp.HintType type, GameObject animatedObject)
		{
			this.type = type;
			this.animatedObject = animatedObject;
		}
		public HintPowerUp.HintType type {get; private set;}
		public GameObject animatedObject {get; private set;}
	}

	public class HintAnimationStart : BoardChannel
	{
		public HintAnimationStart (HintPowerUp.HintType type, GameObject animatedObject)
		{
			this.type = type;
			this.animatedObject = animatedObject;
		}
		public HintPowerUp.HintType type {get; private set;}
		public GameObject animatedObject {get; private set;}
	}

	public class HintStateEvent : BoardChannel
	{
		public string functionName = "HintStateEvent";
		public HintPowerUp.HintState state;

		public HintStateEvent (HintPowerUp.HintState state)
		{
			this.state = state;
		}
	}
	
	/// <summary>
	/// payIfLimited defaults to true, so an undo request built without an argument has the flag
	/// set.
	/// </summary>
	public class UndoActionEvent : BoardChannel
	{
		public string functionName = "UndoActionEvent";
		public UndoActionEvent (bool payIfLimited = true)
		{
			this.payIfLimited = payIfLimited;
		}

		public bool payIfLimited {get; private set;}
	}

	public class UndoActionEventValid : BoardChannel
	{
		public string functionName = "UndoActionEventValid";
		public UndoActionEventValid () {}
	}

	public class UndoButtonChangeState : BoardChannel
	{
		public bool shouldBeActive;
		public string functionName = "UndoButtonChangeState";

		public UndoButtonChangeState (bool active)
		{
			shouldBeActive = active;
		}
	}
	
	/// <summary>
	/// AfterCardTurnFace, AfterCardHighlightChanged and AfterPileHighlightChanged each pair the
	/// changed card or pile with a SolitaireBoardModel.
	/// </summary>
	public class AfterCardTurnFace : BoardChannel
	{
		public string functionName = "AfterCardTurnFace";

		public AfterCardTurnFace (Card card, CardPileModel pile, SolitaireBoardModel board)
		{
			this.card = card;
			this.pile = pile;
			this.board = board;
		}

		public Card card {get; private set;}
		public CardPileModel pile {get; private set;}
		public SolitaireBoardModel board {get; private set;}
	}

	public class AfterCardHighlightChanged : BoardChannel
	{
		public string functionName = "AfterCardHighlightChanged";

		public AfterCardHighlightChanged (Card card, SolitaireBoardModel board)
		{
			this.card = card;
			this.board = board;
		}

		public Card card {get; private set;}
		public SolitaireBoardModel board {get; private set;}
	}

	public class AfterPileHighlightChanged : BoardChannel
	{
		public string functionName = "AfterPileHighlightChanged";

		public AfterPileHighlightChanged (CardPileModel pile, SolitaireBoardModel board)
		{
			this.pile = pile;
			this.board = board;
		}
		
		public CardPileModel pile {get; private set;}
		public SolitaireBoardModel board {get; private set;}
	}
	
	public class AtCardSendFirst : BoardChannel
	{
		public AtCardSendFirst (Card card)
		{
			this.card = card;
		}
		
		public Card card {get; private set;}
	}

	/// <summary>
	/// Carries the moved cards, both piles, the board and the move source. The constructor leaves
	/// the public field movedCardWasFirstVisible at false.
	/// </summary>
	public class AfterCardsReachedDestination : BoardChannel
	{
		public string functionName = "AfterCardsReachedDestination";
		public bool movedCardWasFirstVisible;

		public AfterCardsReachedDestination (List<Card> cards, CardPileModel pileFrom, CardPileModel pileTo, SolitaireBoardModel board, MoveCardSource moveCardSource)
		{
			this.cards = cards;
			this.pileFrom = pileFrom;
			this.pileTo = pileTo;
			this.board = board;
			this.moveCardSource = moveCardSource;
		}

		public List<Card> cards {get; private set;}
		public CardPileModel pileFrom {get; private set;}
		public CardPileModel pileTo {get; private set;}
		public SolitaireBoardModel board {get; private set;}
		public MoveCardSource moveCardSource {get; private set;}

		/// <summary>
		/// For a moving pile this returns its FromPileModel as it is, null included, while
		/// MoveCardsFromPileToPile.GetOriginalFrom falls back to the moving pile itself. Any other
		/// pile is returned unchanged.
		/// </summary>
		public CardPileModel GetOriginalFrom()
		{
			if (pileFrom.pileType == CardPileType.Moving)
			{
				MovingPileModel mvmPile = (MovingPileModel)pileFrom;

				return mvmPile.FromPileModel;
			}

			return pileFrom;
		}

		/// <summary>
		/// Returns the card at the end of the list, for example the third card of three. An empty
		/// list throws ArgumentOutOfRangeException because the index becomes -1.
		/// </summary>
		public Card GetLastCard()
		{
			return cards[cards.Count - 1];
		}
	}

	/// <summary>
	/// The parameterless constructor leaves callback null.
	/// </summary>
	public class MagicActionEvent : BoardChannel
	{
		public string functionName = "MagicActionEvent";
		public MagicActionEvent () {}
		public MagicActionEvent (AtFinish finishCallback)
		{
			callback = finishCallback;
		}
		public AtFinish callback {get; private set;}
	}

	/// <summary>
	/// probabilityToUseMagic is stored exactly as given; no range is checked here.
	/// </summary>
	public class MagicAtChanceActionEvent : BoardChannel
	{
		public int probabilityToUseMagic;
		public MagicAtChanceActionEvent (int probability)
		{
			probabilityToUseMagic = probability;
		}
	}

	public class AnimateMagicButton : BoardChannel
	{
		public AnimateMagicButton () {}
	}

	public class AnimateBeingBehind : BoardChannel
	{
		public bool shouldAnimate;
		/// <summary>
		/// animate defaults to true, so the parameterless form asks for the animation.
		/// </summary>
		public AnimateBeingBehind (bool animate = true)
		{
			shouldAnimate = animate;
		}
	}

	/// <summary>
	/// Completion signature shared by every event here that carries a callback; it reports a
	/// success flag.
	/// </summary>
	public delegate void AtFinish(bool success);

	/// <summary>
	/// Names a card, its origin pile and a suit. MoveCardWithMagic reuses these three fields and
	/// adds an AtFinish callback.
	/// </summary>
	public class WhichCardWillMoveWithMagic : BoardChannel
	{
		public Card cardToMoveWithMagic;
		public CardPileModel fromPile;
		public CardSuit cardsuit;
		
		public WhichCardWillMoveWithMagic (Card card, CardPileModel origin, CardSuit suit)
		{
			cardToMoveWithMagic = card;
			fromPile = origin;
			cardsuit = suit;
		}
	}

	public class MoveCardWithMagic : WhichCardWillMoveWithMagic
	{
		public AtFinish callback;
		public MoveCardWithMagic (Card card, CardPileModel origin, CardSuit suit, AtFinish callback)
			: base(card, origin, suit)
		{
			this.callback = callback;
		}
	}

	public class MagicStateEvent : BoardChannel
	{
		public string functionName = "MagicStateEvent";
		public MagicPowerUp.MagicState state;

		public MagicStateEvent (MagicPowerUp.MagicState state)
		{
			this.state = state;
		}
	}

	/// <summary>
	/// Tags what started a move; the move, arrival and deck-reset events carry it.
	/// </summary>
	public enum MoveCardSource
	{
		DEALER,
		PLAYER_INPUT,
		MAGIC,
		UNDO,
		HINT,
		AUTO_END,
		MAGNET,
		CONTROLLER
	}

	public class ScoreUpdateEvent : BoardChannel
	{
		public string functionName = "ScoreUpdateEvent";

		/// <summary>
		/// Keeps both the new and the old score so that isPositive can compare them; isBonus
		/// defaults to false.
		/// </summary>
		public ScoreUpdateEvent (int newScore, int oldScore, Player user, List<Card> cards, bool isBonus = false)
		{
			score = newScore;
			this.oldScore = oldScore;
			this.player = user;
			this.cards = cards;
			this.isBonus = isBonus;
		}

		public int oldScore {get; private set;}
		public int score {get; private set;}
		public Player player {get; private set;}
		public List<Card> cards {get; private set;}
		public bool isBonus {get; private set;}
		
		/// <summary>
		/// Strictly greater: an old score of 100 and a new one of 105 give true, while an unchanged
		/// 100 or a drop to 90 gives false.
		/// </summary>
		public bool isPositive ()
		{
			return score > oldScore;
		}
	}

	public class EnableNewGameButton : BoardChannel
	{
		public string functionName = "EnableNewGameButton";
		public EnableNewGameButton () { }
	}

	public class StartEndGameTimer : BoardChannel
	{
		/// <summary>
		/// The one-argument constructor leaves timer null, so handlers must allow for an event
		/// without a SmarterTimer.
		/// </summary>
		public StartEndGameTimer (Player user)
		{
			this.player = user;
		}

		public StartEndGameTimer (Player user, SmarterTimer timer)
		{
			this.player = user;
			this.timer = timer;
		}

		public Player player {get; private set;}
		public SmarterTimer timer {get; private set;}
	}

	public class StartNarrowLossTimer : BoardChannel
	{
		public string functionName = "StartNarrowLossTimer";
		/// <summary>
		/// The initializer is always overwritten by the only constructor.
		/// </summary>
		public int minutes = 0;

		public StartNarrowLossTimer (int time)
		{
			this.minutes = time;
		}
	}

	public class ElapsedEndGameTimer : BoardChannel
	{
		public string functionName = "ElapsedEndGameTimer";
		public Player player;
		/// <summary>
		/// The parameterless form leaves player null.
		/// </summary>
		public ElapsedEndGameTimer () {}
		public ElapsedEndGameTimer (Player player)
		{
			this.player = player;
		}
	}

	public class Elapsed20SecondsTimer : BoardChannel
	{
		public string functionName = "Elapsed20SecondsTimer";
		public Elapsed20SecondsTimer () { }
	}

	public class UserFinishedGame : BoardChannel
	{
		public string functionName = "UserFinishedGame";
		public Player user;
		public bool finished4k;
		public bool isStuck;

		/// <summary>
		/// finished4k and isStuck are independent flags; the gotStuck argument fills isStuck.
		/// </summary>
		public UserFinishedGame (Player user, bool finished4k, bool gotStuck)
		{
			this.user = user;
			this.finished4k = finished4k;
			this.isStuck = gotStuck;
		}
	}

	public class UserGotStuck : BoardChannel
	{
		public string functionName = "UserGotStuck";
		public Player user;

		public UserGotStuck (Player user)
		{
			this.user = user;
		}
	}

	public class PlayerSentAllCards : BoardChannel
	{
		public string functionName = "PlayerSentAllCards";
		public Player player;
		public PlayerSentAllCards (Player player)
		{
			this.player = player;
		}
	}

	public class SendToFoundationAnimationStarted : BoardChannel
	{
		public string functionName = "SendToFoundationAnimationStarted";
		public SendToFoundationAnimationStarted () { }
	}

	public class SendToFoundationAnimationFinished : BoardChannel
	{
		public string functionName = "SendToFoundationAnimationFinished";
		public SendToFoundationAnimationFinished () { }
	}

	public class GridLayoutGroupUpdatedSpacing : BoardChannel
	{
		public string functionName = "GridLayoutGroupUpdatedSpacing";
		public float newSpacing;

		public GridLayoutGroupUpdatedSpacing (float spacing)
		{
			this.newSpacing = spacing;
		}
	}

	/// <summary>
	/// A separate event, not a subclass of MoveCardsFromPileToPile, so it has no GetOriginalFrom;
	/// it adds an animation duration and slots for view models.
	/// </summary>
	public class MoveCardsFromPileToPileStart : BoardChannel
	{
		public MoveCardsFromPileToPileStart (List<Card> sentCards, 
		                                     CardPileModel fromPile, 
		                                     CardPileModel toPile, 
		                                     MoveCardSource moveCardSource, 
		                                     bool isRollback,
		                                     float animationDuration)
		{
			this.sentCards = sentCards;
			this.fromPile = fromPile;
			this.toPile = toPile;
			this.moveCardSource = moveCardSource;
			this.isRollback = isRollback;
			this.animationDuration = animationDuration;
		}

		public List<Card> sentCards{get; set;}
		/// <summary>
		/// sentCardsVM, fromPileVM and toPileVM are not set by the constructor and stay null until
		/// assigned after the event is built.
		/// </summary>
		public List<CardViewModel> sentCardsVM;
		public CardPileModel fromPile{get; private set;}
		public CardPileModel toPile{get; private set;}
		public CardPileViewModel fromPileVM;
		public CardPileViewModel toPileVM;
		public MoveCardSource moveCardSource{get; protected set;}
		public bool isRollback{get; protected set;}
		public float animationDuration{get; protected set;}
	}

	public class GenerateCardsAfterDeal : BoardChannel
	{
		public GenerateCardsAfterDeal () { }
	}

	public class BoardGeneratedCards : BoardChannel
	{
		public BoardGeneratedCards () { }
	}

	/// <summary>
	/// MoveCardFailed names only the cards, while MoveCardFromPileToPileFailed names only the two
	/// piles, so neither holds the full move.
	/// </summary>
	public class MoveCardFailed : BoardChannel
	{
		public MoveCardFailed (List<Card> cards)
		{
			this.cards = cards;
		}
		public List<Card> cards {get; private set;}
	}

	public class MoveCardFromPileToPileFailed : BoardChannel
	{
		public CardPileModel fromPile;
		public CardPileModel toPile;
		public MoveCardFromPileToPileFailed (CardPileModel fromPile, CardPileModel toPile)
		{
			this.fromPile = fromPile;
			this.toPile = toPile;
		}
	}

	public class CheckFaceDownCards : BoardChannel
	{
		public bool hasFaceDownCards;
		public CheckFaceDownCards (bool hasFaceDownCards)
		{
			this.hasFaceDownCards = hasFaceDownCards;
		}
	}

	public class AutoWin : BoardChannel
	{
		public bool searchFaceDownCards;
		/// <summary>
		/// searchFaceDownCards defaults to false.
		/// </summary>
		public AutoWin (bool searchFaceDownCards = false)
		{
			this.searchFaceDownCards = searchFaceDownCards;
		}
	}

	public class ToastMessageOpened : BoardChannel
	{
		public ToastMessageOpened () {}
	}

	public class ToastMessageClosed : BoardChannel
	{
		public ToastMessageClosed (bool closedByOtherModal)
		{
			this.closedByOtherModal = closedByOtherModal;
		}

		public bool closedByOtherModal {get; private set;}
	}

	public class SetInputTouchLocked : BoardChannel
	{
		public SetInputTouchLocked (bool locked)
		{
			this.locked = locked;
		}

		public bool locked {get; private set;}
	}
}
