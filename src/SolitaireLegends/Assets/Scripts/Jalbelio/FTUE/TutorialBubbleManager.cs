/*
 * Runs the in-game tutorial for a player's early Klondike games, showing hint bubbles, tap
 * animations and click overlays in response to board events. Start collects the stats,
 * FTUE-storage and magic providers from the global bus, checks eligibility, resolves each bubble's
 * slot transform and subscribes to game start and stop; StartGame captures the board bus and local
 * player and wires the board listeners. Card moves, arrivals, hint animations, undo and deck
 * resets then decide whether to run the foundation, undo, magic or kings-to-empty-pile flow, with
 * shared bool flags keeping these flows from overlapping where they are checked. A flow usually
 * locks input, shows a bubble and a tap hint, and lays a pooled dummy clicker over the real
 * control; clicking it replays the action and calls UnlockInput, which by default also removes the
 * clicker, bubble and tap hint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework;
using Jalbelio.Framework.FTUE;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.ResourceLoading;

namespace Jalbelio.FTUE
{
	public class TutorialBubbleManager : MHMonoBehaviour
	{
		public Transform animationContainer;
		public GameObject gameBlocker;
		
		/// <summary>
		/// Counts DeckReset events; DoMagicHint only proceeds when this is exactly 1, so the magic
		/// hint can appear on the first reset only.
		/// </summary>
		private int resetDeckNumber = 0;
		/// <summary>
		/// Foundation arrivals that are not attributed to magic; the foundation bubbles need it
		/// above 2, so the third counted card triggers the first one.
		/// </summary>
		private int cardsSentToFoundation = 0;
		/// <summary>
		/// Incremented by DoUndoHint; UndoHintIsValid allows up to 3 in the first game and 1 in
		/// games 2 and 3.
		/// </summary>
		private int undoTutorialsShown = 0;
		
		/// <summary>
		/// Budget of foundation arrivals treated as magic-sent while no magic is left; each such
		/// arrival decrements it, and once it hits 0 arrivals are counted normally again.
		/// </summary>
		private int numOfCardsSendWithMagic = 4;

		private StatsManager statsManager;
		private IFtueStorage ftueStorage;

		/// <summary>
		/// Board-scoped bus from GameChannel.StartGame; it stays null until then, and LockInput and
		/// UnlockInput publish on it.
		/// </summary>
		private IEventBus boardBus;
		private Player localPlayer;
		private bool isEnabled = false;
		/// <summary>
		/// At most one overlay is held at a time, because CreateDummyClicker first removes the
		/// previous one.
		/// </summary>
		private GameObject dummyClicker;
		
		private GameModalKlondike topContainer;
		private SolitaireBoardKlondikeVM boardViewModel;
		private MagicButton magicButton;
		private UndoPowerUp.IUndoButton undoButton;
		private MagicManager magicManager;

		/// <summary>
		/// Mirrors the last LockInput or UnlockInput call; OnApplicationResumed re-applies the lock
		/// from it, and FixUserGotStockOnFirstMove checks it.
		/// </summary>
		private bool inputLocked;
		/// <summary>
		/// Set when LockInput paused the game, so a resume re-locks with the same pause choice.
		/// </summary>
		private bool gamePaused;

		private TutorialBubble activeTutorialBubble;
		/// <summary>
		/// Each key is both the bubble text given to TutorialBubble.Create and the key into
		/// bubbleParents, so ShowTutorialBubble can only be called with one of these five keys.
		/// </summary>
		private Dictionary<string, string> bubbleParentSlotNames = new Dictionary<string, string>() { 
			{ "FTUE_CARDS_TO_FOUNDATIONS", "ScoresTutorialBubbleSlot" },
			{ "FTUE_CARDS_TO_FOUNDATIONS_FIRST", "ScoresTutorialBubbleSlot" },
			{ "FTUE_UNDO", "MissedUndoBubbleSlot" },
			{ "FTUE_USE_MAGIC", "MagicTutorialBubbleSlot" },
			{ "FTUE_KINGS_TO_EMPTY_PILES", "KingsToEmptyPilesBubbleSlot" },
		};
		/// <summary>
		/// Filled in Start with FindChild on this transform; a slot that is not found is stored as
		/// null.
		/// </summary>
		private Dictionary<string, Transform> bubbleParents = new Dictionary<string, Transform>();

		private TapHintAnimation activeTapHint;

		/// <summary>
		/// Set at each move start: true only when the undo hint is allowed and the pending hint
		/// moves a card to a non-foundation pile, i.e. the player had a useful move before acting.
		/// </summary>
		private bool hintAvailableAtCardMoveStart = false;
		/// <summary>
		/// Set when the undo hint's click actually triggers an undo; the following UNDO arrival
		/// replays the hint on the card, and a foundation arrival clears it.
		/// </summary>
		private bool undoUsedInUndoHint = false;
		private bool undoHintActive = false;

		private bool emptyPileHintShown = false;
		private bool hasEmptyPile = false;

		/// <summary>
		/// True from DoMagicHint until its overlay is clicked; it blocks the other flows and stops
		/// move starts from hiding the magic tap animation.
		/// </summary>
		private bool magicHintActive = false;
		private bool magicHintShown = false;

		/// <summary>
		/// True while the king must be dragged; any arrival on a tableau pile clears it and
		/// restores input.
		/// </summary>
		private bool kingToEmptyPilesHintActive = false;
		/// <summary>
		/// Stays true once the kings hint has run, preventing it from running again and making
		/// BeforeStopGame restore card input.
		/// </summary>
		private bool kingToEmptyPilesHintShown = false;

		/// <summary>
		/// True while a foundation bubble is on screen; the bubble's callback clears it on click or
		/// auto-hide.
		/// </summary>
		private bool scoredPointsHintActive = false;

        /// <summary>
        /// The two flags sequence the foundation bubbles: the first bubble sets
        /// cardToFoundationShown, and a later arrival with no bubble active shows the second bubble
        /// and sets cardToFoundationShownFirst.
        /// </summary>
        private bool cardToFoundationShown = false;
        private bool cardToFoundationShownFirst = false;

		/// <summary>
		/// Set when a hint animation is cancelled while no tap hint exists; the next non-undo
		/// ShowTapAnimationHint is then skipped once and the flag is cleared.
		/// </summary>
		private bool ignoreNextTapAnimation;


		// ------------ INITIALIZATION -------------

		private void Start()
		{	
			base.Start();

			// These handlers store provider instances when the sticky channel delivers them; the
			// eligibility check below reads ftueStorage and statsManager as assigned here.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, e =>
            {
                statsManager = e.instance;
            });

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, ev => ftueStorage = ev.instance);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, ev => magicManager = ev.instance);

			// An ineligible player returns before the StartGame and BeforeStopGame subscriptions,
			// so this manager never reacts to a game.
			if (IsTutorialBubbleManagerValid() == false)
				return; 

			// GetBoardViewModel later searches for the board, magic button and undo button under
			// this ancestor.
			topContainer = this.GetComponentInParent<GameModalKlondike>();

			if (topContainer == null)
				throw new UnityException("Could not find game modal in parents!");

			// Both foundation keys map to the same slot name, so they resolve to the same parent
			// transform.
			foreach (string slotName in bubbleParentSlotNames.Keys)
			{
				bubbleParents[slotName] = transform.FindChild(bubbleParentSlotNames[slotName]);
			}
			
			AddListeners();
		}

		/// <summary>
		/// Drops every listener on the global and board buses so no lambda runs against a destroyed
		/// object.
		/// </summary>
		void OnDestroy()
		{
			RemoveBoardListeners();
		}

		private void AddListeners()
		{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e =>
			{
				// Re-checked per game because the played-games count and the FTUE state can change
				// between games.
				if (IsTutorialBubbleManagerValid() == false)
					return;

				boardBus = e.boardBus;

				foreach (Player p in e.players)
				{
					if (p.isLocalPlayer)
					{
						localPlayer = p;
						break;
					}
				}

				// Gates ShowTutorialBubble; it is false again from BeforeStopGame on.
				isEnabled = true;
								
				GetBoardViewModel();	
				AddBoardListeners();
			});

			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, e =>
			{
				// When no longer eligible, listeners are dropped without touching the bubble or
				// card input.
				if (IsTutorialBubbleManagerValid() == false)
				{
					RemoveBoardListeners();
					return;
				}

				isEnabled = false;
				// The empty string only feeds the log line inside HideTutorialBubble.
				HideTutorialBubble(string.Empty);

				// The kings hint disabled drag and touch on most cards; this restores them when
				// the game ends while that state may still apply.
				if (kingToEmptyPilesHintShown == true)
				{
					EnableAllCardsFromTableau();
					SetCardsFromDiscardPileEnabled(true);
					SetCardsFromDrawPileEnabled(true);
					SetCardsFromFoundationEnabled(true);

				}
				RemoveDummyClicker();				
				RemoveBoardListeners();
			});			
		}

		private void AddBoardListeners()
		{
			this.Log("TBM : AddBoardListeners: " + boardBus);

			boardBus.AddListener<BoardChannel.MoveCardsFromPileToPileStart>(this, AtMoveCardsFromPileToPileStart);
			boardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);

			boardBus.AddListener<BoardChannel.HintAnimationStart>(this, AtHintAnimationStart);
			boardBus.AddListener<BoardChannel.HintAnimationFinish>(this, AtHintAnimationFinished);
			boardBus.AddListener<BoardChannel.HintAnimationCancelled>(this, AtHintAnimationCancelled);

			boardBus.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndo);

			boardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
			
			// Disable touch input on first game load
			if (statsManager != null && statsManager.GetNumPlayedGames() == 1)
			{
				// The blocker is only toggled for one second; inputLocked and the board touch lock
				// are not changed.
				DisableTouchInputWithBlocker(1f);
			}
			
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumedInGame>(this, OnApplicationResumed);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPausedInGame>(this, OnApplicationPaused);
		}
		
		/// <summary>
		/// Clears every listener this object holds on the global bus too, including StartGame and
		/// the provider handlers, not just the board ones.
		/// </summary>
		private void RemoveBoardListeners()
		{			
			EventBus.Instance.RemoveAllListeners(this);
			
			if (boardBus != null)
				boardBus.RemoveAllListeners(this);
		}
		
		/// <summary>
		/// Eligible while the "main" FTUE is unfinished or at most three games are played; with no
		/// statsManager, only the storage check applies.
		/// </summary>
		private bool IsTutorialBubbleManagerValid()
		{
			if (ftueStorage.HasFinished("main") == false ||
				(statsManager != null && (statsManager.GetNumPlayedGames() <= 3)))
				return true;

			return false;
		}

		// --------------- LISTENERS ------------------

		private void AtMoveCardsFromPileToPileStart(BoardChannel.MoveCardsFromPileToPileStart e)
		{
			// The hint is read when the move starts, so it describes the board as it was before
			// this move.
			HintPowerUp.Hint hint = localPlayer.managers.hintStrategy.getAvailableHint();

			if (hint == null)
			{
				hintAvailableAtCardMoveStart = false;
				return;
			}

			HintPowerUp.HintType hintType = hint.GetHintType();

			if (UndoHintIsValid() == true && hint.GetDestination() != null)
			{
				// Example: a pending MoveCard hint to a tableau pile gives true; a MoveCard hint
				// to a foundation, or a DrawCard hint, gives false.
				hintAvailableAtCardMoveStart = (hintType == HintPowerUp.HintType.MoveCard && (hint.GetDestination().pileType != CardPileType.Foundation)) ? true : false;
			}
			else
			{
				hintAvailableAtCardMoveStart = false;
			}

			if (e.fromPile.pileType == CardPileType.Deck_Draw)
			{
				// A draw of the ace of diamonds locks input without pausing, and the coroutine
				// unlocks after one second if no bubble has appeared meanwhile.
				if ((!ftueStorage.HasFinished("main") || statsManager.GetNumPlayedGames() == 1))
				{
					if (e.sentCards.Count > 0 && e.sentCards[0].Value == CardValue.ACE && e.sentCards[0].Suit == CardSuit.DIAMOND)
					{
						LockInput(false);
						StartCoroutine(FixUserGotStockOnFirstMove());
					}
				}

				if ((!ftueStorage.HasFinished("main") || statsManager.GetNumPlayedGames() == 1))
				{
					if ((magicHintActive == false) &&
						(undoHintActive == false) &&
						(kingToEmptyPilesHintActive == false) &&
						(kingToEmptyPilesHintShown == false))
					{
						if (hint.GetCard() != null)
						{
							// Only the king of clubs, with a pre-move hint aiming at an empty
							// tableau pile, starts the kings flow from a draw.
							if ((hint.GetCard().Value == CardValue.KING) && 
								(hint.GetCard().Suit == CardSuit.CLUB) &&
								(hint.GetDestination() != null) &&
								(hint.GetDestination().pileType == CardPileType.Tableau) && 
								(hint.GetDestination().cards.Count == 0))
							{
								DoKingsToEmptyPiles();
							}
						}
					}
				}
			}

			// The magic and kings flows keep their repeating tap animation; any other move hides
			// the tap hint.
			if (magicHintActive == false && kingToEmptyPilesHintActive == false)
				HideTapAnimation();
		}

		private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			// The king reaching a tableau pile ends the kings flow: card and button input come
			// back, the game resumes, and UnlockInput removes the bubble, tap hint and clicker.
			if (e.pileTo.pileType == CardPileType.Tableau && kingToEmptyPilesHintActive == true)
			{
				EnableAllCardsFromTableau();
				SetCardsFromDiscardPileEnabled(true);
				SetCardsFromDrawPileEnabled(true);
				SetCardsFromFoundationEnabled(true);
				SetMagicButtonEnabled(true);
				SetUndoButtonEnabled(true);
				UnlockInput(true);
				kingToEmptyPilesHintActive = false;
			}

			if (e.pileTo.pileType == CardPileType.Foundation)
			{
				// A card reaching a foundation after an undo-hint undo ends that flow and releases
				// input.
				if(undoUsedInUndoHint == true)
				{
					undoUsedInUndoHint = false;
					UnlockInput(true, true);
				}

				// Card sent with magic spell - do not track it
				if ((magicManager.GetAvailableMagic() <= 0) && numOfCardsSendWithMagic > 0)
				{
					// Example: with no magic left, the next four foundation arrivals only count
					// this down from 4 to 0, and from the fifth on cardsSentToFoundation grows
					// again.
					numOfCardsSendWithMagic--;
				}
				else
				{
					cardsSentToFoundation++;

					DoHintForCardsSendToFoundation();
				}
			}

            // The undo hint targets a player who drew to the discard pile while a useful move
            // existed at move start and now has no MoveCard hint left.
            if (e.pileTo.pileType == CardPileType.Deck_Discard && e.moveCardSource == BoardChannel.MoveCardSource.PLAYER_INPUT)
			{
				HintPowerUp.Hint hint = localPlayer.managers.hintStrategy.getAvailableHint();

				if (UndoHintIsValid() == true && hintAvailableAtCardMoveStart == true)
				{
					if ((hint == null) || (hint.GetHintType() != HintPowerUp.HintType.MoveCard))
					{
						if ((undoHintActive == false) && (kingToEmptyPilesHintActive == false) && (magicHintActive == false))
						{
							DoUndoHint();
							hintAvailableAtCardMoveStart = false;
						}
					}
				}

			}

			// After the undo triggered from the undo hint, the auto hint is replayed on the card
			// and a clicker over it forwards the tap.
			if (e.moveCardSource == BoardChannel.MoveCardSource.UNDO && undoUsedInUndoHint == true)
			{
				HintPowerUp.Hint hint = localPlayer.managers.hintStrategy.getAvailableHint();
				HintPowerUp.HintType hintType = hint.GetHintType();

				if (hintType == HintPowerUp.HintType.MoveCard)
				{
					LockInput(true);

					GetBoardViewModel();
					boardBus.Publish(new BoardChannel.HintAnimationRequestEvent(hint, false));

					// The hinted card model is mapped to its view so the clicker can cover that
					// card.
					CardViewModel cardViewModel = boardViewModel.cardModelToViewModel[hint.GetCard()];
					dummyClicker = CreateDummyClicker(cardViewModel.gameObject, () =>
					{
						undoUsedInUndoHint = false;
						UnlockInput(true, true);

						boardBus.Publish(new AutoHintChannel.ResumeAutoHint());
						PointerEventData clickEvent = new PointerEventData(EventSystem.current);
						// A synthetic pointer event goes to the first IPointerClickHandler under
						// the card, so the card reacts as if tapped directly.
						cardViewModel.GetComponentInChildren<IPointerClickHandler>().OnPointerClick(clickEvent);
					});
				}
				else
				{	
					// Any other hint type just logs and releases input so the player is not left
					// locked.
					Logger.Error("FTUE v2 Undo hint error : Expected card move auto hint, but got " + hintType.ToString());
					UnlockInput(true, true);
				}
			}
		}
		
		private void AtHintAnimationStart(BoardChannel.HintAnimationStart e)
		{
			// In the first game, an auto-hint animation can also start the kings flow, provided
			// the animated king is the top card of a tableau pile and the hint targets an empty
			// tableau pile.
			if ((statsManager.GetNumPlayedGames() == 1) &&
				(magicHintActive == false) &&
				(undoHintActive == false) &&
				(kingToEmptyPilesHintActive == false) &&
				(kingToEmptyPilesHintShown == false))
			{
				if (e.type == HintPowerUp.HintType.MoveCard)
				{				
					CardViewModel cardViewModel = e.animatedObject.GetComponent<CardViewModel>();

					if (cardViewModel != null)
					{	
						HintPowerUp.Hint hint = localPlayer.managers.hintStrategy.getAvailableHint();

						if ((cardViewModel.GetCard().Value == CardValue.KING) &&
							(hint != null) &&
							(hint.GetDestination() != null) &&
							(hint.GetDestination().pileType == CardPileType.Tableau) &&
							(hint.GetDestination().cards.Count == 0) &&
							IsLastCardOfTableau(cardViewModel))
						{
							DoKingsToEmptyPiles();
						}
					}
				}
			}
		}

		private void AtHintAnimationFinished(BoardChannel.HintAnimationFinish e)
		{				
			// After a MoveCard or DrawCard hint animation ends, one non-repeating tap animation
			// plays on the animated object, except while the magic or kings flow owns the tap
			// hint.
			if (magicHintActive == false && kingToEmptyPilesHintActive == false)
			{
				if (e.type == HintPowerUp.HintType.MoveCard || e.type == HintPowerUp.HintType.DrawCard)
				{
					ShowTapAnimationHint(e.animatedObject.transform.position, false);
				}
			}
		}

		private void AtHintAnimationCancelled(BoardChannel.HintAnimationCancelled e)
		{
			// A cancel releases the current tap hint; if there is none yet, the flag suppresses
			// the next one instead.
			if (activeTapHint != null)
			{
				activeTapHint.ReleaseObject();
				activeTapHint = null;
			}
			else
			{
				ignoreNextTapAnimation = true;
			}
		}

		private void AtUndo(BoardChannel.UndoActionEventValid e)
		{
			// Any valid undo marks the undo step 2 and the undo FTUE finished, which stops further
			// undo hints in games 2 and 3.
			ftueStorage.SetStepFor(2, "undo");
			ftueStorage.SetFinished(true, "undo");
		}

		public void AtDeckReset(BoardChannel.DeckReset e)
		{
			// Each reset is counted, but DoMagicHint acts only on the first one.
			resetDeckNumber++;

			DoMagicHint();
		}

		// ------------------------ HELPERS -------------------------

		private bool HasEmptyPiles()
		{
			GetBoardViewModel();

			// Scans the foundation piles and reports true as soon as one holds no cards.
			foreach (CardPileViewModel pile in boardViewModel.pileFoundationsView.Values)
			{
				if (pile.GetModel().cards.Count == 0)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsLastCardOfTableau(CardViewModel cardView)
		{
			GetBoardViewModel();

			// Compares the card models of each non-empty tableau pile's top view with the given
			// view's card.
			foreach (CardPileViewModel pileView in boardViewModel.pilesTableauView)
			{
				if (pileView.GetCardViews().Count > 0 && pileView.GetLastCardView().GetCard() == cardView.GetCard())
					return true;
			}

			return false;
		}

		private void GetBoardViewModel()
		{
			// Lookups happen once: the magic and undo buttons are only searched for in the same
			// pass that first finds the board.
			if (boardViewModel == null)
			{
				boardViewModel = topContainer.GetComponentInChildren<SolitaireBoardKlondikeVM>();
				
				if (boardViewModel == null)
					throw new UnityException("Could not find Solitaire board!");

				if (magicButton == null)
					magicButton = topContainer.GetComponentInChildren<MagicButton>();

				if (undoButton == null)
					undoButton = topContainer.GetComponentInChildren<UndoPowerUp.IUndoButton>();
			}
		}

		private void DoHintForCardsSendToFoundation()
		{
			// Read once for the condition; the published steps query the count again.
			int numPlayedGames = statsManager.GetNumPlayedGames();

			if (ftueStorage.HasFinished("main") == false || (numPlayedGames == 1))
			{
				// Example: the third counted arrival makes the count 3 and shows the first bubble;
				// the second block below is then skipped in this call because
				// scoredPointsHintActive is already true.
				if ((cardsSentToFoundation > 2) && (cardToFoundationShown == false) &&
					(kingToEmptyPilesHintActive == false) &&
					(magicHintActive == false) &&
					(scoredPointsHintActive == false))
				{
					scoredPointsHintActive = true;
					cardToFoundationShown = true;
					EventBus.Instance.Publish(new FtueChannel.FtueV2Step(statsManager.GetNumPlayedGames(), FtueV2EventType.Foundation, 1));
	
					// Close on click, auto-hide and unlock on hide are all set, so either closing
					// path releases the lock taken just below.
					ShowTutorialBubble("FTUE_CARDS_TO_FOUNDATIONS", true, true, true, (clicked) =>
					{
						scoredPointsHintActive = false;
					});

					// The lock comes after Show, and the bubble's auto-hide callback undoes it.
					LockInput(true);
				}

				if ((cardsSentToFoundation > 2) && (cardToFoundationShown == true) && (cardToFoundationShownFirst == false) &&
					(kingToEmptyPilesHintActive == false) &&
					(magicHintActive == false) &&
					(scoredPointsHintActive == false))
				{
					scoredPointsHintActive = true;
					cardToFoundationShownFirst = true;
					EventBus.Instance.Publish(new FtueChannel.FtueV2Step(statsManager.GetNumPlayedGames(), FtueV2EventType.Foundation, 2));
	
					ShowTutorialBubble("FTUE_CARDS_TO_FOUNDATIONS_FIRST", true, true, true, (clicked) =>
					{
						scoredPointsHintActive = false;
					});

					LockInput(true);
				}
			}
		}

		private bool UndoHintIsValid()
		{

			int numPlayedGames = statsManager.GetNumPlayedGames();
			
			// Rules: in game 1 up to three undo hints; in games 2 and 3 none once the undo FTUE is
			// finished or one has been shown; any other count allows the hint.
			if (numPlayedGames == 1 && undoTutorialsShown >= 3)
			{
				return false;
			}
			else if (numPlayedGames == 2 || numPlayedGames == 3)
			{
				if (ftueStorage.HasFinished("undo") == true)
					return false;
				else if (undoTutorialsShown >= 1)
					return false;
			}

			return true;
		}

		private void SetCardsFromDiscardPileEnabled(bool isEnabled)
		{
			// Cards without a CardViewInput are skipped; the same pattern is used for the draw
			// pile and the foundations.
			foreach (CardViewModel view in boardViewModel.pileDiscardView.GetCardViews())
			{
				CardViewInput cardViewInput = view.gameObject.GetComponent<CardViewInput>();

				if (cardViewInput != null)
					cardViewInput.SetCanDragAndTouchDuringTutorial(isEnabled);
			}
		}

		private void SetCardsFromDrawPileEnabled(bool isEnabled)
		{
			foreach (CardViewModel view in boardViewModel.pileDrawView.GetCardViews())
			{
				CardViewInput cardViewInput = view.gameObject.GetComponent<CardViewInput>();

				if (cardViewInput != null)
					cardViewInput.SetCanDragAndTouchDuringTutorial(isEnabled);
			}
		}

		private void SetCardsFromFoundationEnabled(bool isEnabled)
		{
			foreach (CardPileViewModel pileView in boardViewModel.pileFoundationsView.Values)
			{
				foreach (CardViewModel view in pileView.GetCardViews())
				{
					CardViewInput cardViewInput = view.gameObject.GetComponent<CardViewInput>();

					if (cardViewInput != null)
						cardViewInput.SetCanDragAndTouchDuringTutorial(isEnabled);
				}
			}
		}

		private void EnableAllCardsFromTableau()
		{
			foreach (CardPileViewModel pileView in boardViewModel.pilesTableauView)
			{
				// Only each pile's top card is re-enabled, matching GetAllKingsAndDisableTheRest,
				// which only disables top cards.
				if (pileView.GetCardViews().Count > 0)
				{
					CardViewInput cardViewInput = pileView.GetLastCardView().gameObject.GetComponent<CardViewInput>();

					if (cardViewInput != null)
						cardViewInput.SetCanDragAndTouchDuringTutorial(true);
				}
			}
		}

		private List<CardViewModel> GetAllKingsAndDisableTheRest()
		{
			List<CardViewModel> kingViews = new List<CardViewModel>();

			// Empty piles are skipped; top kings are collected and every other top card loses drag
			// and touch.
			foreach (CardPileViewModel pileView in boardViewModel.pilesTableauView)
			{
				if (pileView.GetCardViews().Count > 0 && pileView.GetLastCardView().GetCard().Value == CardValue.KING)
				{
					kingViews.Add(pileView.GetLastCardView());
				}
				else if (pileView.GetCardViews().Count > 0 && pileView.GetLastCardView().GetCard().Value != CardValue.KING)
				{
					CardViewInput cardViewInput = pileView.GetLastCardView().gameObject.GetComponent<CardViewInput>();

					if (cardViewInput != null)
						cardViewInput.SetCanDragAndTouchDuringTutorial(false);
				}
			}

			return kingViews;
		}

		private void SetMagicButtonEnabled(bool isEnabled)
		{
			MagicPowerUp.MagicState state = isEnabled ? MagicPowerUp.MagicState.Enabled : MagicPowerUp.MagicState.Disabled;
			// The magic state is sent as an event on the board model's bus rather than set on the
			// button.
			boardViewModel.getModel().myBus.Publish(new BoardChannel.MagicStateEvent(state));
		}

		private void SetUndoButtonEnabled(bool isEnabled)
		{
			// Nothing happens when no undo button was found by GetBoardViewModel.
			if (undoButton != null)
				undoButton.SetInteractable(isEnabled);
		}

		/*
		===============================
		============== FTUE v2 ==========
		===============================
		*/

		public void DoKingsToEmptyPiles()
		{
			this.Log("TBM : DoKingsToEmptyPiles");

			// Set first so the other flows and HideTapAnimation calls on move start back off while
			// this flow sets up.
			kingToEmptyPilesHintActive = true;
			EventBus.Instance.Publish(new FtueChannel.FtueV2Step(statsManager.GetNumPlayedGames(), FtueV2EventType.MoveKing, 0));

			List<CardViewModel> kingCards = GetAllKingsAndDisableTheRest();

			// Reaching this with no top king throws, leaving the flag set and no input locked yet.
			if (kingCards.Count == 0)
				throw new UnityException("No kings found in tableau piles!");

			LockInput(true);
			SetCardsFromDiscardPileEnabled(false);
			SetCardsFromDrawPileEnabled(false);
			SetCardsFromFoundationEnabled(false);
			SetMagicButtonEnabled(false);
			SetUndoButtonEnabled(false);
			ShowTutorialBubble("FTUE_KINGS_TO_EMPTY_PILES", false, false, false);
			ShowTapAnimationHint(kingCards[0].gameObject.transform.position, true);

			kingToEmptyPilesHintShown = true;

			// Unlocking touch while keeping the bubble and tap hint lets the player drag the one
			// enabled king; the flow ends when a card reaches a tableau pile.
			UnlockInput(true, false);
		}

		public void DoMagicHint()
		{
			// Skipped once the main FTUE is finished beyond the first game, on any reset but the
			// first, or when no magic is available.
			if ((ftueStorage.HasFinished("main") && statsManager.GetNumPlayedGames() > 1) ||
				resetDeckNumber != 1 ||
				magicManager == null || magicManager.GetAvailableMagic() <= 0)
			{
				return;
			}

			this.Log("TBM : DoMagicHint");

			magicHintActive = true;
			EventBus.Instance.Publish(new FtueChannel.FtueV2Step(statsManager.GetNumPlayedGames(), FtueV2EventType.Magic, 0));

			LockInput(true);
			// Auto hints stay paused until the overlay is clicked, so they do not compete with the
			// tap animation.
			boardBus.Publish(new AutoHintChannel.PauseAutoHint());
			
			ShowTutorialBubble("FTUE_USE_MAGIC", false, false);

			if (magicButton == null)
				throw new UnityException("Could not find magic button!");

			ShowTapAnimationHint(magicButton.transform.position, true);

			// Clicking the overlay replays the magic action on the board bus, then unlocks and
			// resumes auto hints.
			dummyClicker = CreateDummyClicker(magicButton.gameObject, () =>
			{
				this.Log("TBM : click - close MagicHint");

				HideTutorialBubble("FTUE_USE_MAGIC");
				HideTapAnimation();
				boardBus.Publish(new BoardChannel.MagicActionEvent());
				magicHintShown = true;

				UnlockInput(true, true);
				boardBus.Publish(new AutoHintChannel.ResumeAutoHint());

				magicHintActive = false;
			});
		}

		/// <summary>
		/// With skipChecks set, UndoHintIsValid is bypassed, but the counter still increases.
		/// </summary>
		public void DoUndoHint(bool skipChecks = false)
		{
			if (skipChecks == false && UndoHintIsValid() == false)
			{
				return;
			}

			this.Log("TBM : DoUndoHint");

			undoTutorialsShown ++;
			undoHintActive = true;
			EventBus.Instance.Publish(new FtueChannel.FtueV2Step(statsManager.GetNumPlayedGames(), FtueV2EventType.Undo, 0));

			LockInput(true);
			boardBus.Publish(new AutoHintChannel.PauseAutoHint());

			ShowTutorialBubble("FTUE_UNDO", false, false);
			// The undo button is published as enabled so the hint points at an active control.
			boardBus.Publish(new BoardChannel.UndoButtonChangeState(true));

			if (undoButton == null)
				throw new UnityException("Could not find undo button!");

			ShowTapAnimationHint(undoButton.GetGameObject().transform.position, true, true);

			dummyClicker = CreateDummyClicker(undoButton.GetGameObject(), () =>
			{
				this.Log("TBM : click - close UndoHint");

				HideTutorialBubble("FTUE_UNDO");
				HideTapAnimation();

				UnlockInput(true, true);

				// With a move to undo, the undo runs and input is locked again; the UNDO arrival
				// in AtAfterCardsReachedDestination continues the flow.
				if (localPlayer.managers.undoManager.HasAvailableMoves() == true)
				{
					boardBus.Publish(new BoardChannel.UndoActionEvent(true));					
					undoUsedInUndoHint = true;
					LockInput(true);
				}
				else
				{
					// With nothing to undo, auto hints resume and the flow simply ends.
					boardBus.Publish(new AutoHintChannel.ResumeAutoHint());
					Logger.Error("FTUE v2 Undo hint error : Undo hint shown but no valid undo move!");
				}

				undoHintActive = false;
			});
		}

		private bool EmptyPileHintIsValid()
		{
			return emptyPileHintShown == false;
		}

		private void DoPileEventHint()
		{
			if (EmptyPileHintIsValid() == false)
				return;

			// Marks the empty-pile hint as used, so every later call returns early.
			emptyPileHintShown = true;
		}

		private void TemporaryBlockInput()
		{
			StartCoroutine(TemporaryBlockInputCoroutine(10));
		}

		IEnumerator TemporaryBlockInputCoroutine(int frames = 10)
		{
			// Locks without pausing; each yield waits one frame, and the unlock keeps any bubble,
			// tap hint and clicker.
			LockInput(false);

			for (int i = 0; i < frames; ++i)
			{
				yield return true;
			}

			UnlockInput(false, false);
		}

		/*
		===============================
		============== HELPER ==========
		===============================
		*/

		private void ShowTutorialBubble(string text, bool closeAtClick, bool autoHide, bool unlockInput = false, Action<bool> callback = null)
		{
			// Does nothing between games, after BeforeStopGame cleared isEnabled.
			if (isEnabled == false)
				return;

			// Only one bubble exists at a time, so any current one is hidden first.
			HideTutorialBubble(string.Empty);

			this.Log("TBM : ShowTutorialBubble " + text);

			Transform parent = bubbleParents[text];

			activeTutorialBubble = TutorialBubble.Create(
				text,
				Vector3.zero, 
				parent,
				closeAtClick,
				() =>
				{
					// Click
					if (callback != null)
						callback(true);
				},
				autoHide,
				() =>
				{
					// Autohide
					if (unlockInput == true)
						UnlockInput(true, true);

					// Only the hide path clears the field; a click leaves it to the hide that
					// follows.
					activeTutorialBubble = null;

					if (callback != null)
						callback(false);
				});

			activeTutorialBubble.Show();
		}

		private void HideTutorialBubble(string text)
		{
			if (activeTutorialBubble != null)
			{
				this.Log("TBM : HideTutorialBubble " + text);

				activeTutorialBubble.Hide();
				
				// The local flag turns false when the bubble's own hide callback fires; if that
				// has not happened after 0.5 seconds, the bubble is released directly.
				bool tutrialBubbleActive = true;
				activeTutorialBubble.hideCallback += () =>
				{
					tutrialBubbleActive = false;
				};

				Sequence seq = DOTween.Sequence();

				// Leave time for animation to finish
				seq.AppendInterval(0.5f);
				seq.AppendCallback(() =>
				{
					if (activeTutorialBubble != null && tutrialBubbleActive == true)
						activeTutorialBubble.ReleaseObject();
				});

				seq.Play();
			}
		}

		private void ShowTapAnimationHint(Vector3 globalPosition, bool repeat, bool fromUndoHint = false, Action callback = null)
		{
			// After the main FTUE and the first game, only the undo hint may still show tap
			// animations.
			if (ftueStorage.HasFinished("main") && statsManager.GetNumPlayedGames() > 1 && fromUndoHint == false)
				return;

			if (activeTapHint != null)
			{
				activeTapHint.ReleaseObject();
				activeTapHint = null;
			}

			if (fromUndoHint == false && ignoreNextTapAnimation == true)
			{
				this.Log("TBM : ShowTapAnimationHint IGNORED");

				ignoreNextTapAnimation = false;
				return;
			}

			this.Log("TBM : ShowTapAnimationHint");

			// The world position is converted into animationContainer's local space, where the
			// animation is created.
			Vector3 adjustedPosition = animationContainer.InverseTransformPoint(globalPosition);

			activeTapHint = TapHintAnimation.Create(
			adjustedPosition,
			animationContainer,
			() =>
			{
				activeTapHint = null;

				// With repeat set, each completion starts a new animation at the same world
				// position, keeping the hint looping.
				if (repeat == true)
					ShowTapAnimationHint(globalPosition, repeat, fromUndoHint);

				if (callback != null)
					callback();
			});
		}

		private void HideTapAnimation()
		{
			this.Log("TBM : HideTapAnimation");

			if (activeTapHint != null)
			{
				activeTapHint.ReleaseObject();
				activeTapHint = null;
			}
		}


		/*
		===============================
		============== CLICKERS ==========
		===============================
		*/
			
		public void OnTutorialBubbleManagerBlockerClick()
		{
		}
		
		/*
		===============================
		============== EVENTS ==========
		===============================
		*/

		private void OnApplicationPaused(ApplicationChannel.ApplicationPausedInGame e)
		{
		}
		
		private void OnApplicationResumed(ApplicationChannel.ApplicationResumedInGame e)
		{
			// Pausing leaves these flags alone, so a resume re-publishes the lock and, if it was
			// paused, the pause.
			if(inputLocked == true)
				LockInput(gamePaused);
		}


		/*
		===============================
		========= INPUT LOCKING ========
		===============================
		*/

		private void DisableTouchInputWithBlocker(float time)
		{
			// The blocker is switched off after the delay by a DOTween sequence.
			gameBlocker.SetActive(true);

			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(time);
			seq.AppendCallback(() =>
			{
				gameBlocker.SetActive(false);
			});
			seq.Play();
		}

		private void LockInput(bool pauseGame)
		{
			this.Log("TBM : LockInput - pauseGame: " + pauseGame);

			// The blocker object and the board touch lock are both set; boardBus must already hold
			// the bus from StartGame.
			inputLocked = true;
			gameBlocker.SetActive(true);

			if (pauseGame == true)
			{
				EventBus.Instance.Publish(new GameChannel.PauseGame());
				gamePaused = true;
			}
			
			boardBus.Publish(new BoardChannel.SetInputTouchLocked(true));
		}

		private void UnlockInput(bool unpauseGame, bool removeAll = true)
		{
			this.Log("TBM : UnlockInput - unpauseGame: " + unpauseGame);

			inputLocked = false;

			gameBlocker.SetActive(false);

			if (unpauseGame == true)
			{
				EventBus.Instance.Publish(new GameChannel.ResumeGame());
				gamePaused = false;
			}
			
			boardBus.Publish(new BoardChannel.SetInputTouchLocked(false));

			// With removeAll left at true, the clicker, bubble and tap hint are cleaned up as
			// well; false keeps them on screen.
			if (removeAll == true)
			{
				RemoveDummyClicker();
				HideTutorialBubble(string.Empty);
				HideTapAnimation();
			}
		}

		/*
		===============================
		======== CLICK HELPERS =========
		===============================
		*/

		private GameObject CreateDummyClicker(GameObject goToCopy, Action clickCallback)
		{
			// Any earlier overlay is removed so the single dummyClicker field never loses track of
			// one.
			RemoveDummyClicker();

			this.Log("TBM : CreateDummyClicker");

			if (goToCopy == null)
				throw new UnityException("Trying to create dummy clicker on null object!");

			RectTransform rectToCopy = goToCopy.GetComponent<RectTransform>();

			if (rectToCopy == null)
				throw new UnityException("No rect transform found on " +  goToCopy.name);

			// The pooled overlay is parented under animationContainer, placed at the target's
			// position in that space, and then gets the target's rect copied onto it.
			GameObject dummyObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TutorialModal", "DummyClicker"));
			dummyObj.transform.SetParent(animationContainer);
			dummyObj.transform.localScale = Vector3.one;
			dummyObj.transform.localPosition = animationContainer.InverseTransformPoint(goToCopy.transform.position);

			GameObjectHelper.CopyRectTransform(goToCopy, dummyObj);

			// The prefab must carry a Button; its click runs the flow's callback.
			dummyObj.GetComponent<Button>().onClick.AddListener(() =>
			{
				clickCallback();
			});

			return dummyObj;
		}

		private void RemoveDummyClicker()
		{
			if (dummyClicker != null)
			{
				this.Log("TBM : RemoveDummyClicker: " + dummyClicker);

				// Listeners are cleared before pooling so a reused instance does not run an old
				// flow's callback.
				dummyClicker.GetComponent<Button>().onClick.RemoveAllListeners();
				PoolManager.ReleaseObject(dummyClicker);
				dummyClicker = null;
			}
		}

		private IEnumerator FixUserGotStockOnFirstMove()
		{
			// Waits one second after the first draw, then releases input if it is still locked and
			// no bubble is up.
			yield return new WaitForSeconds(1.0f);

			if (activeTutorialBubble == null && inputLocked == true)
			{
				Logger.Error("FTUEv2 : User got stuck when drawing first card! Unlocking input now!");
				UnlockInput(true, true);
			}
		}
	}
}
