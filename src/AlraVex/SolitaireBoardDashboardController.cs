/*
 * Drives keyboard, button and swipe play on the solitaire board. It listens on the global game bus
 * and the board bus, and after each move or face-up turn it rebuilds, for every pile view, an
 * ordered list of cards that can be selected. It then has the selector pick a card in the
 * navigator's current pile. The navigator and selector are created in Init and call back into the
 * public query methods to walk those lists. Inputs become simulated touches on cards, on the magic
 * button or the undo button, or board-bus events. Every input handler does nothing until StartGame
 * arrives and again after TheGameHasFinished.
 */
using Jalbelio.Dashboard;
using Jalbelio.MHInput;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlraVex
{
	public class SolitaireBoardDashboardController : ButtonDashboard, IEventSystemHandler, ISwipeHandler, IButtonHandler {

        /// <summary>
        /// Key used to fetch the shared EventSystemDashboard from
        /// EventSystemDashboard.instancesByTag in Init.
        /// </summary>
        private const string dashboardId = "mainDashboard";
        protected EventSystemDashboard eventSystemDashboard;
        /// <summary>
        /// Normaly would be constructed here.
        /// But the board game is inserted at runtime.
        /// </summary>
        protected SolitaireBoardKlondikeVM boardViewModel;
        public SolitaireBoardDashboardNavigation navigator { get; private set; }
        public SolitaireBoardDashboardSelector selector { get; private set; }
        public Jalbelio.Events.IEventBus boardBus { get; private set; }
        private MagicButton magicButton;
        private UndoPowerUp.IUndoButton undoButton;

        /// <summary>
        /// Gate for all listeners and inputs. It is set by StartGame and cleared by
        /// TheGameHasFinished.
        /// </summary>
        private bool gameStarted = false;

        /// <summary>
        /// Maps each pile view to its selectable cards in the order they are stepped through with
        /// up/down. It is cleared and refilled on every UpdateBoard.
        /// </summary>
        protected System.Collections.Generic.Dictionary<CardPileViewModel, System.Collections.Generic.List<Card>> possibleMoves 
            = new System.Collections.Generic.Dictionary<CardPileViewModel, System.Collections.Generic.List<Card>>(20);

		void Start() {
            base.Start();
            // StartGame is subscribed before Init, so a start event is never missed between the
            // two. AtGameStart still relies on navigator, which Init creates.
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
			Init();
		}
        private void OnDestroy() {
            // Only listeners on the global bus are removed here.
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        }

		public void Init() {
			boardViewModel = this.GetComponent<SolitaireBoardKlondikeVM>();
			// boardBus must be set before AttachListeners and before the selector publishes shadow
			// events on it.
			boardBus = boardViewModel.getModel().myBus;
            navigator = new SolitaireBoardDashboardNavigation(boardViewModel, this);
            selector = new SolitaireBoardDashboardSelector(boardViewModel, this);
            eventSystemDashboard = EventSystemDashboard.instancesByTag[dashboardId];
			AttachListeners();
		}
		private void AttachListeners() {
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinish);
            boardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachedDestination);
            boardBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AfterCardTurnFace);
            boardBus.AddListener<BoardChannel.TouchCardSucceded>(this, atTouchCardSucceded);
            boardBus.AddListener<BoardChannel.TouchCardFailed>(this, atTouchCardFailed);
            boardBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>>(this, AtConnectPowerUp);
            boardBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>>(this, AtConnectPowerUp);
		}


        #region listeners
        private void AfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e) {
            if(!gameStarted) {
                return;
            }
            // A card landing on the discard pile moves the cursor there, so the next UpdateBoard
            // selects from the discard pile.
            if(e.pileTo.pileType == CardPileType.Deck_Discard) {
                this.navigator.SetCurrentPile(boardViewModel.pileDiscardView);
            }
            bool updateToLastCardOfPile = true;
            // A player move onto the draw pile keeps the cursor where it is even if that pile has
            // no move. Every other move lets UpdateBoard search sideways for a pile that does.
            if(e.pileTo.pileType == CardPileType.Deck_Draw && e.moveCardSource == BoardChannel.MoveCardSource.PLAYER_INPUT) {
                updateToLastCardOfPile = false;
            }
            UpdateBoard(updateToLastCardOfPile);
        }
        /// <summary>
        /// Selectors needs update is if a card turns back from face down to face up.
        /// </summary>
        /// <param name="e"></param>
        private void AfterCardTurnFace(BoardChannel.AfterCardTurnFace e) {
            // Turning a card face down changes no selectable card, so only face-up turns trigger a
            // rebuild.
            if(!gameStarted || e.card.IsFaceDown()) {
                return;
            }
            UpdateBoard();
        }
        private void AtGameStart(GameChannel.StartGame e) {
            gameStarted = true;
            this.navigator.SetCurrentToDefault();
            UpdateBoard();
        }
        private void AtGameFinish(GameChannel.TheGameHasFinished e) {
            gameStarted = false;
        }
        /// <summary>
        /// Reacts only when the touched card is the one currently selected. It clears that
        /// selection, then rebuilds and reselects.
        /// </summary>
        private void atTouchCardSucceded(BoardChannel.TouchCardSucceded ev) {
            if(selector == null || selector.GetCurrentSelectedCard() != ev.cardViewModel.GetCard() || !gameStarted) {
                return;
            }
            selector.DeselectCurrentCard();
            // if its not, then it means that another card was selected, so above update gets all good.
            UpdateBoard();
        }
        private void atTouchCardFailed(BoardChannel.TouchCardFailed ev) {
            if(selector == null || selector.GetCurrentSelectedCard() != ev.cardViewModel.GetCard() || !gameStarted) {
                return;
            }
            // Plays the "INVALID" animations under the rejected card's object.
            AnimationHelper.StartAllAnimationsInChildren(ev.cardViewModel.gameObject, "INVALID");
        }
        private void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic> e) {
            // These references stay null until the matching power-up is connected, so every use of
            // them checks for null first.
            magicButton = e.prefabInstance.GetComponentInChildren<MagicButton>();
        }

        private void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo> e) {
            undoButton = e.prefabInstance.GetComponentInChildren<UndoPowerUp.IUndoButton>();
        }
        #endregion

        #region work
        /// <summary>
        /// Every pile view gets an entry, even an empty list, so the later dictionary lookups find
        /// a key. Tableau-type piles start with GetFirstVisibleCard. They then add each face-up
        /// card that PileViewFinder places on a non-foundation pile, skipping duplicates. The
        /// discard pile contributes only its top card. Other pile types keep empty lists.
        /// </summary>
        private void CalculatePossibleMoves() {
            possibleMoves.Clear();
            CardPileModel solution;
            CardPileViewModel view;
            foreach (CardPileModel p in boardViewModel.pileModelToViewModel.Keys) {
                view = boardViewModel.pileModelToViewModel[p];
                possibleMoves[view] = new System.Collections.Generic.List<Card>(3);
                switch(p.pileType) {
                    case (CardPileType.Pile):
                        Card lastCardThatIsVisible = p.GetFirstVisibleCard();
                        if(lastCardThatIsVisible != null) {
                            possibleMoves[view].Add(lastCardThatIsVisible);
                        }
                        foreach (Card c in p.cards) {
                            if(c.IsFaceUp()) {
                                solution = PileViewFinder.GetPileSolutionForCardView(boardViewModel.getModel(), p, c);
                                // For example, with face-up 9, 8, 7 where only 8 has a tableau
                                // target, the list is [9, 8]. The first visible card is always
                                // kept first even without a target.
                                if(solution != null && solution.pileType != CardPileType.Foundation && !possibleMoves[view].Contains(c)) {
                                    possibleMoves[view].Add(c);
                                }
                            }
                        }
                        break;
                    case (CardPileType.Deck_Discard):
                        Card c2 = p.GetLastCard();
                        if(c2 != null) {
                            possibleMoves[view].Add(c2);
                        }
                        break;
                }
            }
        }

        /// <param name="autoMoveIfEmpty">if set to <c>true</c> if the current pile selected is empty 
        /// automatically change pile until a nonepmty one is found or the initial one is iterated completly. 
        /// Should always be true in usual game, but in the very begginning in some games a card is not there</param>
        private void UpdateBoard(bool autoMoveIfEmpty = true) {
            CalculatePossibleMoves();
            // This selects from the current pile, or deselects if that pile has no move.
            this.selector.SelectFirstMoveFromPile(navigator.GetCurrentPile());
            bool moveIfEmpty = (selector.GetCurrentSelectedCard() == null);
            // If nothing was selected, it tries one step right, and then one step left if right
            // also found nothing. Each step skips piles without moves.
            if(autoMoveIfEmpty && moveIfEmpty) {
                this.navigator.MoveInDirection(MoveDirection.Right);
                if(selector.GetCurrentSelectedCard() == null) {
                    this.navigator.MoveInDirection(MoveDirection.Left);
                }
            }
        }

        private void AtSubmit(MainPlayerInputChannel.Submit e) {
            if(!gameStarted) {
                return;
            }
            if(boardViewModel == null) {
                return;
            }
            // A click touches the selected card's object. A long click goes through the undo
            // button. Every state is also forwarded to the undo button so its visuals follow the
            // input.
            if(e.buttonState == ButtonState.OnClick) {
                Card c = selector.GetCurrentSelectedCard(); 
                if(c != null) {
                    StartCoroutine(eventSystemDashboard.SimulateTouch(boardViewModel.cardModelToViewModel[c].gameObject));
                }
            }
            if(e.buttonState == ButtonState.OnLongClick) {
                Undo();
            }
            if(undoButton != null) {
                ForwardButtonEvents(undoButton.GetGameObject(), new ButtonEventData(EventSystem.current, e.buttonState, e.actionName));
            }
        }

        public void OnButton(ButtonEventData eventData) {
            if(!gameStarted) {
                return;
            }
			// Magic and Undo forward every state to their buttons, but act only on release.
			// PlayPause also drives the magic button, but acts on click. Unknown action names are
			// ignored.
			switch(eventData.actionName) {
				case ("Magic"):
                    if(magicButton != null) {
                        ForwardButtonEvents(magicButton.gameObject, eventData); 
                    }
                    if(eventData.buttonState == ButtonState.OnRelease) {
                        UseMagic();
                    }
                    break;
				case ("Undo"):
                    if(undoButton != null) {
					   ForwardButtonEvents(undoButton.GetGameObject(), eventData);
                    }
                    if(eventData.buttonState == ButtonState.OnRelease) {
						Undo();
                    }
					break;
				case ("Draw"):
                    if(eventData.buttonState == ButtonState.OnRelease) {
                        DrawCard();
                    }
					break;
                case ("PlayPause"):
                    if(magicButton != null) {
                        ForwardButtonEvents(magicButton.gameObject, eventData); 
                    }
                    if(eventData.buttonState == ButtonState.OnClick) {
                        UseMagic();
                    }
                    break;
			}
		}
		public void OnSwipe(SwipeEventData e) {
            if(!gameStarted) {
                return;
            }
			if(e.direction == MoveDirection.Up) {
                // Unlike the Undo button, a swipe up publishes the undo event on the board bus
                // directly, without touching the undo button.
                boardBus.Publish(new BoardChannel.UndoActionEvent(true));
			}
			if(e.direction == MoveDirection.Down) {
				DrawCard();
			}
		}
		private void ForwardButtonEvents(GameObject receiver, ButtonEventData eventData) {
			if(receiver == null) {
				return;
			}
			// Every IButtonHandler component on the receiver gets the same event data.
			IButtonHandler[] handlers = receiver.GetComponents<IButtonHandler>();
			if(handlers == null || handlers.Length == 0) {
				return;
			}
			foreach(IButtonHandler b in handlers) {
				b.OnButton(eventData);
			}
		}
		private void UseMagic() {
			if(magicButton != null) {
				StartCoroutine(eventSystemDashboard.SimulateTouch(magicButton.gameObject));
			}
		}
		private void Undo() {
			if(undoButton != null) {
				StartCoroutine(eventSystemDashboard.SimulateTouch(undoButton.GetGameObject()));
			}
		}

		private void DrawCard() {
            if(!gameStarted) {
                return;
            }
            // An empty draw pile publishes a player deck reset. Otherwise the top draw card is
            // touched like a player tap.
            if(boardViewModel.pileDrawView.GetModel().cards.Count == 0) {
                boardBus.Publish<BoardChannel.DeckReset>(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.PLAYER_INPUT, false));
            } else {
                Card pileTipCard = boardViewModel.pileDrawView.GetModel().GetLastCard();
                if(pileTipCard != null) {
                    StartCoroutine(eventSystemDashboard.SimulateTouch(boardViewModel.cardModelToViewModel[pileTipCard].gameObject));
                }
            }
		}
        #endregion

        #region querys for steering
        public virtual int GetNumberOfMovesForPile(CardPileViewModel pile) {
            // This returns 0 while possibleMoves is empty, such as before the first rebuild.
            // Otherwise the pile must be a key of the dictionary.
            if(pile == null || possibleMoves == null || possibleMoves.Count == 0) {
                return 0;
            }
            return this.possibleMoves[pile].Count;
        }
        public virtual Card GetFirstMoveForPile(CardPileViewModel pile) {
            if(pile == null || possibleMoves == null || possibleMoves.Count == 0) {
                return null;
            }
            if(this.possibleMoves[pile].Count > 0) {
                return this.possibleMoves[pile][0];
            }
            return null;
        }
        public virtual Card GetLastMoveForPile(CardPileViewModel pile) {
            if(pile == null || possibleMoves == null || possibleMoves.Count == 0) {
                return null;
            }
            if(this.possibleMoves[pile].Count > 0) {
                return this.possibleMoves[pile][this.possibleMoves[pile].Count-1];
            }
            return null;
        }

        /// <summary>
        /// Returns null if some move is not found
        /// </summary>
        /// <returns>The next move for pile.</returns>
        public virtual Card GetNextMoveForPile(CardPileViewModel pile, Card currentCard, MoveDirection upOrDown) {
            // Down steps to the next index and Up to the previous one. With [A, B, C] and B
            // current, Down gives C and Up gives A. With C current, Down gives null. A card no
            // longer in the list falls back to the first move.
            int indexOfCurrentCard = possibleMoves[pile].IndexOf(currentCard);
            if(indexOfCurrentCard == -1) {
                Logger.Warn("GetNextMoveForPile but the currentt card is no longer here.");
                return GetFirstMoveForPile(pile);
            }
            int indexOfReturnable = -1;
            switch (upOrDown) {
                case MoveDirection.Down:
                    indexOfReturnable = possibleMoves[pile].IndexOf(currentCard) + 1;
                    break;
                case MoveDirection.Up:
                    indexOfReturnable = possibleMoves[pile].IndexOf(currentCard) - 1;
                    break;
                default:
                    throw new UnityException("GetNextMoveForPile - piles are vertical, must have up or down because logic.");
            }
            if(indexOfReturnable < 0 || indexOfReturnable >= possibleMoves[pile].Count) {
                return null;
            }
            return possibleMoves[pile][indexOfReturnable];
        }
        #endregion

        #region Selectable Implementation
        /// <summary>
        /// Up and down stay inside this selectable.
        /// </summary>
        public override UnityEngine.UI.Selectable FindSelectableOnDown() {
            return null;
        }
        public override UnityEngine.UI.Selectable FindSelectableOnUp() {
            return null;
        }
        /// <summary>
        /// Left and right move the card cursor through the navigator and return null, so Unity's
        /// navigation never moves focus off this dashboard.
        /// </summary>
        public override UnityEngine.UI.Selectable FindSelectableOnLeft() {
            if(!gameStarted) {
                return null;
            }
            this.navigator.MoveInDirection(MoveDirection.Left);
            return null;
        }

        public override UnityEngine.UI.Selectable FindSelectableOnRight() {
            if(!gameStarted) {
                return null;
            }
            this.navigator.MoveInDirection(MoveDirection.Right);
            return null;
        }
        #endregion

        #region IPointerClickHandler Implementation
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
            if(!gameStarted) {
                return;
            }
            // A pointer click acts as a submit click.
            AtSubmit(new MainPlayerInputChannel.Submit(ButtonState.OnClick));
        }
        #endregion
    }
}
