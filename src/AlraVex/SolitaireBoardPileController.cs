/*
 * Handles player input for one Klondike board by listening on the board's event bus. A touch
 * either starts a drag, which moves the touched card into a moving pile reserved in Init and makes
 * that pile follow the pointer, or is a tap that asks PileViewFinder for a destination and
 * publishes the move. At the end of a drag, raycasts from the dragged card's corners collect
 * candidate piles, the card rules filter them, and the cards go to the first valid pile or back to
 * where they came from. Deck resets move the discard pile back onto the draw pile and count toward
 * enabling the new-game button. Drag state (dragCard, currentMovingPile, sourceMovingPile,
 * offsetAtDrag) is shared across handlers, and Init must run before any event arrives.
 */
using Jalbelio.Events;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlraVex
{

	public class SolitaireBoardPileController : Jalbelio.Base.MHMonoBehaviour
	{
        public bool isMoving { get; private set; }
        /// <summary>
        /// True from the start of a deck reset until its finish callback runs; while set, further
        /// resets and touches on the draw or discard piles are ignored.
        /// </summary>
        public bool isDeckResetRunning { get; private set; }

        protected IEventBus solitaireBoardBus;
        protected SolitaireBoardKlondikeVM boardViewModel;

        /// <summary>
        /// Deck resets started and not rolled back: raised in AtDeckReset, lowered when the reset's
        /// move fails or when an undo arrives while the count is still below the threshold.
        /// </summary>
        private int countDeckReset;
        /// <summary>
        /// Latched after EnableNewGameButton is published, so this controller publishes it at most
        /// once.
        /// </summary>
        private bool newGameEventSent;

        /// <summary>
        /// Set from the MovingPileStartDrag event and cleared when the drag ends: the moving pile
        /// view that follows the pointer.
        /// </summary>
        private CardPileViewModel currentMovingPile;
        /// <summary>
        /// The pile view the drag started from; a draw-pile source makes the drag handlers skip
        /// positioning and the end-drag move.
        /// </summary>
        private CardPileViewModel sourceMovingPile;

        /// <summary>
        /// With 2, condition 1 in AtCardsReachedDestination passes only when countDeckReset equals
        /// exactly 2.
        /// </summary>
        private int EnableNewGameButtonResetTimes = 2;
        /// <summary>
        /// Press position minus card position at drag start, subtracted on every drag step so the
        /// card keeps the point where it was grabbed. Example: a press at (5,3) on a card at (4,1)
        /// gives (1,2), and a pointer at (10,10) then puts the pile at (9,8).
        /// </summary>
        private Vector3 offsetAtDrag = Vector3.zero;

        /// <summary>
        /// The card view that started the current drag; non-null blocks new drag starts, and
        /// end-drag events from any other card are ignored.
        /// </summary>
        private CardViewModel dragCard;

        /// <summary>
        /// Reserved only for the local player, so the drag paths rely on Init having run for a
        /// local board.
        /// </summary>
        protected MovingPileModel movingPileReservedForDrag;


        /// <summary>
        /// When true, a drag also raises the model's powerupBlockers for as long as it lasts.
        /// </summary>
        public bool blockPowerupsWhileDrag = false;

        /// <summary>
        /// Sets the board and bus that every handler reads, then subscribes. For the local player
        /// it reserves a free moving pile for drags, throwing if none is free, and gives the
        /// deck-reset moving pile's view a deck behaviour.
        /// </summary>
        public void Init(SolitaireBoardKlondikeVM boardViewModel)
		{
            isDeckResetRunning = false;
            this.boardViewModel = boardViewModel;
            this.solitaireBoardBus = boardViewModel.getModel().myBus;
            AttachListeners();

            if (boardViewModel.getModel().player.isLocalPlayer)
            {
                movingPileReservedForDrag = boardViewModel.getModel().GetFirstFreeMovingPile(true);
                if (movingPileReservedForDrag == null)
                {
                    throw new UnityException("SolitaireBoardPileController cannot GetFirstFreeMovingPile");
                }
                movingPileReservedForDrag.SetReserved("drag");

                CardPileViewModel defaultMovingPileView = boardViewModel.pileModelToViewModel[boardViewModel.getModel().deckResetMovingPile];
                defaultMovingPileView.SetNewBehaviour(new CardPileViewBehaviourDeck(defaultMovingPileView.GetCardViews(), defaultMovingPileView));
            }
        }

		/// <summary>
		/// Subscribes all board-bus handlers plus a BeforeStopGame handler on the global bus;
		/// DetachListeners removes both sets by owner.
		/// </summary>
		public void AttachListeners ()
		{
			solitaireBoardBus.AddListener<BoardChannel.TouchCard>(this, AtTouchCard);
            solitaireBoardBus.AddListener<BoardChannel.RequestCardHighlight>(this, AtRequestCardHighlight);
            solitaireBoardBus.AddListener<BoardChannel.RequestCardDehighlight>(this, AtRequestCardDehighlight);
            solitaireBoardBus.AddListener<BoardChannel.RequestPileHighlight>(this, AtRequestPileHighlight);
            solitaireBoardBus.AddListener<BoardChannel.RequestPileDehighlight>(this, AtRequestPileDehighlight);
            solitaireBoardBus.AddListener<BoardChannel.MovingPileStartDrag>(this, AtMovingPileStartDrag);
            solitaireBoardBus.AddListener<BoardChannel.MovingPileDrag>(this, AtMovingPileDrag);
            solitaireBoardBus.AddListener<BoardChannel.MovingPileEndDrag>(this, AtMovingPileEndDrag);
            solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
            solitaireBoardBus.AddListener<BoardChannel.UndoDeckReset>(this, AtUndoDeckReset);
            solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);
            solitaireBoardBus.AddListener<BoardChannel.MoveCardFailed>(this, AtMoveCardFailed);
            solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);

            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);


        }
        
        private void DetachListeners()
        {
            solitaireBoardBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Runs after each finished card move and decides whether to publish EnableNewGameButton.
        /// It does nothing once the event was sent or before the deal, and acts only on boards that
        /// handle the button and are not using the opponent board.
        /// </summary>
        public void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            if (newGameEventSent) { return; }
            if (!boardViewModel.getModel().dealWasDone) { return; }

            if (boardViewModel.getModel().shouldHandleNewGameButton &&
                !boardViewModel.getModel().player.isUsingOpponentBoard)
            {
                // Condition 1: the count of deck resets equals the threshold exactly, e.g. when
                // the cards of the second reset land and countDeckReset is 2.
                if (countDeckReset == EnableNewGameButtonResetTimes)
                {
                    solitaireBoardBus.Publish(new BoardChannel.EnableNewGameButton());
                    newGameEventSent = true;
                    Log("SBPC", "new game reset button - OK - conditions 1");
                }
                else if (boardViewModel.getModel().player.isLocalPlayer &&
                    boardViewModel.getModel().pileDraw.GetCardsList().Count == 0 &&
                    boardViewModel.getModel().pileDiscard.GetCardsList().Count == 0)
                {
                    // Unlocks the new game button in case the engine failed to perform deckreset.
                    solitaireBoardBus.Publish(new BoardChannel.EnableNewGameButton());
                    newGameEventSent = true;
                    Log("SBPC", "new game reset button - OK - conditions 2");
                }
            }
        }

        /// <summary>
        /// Moves every discard card back onto the draw pile face down. A forced reset asks
        /// CanDoDeckReset with false instead of true. The method returns with no state changed if a
        /// reset is running, the model refuses, or any discard card still has a view in transit,
        /// and throws on a null card.
        /// </summary>
        public void AtDeckReset(BoardChannel.DeckReset deckReset)
        {

            if (isDeckResetRunning) { return; }

            if (!deckReset.forceDeckReset)
            {
                if (!boardViewModel.getModel().CanDoDeckReset(true))
                {
                    return;
                }
            }
            else
            {
                if (!boardViewModel.getModel().CanDoDeckReset(false))
                {
                    return;
                }
            }

            // A copy, so it can be reversed and used by the callback while the pile's own list
            // changes.
            List<Card> cardsToMove = new List<Card>(boardViewModel.getModel().pileDiscard.GetCardsList());

            foreach (Card card in cardsToMove)
            {
                if (card == null)
                {
                    throw new Exception("Try to deck reset but one card is null in pileDiscard.GetCardsList()");
                }

                // Checked for all cards before any is turned over, so an abort here leaves nothing
                // to undo.
                if (card.hasViewInTransit)
                {
                    return;
                }
            }

            foreach (Card card in cardsToMove)
            {
                card.TurnFaceDown();
            }

            // Flag and counter change only after every check passed; the callback puts them back
            // on failure.
            isDeckResetRunning = true;
            countDeckReset++;

            // Reversed so the cards reach the draw pile in the opposite order to the discard list.
            cardsToMove.Reverse();

            // On failure it lowers the counter and turns the cards face up again; in both cases it
            // clears isDeckResetRunning so a later reset can start.
            BoardChannel.AtFinish callbackSuccess = delegate (bool wasSuccess)
            {
                if (!wasSuccess)
                {
                    countDeckReset--;

                    foreach (Card card in cardsToMove)
                    {
                        card.TurnFaceUp(false);
                    }
                }

                isDeckResetRunning = false;
            };
         
            if (boardViewModel.getModel().moveWithAnimations)
            {
                BoardChannel.MoveCardsFromPileToPileWithAnimation moveCards = new BoardChannel.MoveCardsFromPileToPileWithAnimation(
                  cardsToMove,
                  boardViewModel.getModel().pileDiscard,
                  boardViewModel.getModel().pileDraw,
                  BoardChannel.MoveCardSource.PLAYER_INPUT,
                  callbackSuccess,
                  false
              );
                // Uses the deck-reset moving pile, which Init gave a deck behaviour, instead of a
                // free one.
                moveCards.useReservedMovingPile = boardViewModel.getModel().deckResetMovingPile;

                boardViewModel.getModel().myBus.Publish(moveCards);
                // Puts the moving pile's first card view last among its siblings so it draws over
                // the other cards; indexing [0] needs the pile view to hold a card view once the
                // publish returns.
                boardViewModel.pileModelToViewModel[boardViewModel.getModel().deckResetMovingPile].GetCardViews()[0].gameObject.transform.SetAsLastSibling();
            }
            else
            {
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(
                    cardsToMove,
                    boardViewModel.getModel().pileDiscard,
                    boardViewModel.getModel().pileDraw,
                    deckReset.moveCardSource,
                    false,
                    false,
                    false));

                // Without animations the move counts as done at once, so the callback runs with
                // success and clears the running flag straight away.
                callbackSuccess.Invoke(true);
            }
        }

        /// <summary>
        /// The count is lowered only while it is below the threshold. Example: 1 becomes 0, but 2
        /// stays 2 once it has reached the threshold.
        /// </summary>
        public void AtUndoDeckReset(BoardChannel.UndoDeckReset e)
        {
            if (countDeckReset < EnableNewGameButtonResetTimes)
            {
                countDeckReset--;
            }
        }

        /// <summary>
        /// Handles a touch on one of this board's cards, throwing for a card from another board.
        /// The touch is refused through e.callback(false) while a deck reset runs on a deck pile or
        /// while a visible card after it is in transit, and dropped without a callback while
        /// touches are blocked. Otherwise it starts a drag or acts as a tap.
        /// </summary>
        public void AtTouchCard(BoardChannel.TouchCard e)
        {
            Card card = e.touchedCard.GetCard();

            if (!boardViewModel.getModel().isMyCard(card))
            {
                throw new UnityException("PileController AtTouchCard but is not this boards card.");
            }

            if (boardViewModel == null || boardViewModel.getModel () == null)
            {
                Logger.Warn("PileController AtTouchCard  but board is null");
                return;
            }

			// AtMovingPileStartDrag raises touchCardBlockers for the length of a drag, so a touch
			// during a drag ends here.
			if (boardViewModel.touchCardBlockers > 0)
			{
				Logger.Warn("PileController AtTouchCard ignored - touchCardBlockers");
				return;
			}

            CardPileModel originalPile = boardViewModel.getModel().cardModelToPileModel[card];
            CardPileViewModel originalPileView = boardViewModel.pileModelToViewModel[originalPile];

            if (originalPile.pileType == CardPileType.Deck_Draw || originalPile.pileType == CardPileType.Deck_Discard)
            {
                if (isDeckResetRunning)
                {
                    Log("SBPC",   " Ignoring AtTouchCard " + e.touchedCard.GetCard() + " because isDeckResetRunning");
                    e.callback(false);

                    return;
                }
            }

            // A card still animating after the touched one would be picked up in mid-flight by a
            // drag or move, so the touch is refused.
            foreach (Card cardBelow in originalPile.GetVisibleCardsAfter(card)) 
            {
                if (cardBelow.hasViewInTransit)
                {
                    Log("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard() + " because a card below  hasViewInTransit");
                    e.callback(false);

                    return;
                }
            }




            // Drag start: refused while the reserved drag pile still holds cards or another drag
            // is active; otherwise the grip offset and dragCard are recorded first, because
            // AtMovingPileStartDrag reads dragCard.
            if (e.isStartDrag)
            {
                if (movingPileReservedForDrag.HasCards())
                {
                    Log("SBPC", " Ignoring isStartDrag " + e.touchedCard.GetCard() + " because movingPileReservedForDrag is has cards");
                    e.callback(false);
                    return;
                }

                CardPileViewModel movingPileView = boardViewModel.pileModelToViewModel[movingPileReservedForDrag];

                if (dragCard != null)
                {
                    Logger.Warn("SBP  Ignoring AtTouchCard " + e.touchedCard.GetCard() + " because dragCard is true");
                    e.callback(false);
                    return;
                }

                offsetAtDrag = new Vector3(e.pointerData.worldPositionPress.x, e.pointerData.worldPositionPress.y) - e.touchedCard.transform.position; ;

                dragCard = e.touchedCard;


                // A draw-pile card starts a drag that moves nothing: only the start event goes
                // out, and the drag and end-drag handlers then skip positioning and moves for this
                // source.
                if (originalPile.pileType == CardPileType.Deck_Draw)
                {
                    Log("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard() + " because CardPileType.Deck_Draw");
                    solitaireBoardBus.Publish(new BoardChannel.MovingPileStartDrag(originalPileView, movingPileView));
                    e.callback(true);
                    return;
                }

                // Puts the moving pile on the touched card with zero duration, so the lifted cards
                // appear where they lay.
                solitaireBoardBus.Publish(new BoardChannel.MovingPileAnimateTo(
                    movingPileReservedForDrag,
                    card,
                    0f // force animation time to 0
                    ));

                solitaireBoardBus.Publish(new BoardChannel.MovingPileStartDrag(originalPileView, movingPileView));

                e.callback(true);

                Log("SBPC", "Drag moved " + card + " to moving pile!");
                // Published after the drag start and the callback; this moves the touched card
                // into the reserved drag pile.
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, originalPile, movingPileReservedForDrag, BoardChannel.MoveCardSource.PLAYER_INPUT, false, false, false));
            }
            else
            {
                // Tap: a free moving pile is required, and PileViewFinder picks the destination;
                // null means no target, so the tap is refused.
                if (boardViewModel.getModel().GetFirstFreeMovingPile(true) == null)
                {
                    Log("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard() + " because ALL moving pile are busy");
                    e.callback(false);
                    return;
                }


                CardPileModel pile = PileViewFinder.GetPileSolutionForCardView(boardViewModel.getModel(),originalPile, card);

                if (pile == null)
                {
                    e.callback(false);
                }
                else if (boardViewModel.getModel().moveWithAnimations)
                {
                    solitaireBoardBus.Publish<BoardChannel.MoveCardsFromPileToPileWithAnimation>(
                        new BoardChannel.MoveCardsFromPileToPileWithAnimation(
                        card, originalPile,
                        pile,
                        BoardChannel.MoveCardSource.PLAYER_INPUT
                        ));
                }
                else
                {
                    solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(
                        card,
                        originalPile,
                        pile,
                        BoardChannel.MoveCardSource.PLAYER_INPUT,
                        false,
                        false,
                        false
                        ));
                }

            }
        }

        /// <summary>
        /// Highlights face-up cards outside the foundations and face-down cards on the draw pile;
        /// any other card is left as it is. A card from another board throws.
        /// </summary>
        public void AtRequestCardHighlight(BoardChannel.RequestCardHighlight e)
        {

            Card card = e.cardToHighlight.GetCard();

            if (!boardViewModel.getModel().isMyCard(card))
            {
                throw new UnityException("AtRequestCardHighlight but with a card from other board!");
            }

            CardPileModel originalPile = boardViewModel.getModel().cardModelToPileModel[card];
            if ((card.IsFaceUp() && originalPile.pileType != CardPileType.Foundation) ||
                (card.IsFaceDown() && originalPile.pileType == CardPileType.Deck_Draw))
            {
                card.SetHighlight(CardHighlight.HIGHLIGHTED);
            }
        }

        public void AtRequestCardDehighlight(BoardChannel.RequestCardDehighlight e)
        {
            Log("SBPC AtRequestDehighlight", e.cardToDehighlight.ToString());
            Card card = e.cardToDehighlight.GetCard();
            card.SetHighlight(CardHighlight.NOT_HIGHLIGHTED);
        }

        /// <summary>
        /// A null pile throws instead of being ignored.
        /// </summary>
        public void AtRequestPileHighlight(BoardChannel.RequestPileHighlight e)
        {
            if (e.pileToHighlight == null)
            {
                throw new UnityException("AtRequestPileHighlight with a null pile (maybe the game has ended?");
            }

            Log("SBPC AtRequestPileHighlight", e.pileToHighlight);
            var pileView = e.pileToHighlight;
            pileView.GetModel().SetHighlight(PileHighlight.HIGHLIGHTED);
        }

		public void AtRequestPileDehighlight(BoardChannel.RequestPileDehighlight e)
		{
			Log("SBPC AtRequestPileDehighlight", e.pileToDehighlight);
            var pileView = e.pileToDehighlight;
            pileView.GetModel().SetHighlight(PileHighlight.NOT_HIGHLIGHTED);
        }
 

        /// <summary>
        /// Records the pile pair for this drag and raises the blockers; each raise is matched by a
        /// lower in AtMovingPileEndDrag once an end event arrives for the same card. The log line
        /// reads dragCard, so AtTouchCard must set it before publishing the start.
        /// </summary>
        public void AtMovingPileStartDrag(BoardChannel.MovingPileStartDrag e)
        {
            Log("SBPC", "AtMovingPileStartDrag in pile controller for " + dragCard.GetCard());

            currentMovingPile = e.movingPileView;
            sourceMovingPile = e.sourcePileView;


            if (blockPowerupsWhileDrag)
            {
                boardViewModel.getModel().powerupBlockers++;
            }

            boardViewModel.touchCardBlockers++;
        }

        /// <summary>
        /// Places the moving pile at the pointer minus the grip offset. A position outside the
        /// board bounds is dropped, which leaves the pile at its last valid spot, and draw-pile
        /// drags never move.
        /// </summary>
        public void AtMovingPileDrag(BoardChannel.MovingPileDrag e)
        {
            var currentPointerPos = new Vector3(e.e.worldPositionCurrent.x, e.e.worldPositionCurrent.y);
            if (!boardViewModel.isInBoundries(currentPointerPos - offsetAtDrag)) return;
            if (currentMovingPile != null)
            {
                if (sourceMovingPile != null && sourceMovingPile.GetModel().pileType == CardPileType.Deck_Draw)
                {
                    return;
                }

                currentMovingPile.transform.position = currentPointerPos - offsetAtDrag;
            } else {
                Logger.Warn("AtMovingPileDrag but no moving pile currently selected");
            }
        }

        /// <summary>
        /// Ends a drag by finding the piles under the dragged card, keeping those the card rules
        /// accept, and publishing a move to the first one or a rollback to the source pile. All
        /// drag state is cleared on every path past the card check.
        /// </summary>
        public void AtMovingPileEndDrag(BoardChannel.MovingPileEndDrag e)
        {

           
            // Checked before the blockers are lowered, so an end event for another card leaves the
            // counters balanced with the start.
            if (dragCard != e.cardViewModel)
            {
                Logger.Warn("Ignoring AtMovingPileEndDrag because it wasn't the original card." + "NEW : " + (e.cardViewModel == null ? "null" : e.cardViewModel.name) + "OLD : " + (dragCard == null ? "null" : dragCard.name));
                return;
            }


            if (blockPowerupsWhileDrag)
            {
                boardViewModel.getModel().powerupBlockers--;
            }

            boardViewModel.touchCardBlockers--;

            offsetAtDrag = Vector3.zero;

            // A draw-pile drag moved no cards, so only the drag state is cleared.
            if (sourceMovingPile != null && sourceMovingPile.GetModel().pileType == CardPileType.Deck_Draw)
            {
                currentMovingPile = null;
                sourceMovingPile = null;
                dragCard = null;
                return;
            }

            List<CardPileViewModel> listPileTargets = new List<CardPileViewModel>();
            List<RaycastResult> raycasts = new List<RaycastResult>();
            bool atLeastOneIsFoundation = false;
            MovingPileModel thisMovingPile = movingPileReservedForDrag;
            List<Card> cards = thisMovingPile.cards;
            CardPileModel forceRollbackDestiny = null;

            if (cards == null || cards.Count == 0)
            {
                Logger.Warn("AtMovingPileEndDrag but no cards in the moving pile.");
                currentMovingPile = null;
                sourceMovingPile = null;
                dragCard = null;
                return;
            }

            if (currentMovingPile == null)
            {
                Logger.Warn("AtMovingPileEndDrag but currentMovingPile is null.");
                sourceMovingPile = null;
                dragCard = null;
                return;
            }

            Log("SBPC", "MovingPileEndDrag in pile controller", sourceMovingPile == null ? "null" : sourceMovingPile.ToString());

            // One raycast from each of the first card's four world corners, keeping at most one
            // hit per corner: the first object tagged Card or Pile that is not the dragged card.
            // Example: a card dropped across two tableau piles can yield hits on both.
            Vector3[] worldCorners = new Vector3[4];
            CardViewModel firstCardView = boardViewModel.cardModelToViewModel[cards[0]];
            firstCardView.GetComponent<RectTransform>().GetWorldCorners(worldCorners);

            foreach (Vector3 corner in worldCorners)
            {
                List<RaycastResult> tmp = new List<RaycastResult>();
                PointerEventData pd = new PointerEventData(EventSystem.current);
                pd.position = new Vector2(corner.x, corner.y);
                // Corners are in world space, while the EventSystem raycast needs screen
                // coordinates.
                pd.position = Camera.main.WorldToScreenPoint(pd.position);
                EventSystem.current.RaycastAll(pd, tmp);

                foreach (RaycastResult result in tmp)
                {
                    if (result.gameObject.tag == "Card" || result.gameObject.tag == "Pile")
                    {
                        if (result.gameObject != firstCardView.gameObject)
                        {
                            raycasts.Add(result);
                            break;
                        }
                    }
                }
            }

           
            // Turns hits into this board's pile views: a card hit gives its parent pile and a pile
            // hit gives itself, duplicates are skipped, and any foundation among them is noted.
            foreach (RaycastResult result in raycasts)
            {
                CardViewModel cardView = result.gameObject.GetComponent<CardViewModel>();
                if (cardView != null)
                {
                    if (boardViewModel.getModel().isMyCard(cardView.GetCard()))
                    {
                        CardPileViewModel pileView = cardView.GetCardPileParentView();
                        if (!listPileTargets.Contains(pileView))
                        {
                            listPileTargets.Add(pileView);
                            atLeastOneIsFoundation = atLeastOneIsFoundation || pileView.GetModel().pileType == CardPileType.Foundation;
                            Log("SBPC", "Valid raycast(C) found ", result.gameObject.name);
                        }

                    }
                }
                CardPileViewModel cardPileView = result.gameObject.GetComponent<CardPileViewModel>();
                if (cardPileView != null)
                {
                    if (boardViewModel.getModel().isMyPile(cardPileView.GetModel()) && !listPileTargets.Contains(cardPileView))
                    {
                        listPileTargets.Add(cardPileView);
                        atLeastOneIsFoundation = atLeastOneIsFoundation || cardPileView.GetModel().pileType == CardPileType.Foundation;
                        Log("SBPC", "Valid raycast(P) found ", result.gameObject.name);
                    }
                }
            }


            // If any foundation was hit, all foundations become candidates, so a drop on another
            // suit's foundation can still land on the right one.
            if (atLeastOneIsFoundation)
            {
                foreach (var kvs in boardViewModel.pileFoundationsView)
                {
                    if (!listPileTargets.Contains(kvs.Value))
                    {
                        listPileTargets.Add(kvs.Value);
                        Log("SBPC", "Valid raycast(FF) found ", kvs.Value.gameObject.name);
                    }
                }
            }


            // Iterates a copy because rejected piles are removed from the list. A pile is rejected
            // if the card rules refuse it or it is the moving or source pile, and the last
            // rejected pile is kept as forceRollbackDestiny.
            foreach (CardPileViewModel pileView in new List<CardPileViewModel>(listPileTargets))
            {
                bool okMove = boardViewModel.getModel().cardRules.CanAddCards(currentMovingPile.GetModel().cards, pileView.GetModel(), sourceMovingPile.GetModel());
                okMove = okMove && pileView != currentMovingPile;
                okMove = okMove && pileView != sourceMovingPile;

                if (!okMove)
                {
                    forceRollbackDestiny = pileView.GetModel(); // this tells the rollback we tried to put it in this destiny
                    
                    listPileTargets.Remove(pileView);
                }
            }



            // The first remaining candidate wins, in corner-raycast order and then foundation
            // order; the source pile then turns its new last card face up.
            if (listPileTargets.Count > 0)
            {
                Log("SBPC", "Found pile",listPileTargets[0].GetModel().ToString());
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(cards, thisMovingPile, listPileTargets[0].GetModel(), BoardChannel.MoveCardSource.PLAYER_INPUT, false, false, false));
                thisMovingPile.FromPileModel.TurnFaceUpLastCard(true);
                e.destinationWasValidAndMoveWasMade = true;
            }
            else
            {
                // No valid target: the cards go back to their source pile with the rollback flag
                // set, along with the short-swipe flag and the last rejected pile.
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(
                    cards,
                    thisMovingPile,
                    thisMovingPile.FromPileModel,
                    BoardChannel.MoveCardSource.PLAYER_INPUT,
                    true,
                    false,
                    e.isShortSwipe,
                    forceRollbackDestiny));
                Log("SBPC", "Rollback isShortSwipe = " + e.isShortSwipe);
            }

            currentMovingPile = null;
            sourceMovingPile = null;
            dragCard = null;
        }

        /// <summary>
        /// Finishes an active drag by calling the card's own OnEndDrag with fresh pointer data, so
        /// drag handling ends through the card input instead of being left half done.
        /// </summary>
        private void CancelDragIfAny()
        {
            offsetAtDrag = Vector3.zero;

            var hasDragCard = dragCard != null;

            if (hasDragCard)
            {
                var pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                var viewInput = dragCard.gameObject.GetComponent<CardViewInput>();

                if (viewInput != null)
                {
                    viewInput.OnEndDrag(pointerData);
                }
            }
        }


        /// <summary>
        /// Blocks powerups, cancels any drag and unsubscribes; the try keeps a throwing cancel from
        /// skipping DetachListeners.
        /// </summary>
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            boardViewModel.getModel().powerupBlockers++;

            try
            {
                CancelDragIfAny();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }
            DetachListeners();
        }

        /// <summary>
        /// Acts only when pausing; resuming does nothing here.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) {
            Log("SBPC", "OnApplicationPause");
            if (pauseStatus){
                CancelDragIfAny();
            }
        }

        /// <summary>
        /// Passes the failure to the input component of the first failed card's view; e.cards must
        /// not be empty.
        /// </summary>
        private void AtMoveCardFailed(BoardChannel.MoveCardFailed e)
        {
            Card firstCard = e.cards[0];
            var cardView = boardViewModel.cardModelToViewModel[firstCard];

            var viewInput = cardView.GetComponent<CardViewInput>();
            viewInput.AtFailedMove();
        }

        /// <summary>
        /// Same steps as before game stop, but the listeners stay attached.
        /// </summary>
        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            boardViewModel.getModel().powerupBlockers++;

            try
            {
                CancelDragIfAny();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }
        }
    }
}
