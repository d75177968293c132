/*
 * Moves the dashboard cursor between piles and between cards inside a pile. Piles sit on one row:
 * tableau piles at indexes 0 to Count-1, then the discard pile at index Count. Sideways moves skip
 * any pile for which the controller reports no moves. On a pile with more than one move, left and
 * right first step through its move list, in an order set by the direction the pile was entered
 * from. Only at the end of that list does the cursor leave the pile. Card choice is delegated to
 * the controller's selector.
 */
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.EventSystems;

namespace AlraVex {
	public class SolitaireBoardDashboardNavigation : MHObject {
		protected SolitaireBoardKlondikeVM boardViewModel;
        protected SolitaireBoardDashboardController fatherController;
		protected CardPileViewModel currentSelectedPile;
		/// <summary>
		/// Set only when MoveInDirection switches piles. SetCurrentPile and SetCurrentToDefault
		/// leave it as it was. MoveInDirection throws unless it is Left or Right when the current
		/// pile has more than one move.
		/// </summary>
		protected MoveDirection enteredCurrentPileFrom;
		protected int currentSelectedCardInPileIndex = -1;

		public SolitaireBoardDashboardNavigation(SolitaireBoardKlondikeVM boardViewModel, SolitaireBoardDashboardController fatherController) {
			this.boardViewModel = boardViewModel;
            this.fatherController = fatherController;
		}

		#region queries
		/// <summary>
		/// Gets the next pile to select.
		/// </summary>
		/// <returns>The next pile.</returns>
		/// <param name="currentSelectedPile">Current selected pile.</param>
		/// <param name="direction">Direction.</param>
		public virtual CardPileViewModel GetNextPile(CardPileViewModel currentSelectedPile, MoveDirection direction) {
			if (direction == MoveDirection.Left) {
				return GetLeftPile(currentSelectedPile);
			}
			if (direction == MoveDirection.Right) {
				return GetRightPile(currentSelectedPile);
			}
			return currentSelectedPile;
		}

	    public virtual CardPileViewModel GetLeftPile(CardPileViewModel currentSelectedPile) { 
			// A null pile counts as index 0, so there is no pile to its left. This scans down to
			// index 0 and returns the first pile with moves, or null.
			int currentPileIndex = (currentSelectedPile == null) ? 0 : GetPileIndex(currentSelectedPile);
			for (int i = currentPileIndex -1; i >= 0; i--) {
				CardPileViewModel pVM = GetPileFromindex(i);
                if(fatherController.GetNumberOfMovesForPile(pVM) > 0) {
					return pVM;
				}
			}
            return null; 
		}

		public virtual CardPileViewModel GetRightPile(CardPileViewModel currentSelectedPile) { 
			int currentPileIndex = (currentSelectedPile == null) ? 0 : GetPileIndex(currentSelectedPile);
			// The bound is inclusive and equals the tableau count, so the scan reaches the discard
			// pile. With 7 tableau piles it checks indexes up to 7, where 7 is the discard pile.
			for (int i = currentPileIndex +1; i <= GetPileMaxIndex(); i++) {
				CardPileViewModel pVM = GetPileFromindex(i);
                if(fatherController.GetNumberOfMovesForPile(pVM) > 0) {
					return pVM;
				}
			}
            return null; 
		}
        #endregion

        #region CurrentPile
        public CardPileViewModel GetCurrentPile() {
            return currentSelectedPile;
        }
        public void SetCurrentPile(CardPileViewModel CardPileVM) {
            currentSelectedPile = CardPileVM;
        }
        public void SetCurrentToDefault() {
            this.currentSelectedPile = boardViewModel.pilesTableauView[0];
        }
		#endregion

