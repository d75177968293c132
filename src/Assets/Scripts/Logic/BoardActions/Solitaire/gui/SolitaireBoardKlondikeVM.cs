using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace AlraVex
{
	/// <summary>
	/// The view of one Klondike board: builds a pile view for every pile of the model when the board prefabs are attached
	/// (SolitaireChannel.Attached*), deals on SolitaireChannel.StartDeal, creates the card views on
	/// BoardChannel.GenerateCardsAfterDeal and moves the card views when the model says so (UpdateMoveCardViewsFromPileToPile).
	/// Subclasses add the listeners (AttachModel) and the power-up and widget wiring.
	/// </summary>
	public abstract class SolitaireBoardKlondikeVM : MHMonoBehaviour
	{
		protected SolitaireBoardModel boardModel;
		/// <summary>
		/// While false, the AutoWinRunner waits instead of sending cards.
		/// </summary>
		public bool isEnabled = true;
		public int touchCardBlockers = 0;

		public SolitaireBoardViewPrefabs viewPrefabs;
		public SolitaireBoardPileController pileController;
		public SolitaireBoardPileAnimator pileAnimator;
		public SolitaireBoardCardAnimator cardAnimator;
		public DeckDrawAfterReset deckDrawAfterReset;
		public GameObject animationLayer;

		/// <summary>
		/// Keyed by model so that moves reported by the model find their views; a pile or card with
		/// no entry is skipped in lookups.
		/// </summary>
		public Dictionary<CardPileModel, CardPileViewModel> pileModelToViewModel = new Dictionary<CardPileModel, CardPileViewModel>();
		public Dictionary<Card, CardViewModel> cardModelToViewModel = new Dictionary<Card, CardViewModel>();

		/// <summary>
		/// Starting capacities only; the actual counts come from the model.
		/// </summary>
		public Dictionary<CardSuit, CardPileViewModel> pileFoundationsView = new Dictionary<CardSuit, CardPileViewModel>(4);
		public List<CardPileViewModel> pilesTableauView = new List<CardPileViewModel>(7);
		public CardPileViewModel pileDiscardView;
		public CardPileViewModel pileDrawView;
		public List<CardPileViewModel> pilesMovingView = new List<CardPileViewModel>(8);

		public SolitaireBoardModel getModel()
		{
			return boardModel;
		}

		/// <summary>Finds the board components (prefabs, controller, animators) and clears the view maps.</summary>
		public virtual void Init()
		{
		}

		/// <summary>Whether a dragged pile may be placed at this world position.</summary>
		public virtual bool isInBoundries(Vector3 position)
		{
			return true;
		}

		public virtual void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal = null)
		{
			boardModel = newBoardModel;
		}

		protected virtual void AttachCustomListeners()
		{
		}

		#region Pile views
		protected CardPileViewModel AttachPileView(CardPileViewModel pileView, CardPileModel pileModel)
		{
			// A missing view throws, so a prefab without the expected child stops the attach at
			// once.
			if (pileView == null) {
				throw new UnityException("SolitaireBoardKlondikeVM: no pile view for " + pileModel);
			}
			pileView.gameObject.SetActive(true);
			// the pile's tap input (deck reset, empty pile hints) reaches the board through this view
			DrawTouchInput drawInput = pileView.GetComponent<DrawTouchInput>();
			if (drawInput != null) {
				drawInput.boardViewModel = this;
			}
			pileView.AttachModel(pileModel);
			// Attaching the same pile model again replaces its entry.
			pileModelToViewModel[pileModel] = pileView;
			return pileView;
		}

		public void AtAttachedFoundation(SolitaireChannel.AttachedFoundation e)
		{
			foreach (KeyValuePair<CardSuit, FoundationPileModel> kv in boardModel.pileFoundations) {
				var pileView = AttachPileView(viewPrefabs.FillFoundation(e.view, kv.Key), kv.Value);
				pileFoundationsView[kv.Key] = pileView;
			}
		}

		/// <summary>Tableau pile i goes in the child "Pile&lt;i+1&gt;" of the attached tableau prefab.</summary>
		public virtual void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
		{
			// Cleared first, so attaching again does not append a second set of views.
			pilesTableauView.Clear();
			for (int i = 0; i < boardModel.pilesTableau.Count; i++) {
				// For example, tableau pile 0 fills the child Pile1.
				var pileView = AttachPileView(viewPrefabs.FillPileTableau(e.view, i + 1), boardModel.pilesTableau[i]);
				pilesTableauView.Add(pileView);
			}
		}

		public void AtAttachedDrawAndDiscard(SolitaireChannel.AttachedDrawAndDiscard e)
		{
			pileDrawView = AttachPileView(viewPrefabs.FillPileDraw(e.view), boardModel.pileDraw);
			pileDiscardView = AttachPileView(viewPrefabs.FillPileDiscard(e.view), boardModel.pileDiscard);
		}

		public virtual void AtAttachedMovingLayer(SolitaireChannel.AttachedMovingLayer e)
		{
			// Cleared first, so attaching again does not append a second set of moving views.
			pilesMovingView.Clear();
			foreach (MovingPileModel movingPile in boardModel.pileMovingFamily) {
				var pileView = AttachPileView(viewPrefabs.FillPileMoving(e.view), movingPile);
				pilesMovingView.Add(pileView);
			}
		}
		#endregion

		#region Deal and cards
		/// <summary>Starts the board helpers (they need the pile views), then deals the model.</summary>
		public void AtStartDeal(SolitaireChannel.StartDeal e)
		{
			// Each helper is optional, and a missing one is skipped.
			if (pileController != null) {
				pileController.Init(this);
			}
			if (pileAnimator != null) {
				pileAnimator.boardViewModel = this;
				pileAnimator.solitaireBoardBus = boardModel.myBus;
				pileAnimator.Init();
			}
			if (cardAnimator != null) {
				cardAnimator.boardViewModel = this;
			}
			if (deckDrawAfterReset != null) {
				deckDrawAfterReset.AttachBoard(this);
			}
			// The model deals last, once every helper knows this view.
			boardModel.StartDeal();
		}

		public void AtGenerateCards(BoardChannel.GenerateCardsAfterDeal e)
		{
			StartCoroutine(GenerateCardsAfterDeal());
		}

		/// <summary>
		/// Creates a card view for every card of every pile that has a view, in pile order, then lets the piles lay them out.
		/// </summary>
		public virtual IEnumerator GenerateCardsAfterDeal()
		{
			foreach (CardPileModel pile in boardModel.allPiles) {
				CardPileViewModel pileView;
				// Piles with no attached view, or with no cards, get no card views.
				if (!pileModelToViewModel.TryGetValue(pile, out pileView) || pile.cards.Count == 0) {
					continue;
				}
				var views = new List<CardViewModel>(pile.cards.Count);
				foreach (Card card in pile.cards) {
					CardViewModel cardView = viewPrefabs.FillCard(pileView.gameObject);
					cardView.gameObject.SetActive(true);
					cardView.AttachModel(card);
					CardViewInput input = cardView.gameObject.GetComponent<CardViewInput>();
					if (input != null) {
						input.solitaireBoardBus = boardModel.myBus;
						input.boardViewModel = this;
					}
					// Later moves find a card's view only through this map.
					cardModelToViewModel[card] = cardView;
					views.Add(cardView);
				}
				pileView.AddCardViews(views);
			}

			// Arranging is switched on only after every card view exists, then forced once for
			// each pile.
			foreach (CardPileViewModel pileView in pileModelToViewModel.Values) {
				pileView.canArrangeCards = true;
				pileView.ForceArrangeCards();
			}

			// BoardGeneratedCards is published one frame after the views were made and arranged.
			yield return null;
			boardModel.myBus.Publish(new BoardChannel.BoardGeneratedCards());
		}

		/// <summary>The model moved cards: move their views from the source pile view to the destination pile view.</summary>
		public virtual void AtUpdateMoveCardViewsFromPileToPile(BoardChannel.UpdateMoveCardViewsFromPileToPile e)
		{
			var views = GetCardViews(e.sentCards);
			CardPileViewModel fromView;
			// Either pile may have no view, in which case that side is skipped.
			if (pileModelToViewModel.TryGetValue(e.fromPile, out fromView)) {
				fromView.RemoveCardViews(views);
			}
			CardPileViewModel toView;
			if (pileModelToViewModel.TryGetValue(e.toPile, out toView)) {
				toView.AddCardViews(views);
			}
		}

		/// <summary>An animated move starts: tell the moving cards' views (flip, grow), with the views filled in the event.</summary>
		public void AtMoveCardsFromPileToPileStart(BoardChannel.MoveCardsFromPileToPileStart e)
		{
			// The event is filled in place, so listeners that run after this one see the views as
			// well.
			e.sentCardsVM = GetCardViews(e.sentCards);
			// A pile with no view leaves its field null.
			pileModelToViewModel.TryGetValue(e.fromPile, out e.fromPileVM);
			pileModelToViewModel.TryGetValue(e.toPile, out e.toPileVM);
			foreach (CardViewModel view in e.sentCardsVM) {
				view.AtMoveCardsFromPileToPileStart(e);
			}
		}

		protected List<CardViewModel> GetCardViews(List<Card> cards)
		{
			var views = new List<CardViewModel>(cards.Count);
			foreach (Card card in cards) {
				CardViewModel view;
				// Null cards and cards without views are left out, so the list may be shorter than
				// cards.
				if (card != null && cardModelToViewModel.TryGetValue(card, out view)) {
					views.Add(view);
				}
			}
			return views;
		}

		/// <summary>No "wrong move" feedback any more (used when the cards are sent home automatically).</summary>
		public void DisableWrongMoves()
		{
			foreach (Card card in cardModelToViewModel.Keys) {
				card.sendWrongMoveEvent = false;
			}
		}
		#endregion

		/// <summary>Gives the card views, then the pile views, back to their pools.</summary>
		public virtual void ReleaseObjectsToPools()
		{
			// A copy is iterated, so the loop stays valid even if releasing a view touches the
			// map.
			foreach (CardViewModel cardView in new List<CardViewModel>(cardModelToViewModel.Values)) {
				// Views that no longer hold a card are not released.
				if (cardView != null && cardView.GetCard() != null) {
					cardView.ReleaseObject();
				}
			}
			cardModelToViewModel.Clear();

			// Pile views are released only after the card views they held.
			foreach (CardPileViewModel pileView in new List<CardPileViewModel>(pileModelToViewModel.Values)) {
				if (pileView != null && pileView.GetModel() != null) {
					pileView.ReleaseObject();
				}
			}
			pileModelToViewModel.Clear();
			pileFoundationsView.Clear();
			pilesTableauView.Clear();
			pilesMovingView.Clear();
			pileDrawView = null;
			pileDiscardView = null;
		}
	}
}
