/*
 * Keeps an undo history for a solitaire board and plays moves back in reverse. It listens on the
 * board bus. After the deal, each completed move is recorded, except moves from undo itself,
 * same-pile moves, and moves that the card rules say cannot be reversed. Magic moves clear the
 * history. An UndoActionEvent takes the next recorded move and publishes a move back to the
 * original pile. isBusy blocks further undo requests until that move finishes. When limitedUsages
 * is set, a use is charged on success and the button is disabled once it runs out. Pause, resume
 * and stop events from the global bus switch isEnabled, and stop also removes every listener.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UndoPowerUp
{
	public class UndoManager :  MHObject
	{
		AlraVex.Player player;
		//													
		// ██╗   ██╗ █████╗ ██████╗ ██╗ █████╗ ██████╗ ██╗     ███████╗███████╗
		// ██║   ██║██╔══██╗██╔══██╗██║██╔══██╗██╔══██╗██║     ██╔════╝██╔════╝
		// ██║   ██║███████║██████╔╝██║███████║██████╔╝██║     █████╗  ███████╗
		// ╚██╗ ██╔╝██╔══██║██╔══██╗██║██╔══██║██╔══██╗██║     ██╔══╝  ╚════██║
		//  ╚████╔╝ ██║  ██║██║  ██║██║██║  ██║██████╔╝███████╗███████╗███████║
		//   ╚═══╝  ╚═╝  ╚═╝╚═╝  ╚═╝╚═╝╚═╝  ╚═╝╚═════╝ ╚══════╝╚══════╝╚══════╝
		//													
		private AlraVex.SolitaireBoardModel boardModel;
		/// <summary>
		/// Set while an undo move is in flight. AtUndoAction ignores requests until the move's
		/// finish path clears it.
		/// </summary>
		private bool isBusy;

		protected UndoHistory undoHistory;
        /// <summary>
        /// A null value means undo is unlimited. Every check on it is skipped when it is null.
        /// </summary>
        public LimitedUsageModel limitedUsages;

        //												  
		//  ███████╗██╗     ██╗   ██╗██╗  ██╗███████╗███████╗
		//  ██╔════╝██║     ██║   ██║╚██╗██╔╝██╔════╝██╔════╝
		//  █████╗  ██║     ██║   ██║ ╚███╔╝ █████╗  ███████╗
		//  ██╔══╝  ██║     ██║   ██║ ██╔██╗ ██╔══╝  ╚════██║
		//  ██║     ███████╗╚██████╔╝██╔╝ ██╗███████╗███████║
		//  ╚═╝     ╚══════╝ ╚═════╝ ╚═╝  ╚═╝╚══════╝╚══════╝
		//												  
		public AlraVex.MovingPileModel reservedMovingPileFlat {get; protected set;}


		//																		
		//  ███╗   ███╗███████╗████████╗██╗  ██╗ ██████╗ ██████╗ ███████╗     
		//  ████╗ ████║██╔════╝╚══██╔══╝██║  ██║██╔═══██╗██╔══██╗██╔════╝     
		//  ██╔████╔██║█████╗     ██║   ███████║██║   ██║██║  ██║███████╗     
		//  ██║╚██╔╝██║██╔══╝     ██║   ██╔══██║██║   ██║██║  ██║╚════██║     
		//  ██║ ╚═╝ ██║███████╗   ██║   ██║  ██║╚██████╔╝██████╔╝███████║     
		//  ╚═╝     ╚═╝╚══════╝   ╚═╝   ╚═╝  ╚═╝ ╚═════╝ ╚═════╝ ╚══════╝     
		//																		
		public UndoManager (AlraVex.Player player, LimitedUsageModel limitedUsages =null)
		{
			this.boardModel = player.gameData.board;
			this.isEnabled = true;
			this.isBusy = false;
			undoHistory = new UndoHistory();
            this.limitedUsages = limitedUsages;

            this.player = player;
            // Listeners are added before the history reset, so the reset's
            // UndoButtonChangeState(false) goes out to an already wired board bus.
            AddListeners();
            ResetHistoryForUndo();

            // Undo takes its own moving pile from the board. If none is free, construction fails
            // with a UnityException.
            reservedMovingPileFlat = boardModel.GetFirstFreeMovingPile(true);
            if(reservedMovingPileFlat == null) {
                throw new UnityException("Hint cannot GetFirstFreeMovingPile. I Want My Own Pile!!");
            }
            reservedMovingPileFlat.SetReserved("undoFlat");
        }

		public bool isEnabled {get;private set;}
		public void Enable()
		{
			// Both Enable and Disable check the current state, so calling them twice does not add
			// or remove listeners twice.
			if (isEnabled == false)
			{
				isEnabled = true;
				AddListeners ();
			}
		}
		public void Disable()
		{
			if (isEnabled)
			{
				isEnabled = false;
                RemoveListeners ();
			}
		}

		//
		// GAME LOGIC
		//
		public bool HasAvailableMoves()
		{
			return undoHistory.HasAvailableMoves ();
		}

		//
		// EVENT HANDLERS
		//

		// At Deck Reset
		private void AtDeckReset(BoardChannel.DeckReset reachedEvent)
		{
			undoHistory.AddMoveToUndoHistory(new UndoData(boardModel.pileDraw, boardModel.pileDiscard, boardModel.pileDraw.cards));
			EnableUndoButton ();
		}

		private void SetTouchInputLocked(bool locked) {
			GameObject go = GameObject.Find ("TouchInputLayer");
			if (go != null) {
				UnityEngine.UI.Image input = go.GetComponent<UnityEngine.UI.Image> ();
				if (input != null) {
					this.Log ("unlock input", locked.ToString ());
					input.enabled = locked;
				}
			}
		}

		private void AtUndoAction(BoardChannel.UndoActionEvent e)
		{
			// A request is ignored when disabled, when an undo is still running, or while the
			// board is animating. It is also ignored when power-ups are blocked or limited uses
			// are spent. None of these cases touches the history.
			if (isEnabled == false || isBusy || boardModel.IsBoardBusyWithAnimation()) {
				Logger.Warn("Ignored undo touch because isEnabled:"+ isEnabled + " isBusy " + isBusy + " IsBoardBusyWithAnimation" + boardModel.IsBoardBusyWithAnimation());
				return;
			}
			if (boardModel.powerupBlockers > 0) {
				Logger.Warn("Ignored undo touch because powerupBlockers");
				return;
			}
            if(limitedUsages != null && limitedUsages.IsDepleted()) {
                Logger.Warn("Try to use undo but limitedUsages is deplated");
                return;
            }
            if (undoHistory.HasAvailableMoves()) {
				FireUndoEventWithData(undoHistory.GetNextAvailableUndoMove(), e.payIfLimited);
			} else {
				Logger.Warn("Ignored undo touch because NO HasAvailableMoves");
				// Asking for undo with an empty history also resets it, which sends
				// UndoButtonChangeState(false) so the button goes inactive.
				ResetHistoryForUndo ();
			}
		}

		private void FireUndoEventWithData(UndoData data, bool payIfLimited=true)
		{
			isBusy = true;
			// block board action

			if (data.originalDestination.pileType == AlraVex.CardPileType.Deck_Draw) {
				data.originalDestination.cards.Reverse ();
				foreach (AlraVex.Card card in data.originalDestination.cards) {
					card.TurnFaceUp (false);
				}
				if (boardModel.moveWithAnimations) {
					// The animated move gets a copy of the reversed list, and it uses the board's
					// deckResetMovingPile rather than this manager's reserved pile.
					var ev = new BoardChannel.MoveCardsFromPileToPileWithAnimation (new List<AlraVex.Card> (data.originalDestination.cards), data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false);
					ev.useReservedMovingPile = boardModel.deckResetMovingPile;
					boardModel.myBus.Publish (ev);

				} else {
					boardModel.myBus.Publish (new BoardChannel.MoveCardsFromPileToPile (data.originalDestination.cards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false));
				}
			
				boardModel.myBus.Publish (new BoardChannel.UndoDeckReset ());
				// unblock board action
				isBusy = false;
				return;
			}

			// The card that was revealed when the move was made is turned face down again before
			// the cards go back on top of it. The draw pile is excluded from this step.
			if (data.shouldTurnLastCardDownOnDestination && data.originalSource.pileType != AlraVex.CardPileType.Deck_Draw) {
				data.originalSource.TurnFaceDownLastCard ();
			}
          

			// On success, the callback confirms the undo, turns a card that came from the draw
			// pile face down again and charges one limited use. On failure, it restores the
			// source's top card and puts the entry back in the history. Both branches clear
			// isBusy.
			BoardChannel.AtFinish atFinish = (wasSuccessFull) => {
					if(wasSuccessFull) {
						boardModel.myBus.Publish (new BoardChannel.UndoActionEventValid());
						if (data.originalSource.pileType == AlraVex.CardPileType.Deck_Draw) {
							data.movedCards[0].TurnFaceDown ();
						}
                        if (limitedUsages != null && payIfLimited) {
                            limitedUsages.Use();
                            if (limitedUsages.IsDepleted()) {
                                DisableUndoButton();
                            }
                        }
                    } else {
						// if the card is not moveable we old state
						if (data.originalSource.pileType == AlraVex.CardPileType.Deck_Draw) {
							data.originalSource.TurnFaceDownLastCard ();
						} else if(data.shouldTurnLastCardDownOnDestination){
							data.originalSource.TurnFaceUpLastCard(false);
						}
						undoHistory.AddMoveToUndoHistory (data);
						EnableUndoButton();
					}
					// unblock board action
					isBusy = false;
				};
						

				
			// Without animations, the move is published right away and treated as successful.
			// There is no failure branch that puts the entry back in the history.
			if (boardModel.moveWithAnimations) {
				boardModel.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(data.movedCards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, atFinish, false));
			} else {
				boardModel.myBus.Publish (new BoardChannel.UndoActionEventValid());
				boardModel.myBus.Publish (new BoardChannel.MoveCardsFromPileToPile(data.movedCards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false));
				if (limitedUsages != null && payIfLimited) {
					limitedUsages.Use();
					if (limitedUsages.IsDepleted()) {
						DisableUndoButton();
					}
				}
				isBusy = false;
			}
		}

		/// <summary>
		/// Clears all recorded moves and greys out the button. Undo is then possible only after a
		/// new move is recorded.
		/// </summary>
		public void ResetHistoryForUndo()
		{
			undoHistory.ResetUndoHistory ();
			DisableUndoButton ();
		}

		private void EnableUndoButton()
		{
            // Once the limited uses are spent, the enable request is dropped, so the button stays
            // disabled.
            if(limitedUsages != null && limitedUsages.IsDepleted()) {
                return;
            }
            boardModel.myBus.Publish (new BoardChannel.UndoButtonChangeState (true));
		}

		private void DisableUndoButton()
		{
			boardModel.myBus.Publish (new BoardChannel.UndoButtonChangeState (false));
		}

		private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination reachedEvent)
        {
            // The order of checks matters. Moves before the deal are ignored, magic moves wipe the
            // history, and undo moves only refresh the button. A move whose last card the rules do
            // not allow to move from its new pile also wipes the history. Same-pile moves are
            // skipped, and only then is the move recorded.
            if (!boardModel.dealWasDone) {
                return;
            }

            if (reachedEvent.moveCardSource == BoardChannel.MoveCardSource.MAGIC) {
				ResetHistoryForUndo();
				return;
			}

			if (reachedEvent.moveCardSource == BoardChannel.MoveCardSource.UNDO) {
				boardModel.myBus.Publish (new BoardChannel.UndoButtonChangeState (undoHistory.HasAvailableMoves ()));
                return;
			}

			if (boardModel.cardRules.CardCanBeMovedFrom (reachedEvent.GetLastCard (), reachedEvent.pileTo) == false) {
				ResetHistoryForUndo ();
				return;
			}

			// ignore any move when the destination and source is the same
			if (reachedEvent.pileTo == reachedEvent.pileFrom) {
				return;
			}

			undoHistory.AddMoveToUndoHistory (new UndoData(reachedEvent));
			EnableUndoButton ();
		}

		public void AtSendToFoundationAnimationStarted (BoardChannel.SendToFoundationAnimationStarted e)
		{
			// The button is only disabled here. The finished handler is empty, so the button
			// becomes active again on the next recorded move.
			boardModel.myBus.Publish (new BoardChannel.UndoButtonChangeState (false));
		}

		public void AtSendToFoundationAnimationFinished (BoardChannel.SendToFoundationAnimationFinished e)
		{
		}

		private void AddListeners()
		{
			boardModel.myBus.AddListener<BoardChannel.UndoActionEvent>(this, AtUndoAction);
			boardModel.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
			boardModel.myBus.AddListener<BoardChannel.SendToFoundationAnimationStarted> (this, AtSendToFoundationAnimationStarted);
			boardModel.myBus.AddListener<BoardChannel.SendToFoundationAnimationFinished> (this, AtSendToFoundationAnimationFinished);

			// in the board model bus else windows get no event after this object is remove from destroyed
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}

		private void RemoveListeners()
		{
			this.boardModel.myBus.RemoveAllListeners (this);
			// in the board model bus else windows get no event after this object is remove from destroyed
			EventBus.Instance.RemoveAllListeners (this);
		}

		#region AT SCREEN STATE CHANGED

		public void AtPauseGame(GameChannel.PauseGame e) {
			// Pause and resume only flip isEnabled and leave the listeners in place, so undo
			// requests during a pause are ignored rather than missed.
			isEnabled = false;
		}
		
		public void AtResumeGame(GameChannel.ResumeGame e) {
			isEnabled = true;
		}

		public void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
			try
			{
				// Stop drops limitedUsages and unsubscribes from both buses. An exception during
				// this teardown is logged and not rethrown.
				isEnabled = false;
                limitedUsages = null;
                RemoveListeners();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

        #endregion

		
		public override string ToString()
		{
			return "UndoManager enabled = " + isEnabled + " for player " + player + " has " + undoHistory.GetAvailableMovesCount() +" available undo moves";
		}
	}
}