		#region stearing
		public virtual void MoveInDirection(MoveDirection direction) {
			// These flags are computed against the current pile before any move, and they decide
			// whether the step stays inside the pile.
			bool selectedCardIsfirstOfPile = (fatherController.selector.GetCurrentSelectedCard() == fatherController.GetFirstMoveForPile(GetCurrentPile()));
			bool selectedCardIslastOfPile = (fatherController.selector.GetCurrentSelectedCard() == fatherController.GetLastMoveForPile(GetCurrentPile()));
			bool pileHasMoreThanOneCard = (fatherController.GetNumberOfMovesForPile(GetCurrentPile()) > 1);
		    if(pileHasMoreThanOneCard) {
				MoveDirection relativeCableDirection = MoveDirection.None;
				// Continuing in the direction the pile was entered with steps Down the move list,
				// and reversing steps Up. Entered by Right with moves [9, 8, 7]: Right goes 9 to 8
				// to 7, then, at the last card, a further Right leaves for the next pile.
				switch(enteredCurrentPileFrom) {
					case (MoveDirection.Left):
						switch(direction) {
							case (MoveDirection.Left):
								relativeCableDirection = MoveDirection.Down;
								break;
							case (MoveDirection.Right):
								relativeCableDirection = MoveDirection.Up;
								break;
							default:
                                throw new UnityException("MoveInDirection currently supports only right/left;");
						}			
						break;
					case (MoveDirection.Right):
						switch(direction) {
							case (MoveDirection.Left):
								relativeCableDirection = MoveDirection.Up;
								break;
							case (MoveDirection.Right):
								relativeCableDirection = MoveDirection.Down;
								break;
							default:
								throw new UnityException("MoveInDirection currently supports only right/left;");
						}
						break;
					default:
						throw new UnityException("MoveInDirection currently supports only right/left;");
				}
		    	// Stepping Up from the first move or Down from the last move falls through to the
		    	// pile change below.
		    	if(selectedCardIsfirstOfPile && relativeCableDirection == MoveDirection.Up) {
                    // pass
		    	} else if (selectedCardIslastOfPile && relativeCableDirection == MoveDirection.Down) {
                    // pass
		    	} else {
		    		// if you were not in boundaries of cards in pile, casable logic, then select a new card in the pile.
			    	Card cPile = fatherController.GetNextMoveForPile(GetCurrentPile(), fatherController.selector.GetCurrentSelectedCard(), relativeCableDirection);
					if(cPile == null) {
						// With the boundary cases handled above, a selected card still in the list
						// always has a neighbour in that direction. A null here throws rather than
						// leaving no selection.
						throw new UnityException("Something is not right in the matrix - MoveInDirection - ladder");
					}
			    	fatherController.selector.SelectCard(cPile);
			    	return;
		    	}
		    }
	    	CardPileViewModel pile = GetNextPile(GetCurrentPile(), direction);
			// When no pile with moves exists in that direction, the cursor and selection stay
			// unchanged.
			if (pile == null || pile == GetCurrentPile()) { 
				return; 
			}
            SetCurrentPile(pile);
			// The entry direction is stored before selecting, so the next press on this pile is
			// mapped relative to it.
			enteredCurrentPileFrom = direction;
            fatherController.selector.SelectFirstMoveFromPile(GetCurrentPile());
		}

        #region helpers
        protected int GetPileMaxIndex() {
            return boardViewModel.pilesTableauView.Count;
        }
        protected int GetPileIndex(CardPileViewModel pileView) {
            // The discard pile maps to index Count, one past the last tableau pile.
            if(pileView.GetModel().pileType == CardPileType.Deck_Discard) {
                // if its the disacard it should be in the end
                return boardViewModel.pilesTableauView.Count;
            }
            // A pile not among the tableau views clamps to index 0.
            return Mathf.Max(0, boardViewModel.pilesTableauView.IndexOf(pileView));
        }
        protected CardPileViewModel GetPileFromindex(int index) {
            // Index Count is the inverse of GetPileIndex and returns the discard pile.
            if(index == boardViewModel.pilesTableauView.Count) {
                return boardViewModel.pileDiscardView;
            }
            return boardViewModel.pilesTableauView[index];
        }
        #endregion
		#endregion
	}
}
