/*
 * Keeps the single selected card and its visual state. On selection it highlights the card and the
 * visible cards after it in its pile, and publishes an AddShadow event on the board bus. On
 * deselection it clears every highlight and publishes RemoveShadow. The controller and navigator
 * drive it through SelectFirstMoveFromPile, SelectCard and DeselectCurrentCard, and it reads back
 * their current pile and move lists.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;

namespace AlraVex {
	public class SolitaireBoardDashboardSelector : MHObject {
		/// <summary>
		/// Filled lazily in Transition, one SelectableStateGraphic per card seen.
		/// </summary>
		protected Dictionary<Card, SelectableStateGraphic> cacheState = new Dictionary<Card, SelectableStateGraphic>(52);
		protected SolitaireBoardKlondikeVM boardViewModel;
		protected Card currentCard;
        protected SolitaireBoardDashboardController fatherController;
        /// <summary>
        /// Cards currently in the Highlighted state. UnHighlightCard removes entries, so loops
        /// iterate over a copy.
        /// </summary>
        protected List<Card> highlightedCards = new List<Card>(10);
		public SolitaireBoardDashboardSelector(SolitaireBoardKlondikeVM boardViewModel, SolitaireBoardDashboardController fatherController) {
			this.boardViewModel = boardViewModel;
            this.fatherController = fatherController;
		}
		public Card GetCurrentSelectedCard() {
			return currentCard;
		}
		#region selection
		public void UnHighlightCardsNotFromPile(CardPileViewModel fromPile) {
			List<Card> toUnhighlight = new List<Card>(highlightedCards);
			foreach(Card c in toUnhighlight) {
				// Highlights are kept only for cards whose pile model is the given pile's model.
				if(boardViewModel.getModel().cardModelToPileModel[c] != fromPile.GetModel()) { 
					UnHighlightCard(c);
				}
			}
		}
		public void SelectFirstMoveFromPile(CardPileViewModel fromPile) {
			if(fromPile == null) {
				return;
			}
			Card movableCard = fatherController.GetFirstMoveForPile(fromPile);
			// SelectCard returns early for the card already selected, so reselecting the same
			// first move keeps its highlights.
			if(movableCard != null) {
				SelectCard(movableCard);
				UnHighlightCardsNotFromPile(fromPile);
			} else {
				// No card to move so deselect
				DeselectCurrentCard();
			}
		}
		#endregion
		public void SelectCard(Card newCard) {
            // A repeat selection is a no-op, so no second shadow is published.
            if(newCard == currentCard) {
                return;
            }
			DeselectCurrentCard();
			currentCard = newCard;

			//highlight all cards that can be moved from this card pile - basically from this card up
			foreach(Card c in boardViewModel.getModel().cardModelToPileModel[newCard].GetVisibleCardsAfter(newCard)) {
				HighlightCard(c);
			}
			// Shadow Selected Card.
			fatherController.boardBus.Publish<SolitaireBoardCardShadowsChannel.AddShadow>(
				new SolitaireBoardCardShadowsChannel.AddShadow(
					currentCard, 
					fatherController.navigator.GetCurrentPile().GetVisibleCardsBounds(boardViewModel.cardModelToViewModel[currentCard]), 
					boardViewModel.cardModelToViewModel[currentCard].transform)
				);
		}

		public void DeselectCurrentCard() {
			// With nothing selected, there is nothing to unhighlight and no shadow to remove.
			if(currentCard == null) {
				return;
			}
			List<Card> toUnhighlight = new List<Card>(highlightedCards);
			foreach(Card c in toUnhighlight) {
				UnHighlightCard(c);
			}
			fatherController.boardBus.Publish<SolitaireBoardCardShadowsChannel.RemoveShadow>(new SolitaireBoardCardShadowsChannel.RemoveShadow( currentCard ));
			currentCard = null;
		}

		protected void HighlightCard(Card c) {
			Transition(c, SelectableStateGraphic.SelectionState.Highlighted);
			highlightedCards.Add(c);
		}
		protected void UnHighlightCard(Card c) {
			Transition(c, SelectableStateGraphic.SelectionState.Normal);
			highlightedCards.Remove(c);
		}

		protected void Transition(Card c, SelectableStateGraphic.SelectionState newState) {
			if(c == null || this.boardViewModel == null || boardViewModel.gameObject == null) {
				return;
			}
			// A card whose view lacks SelectableStateGraphic throws the first time it is looked
			// up.
			if(!cacheState.ContainsKey(c)) {
				cacheState[c] = boardViewModel.cardModelToViewModel[c].gameObject.GetComponent<SelectableStateGraphic>();
				if(cacheState[c] == null) {
					throw new UnityEngine.UnityException("Card " + c + " object is missing SelectableStateGraphic");
				}
			}
			// The transition is skipped when the graphic is already in the target state.
			if(cacheState[c].currentState != newState) {
				cacheState[c].DoTransition(newState);
			}
		}
	}
}
