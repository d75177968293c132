/*
 * Turns pointer input on a card into events on the board bus. Taps and discarded touches pass
 * through 0.3 s throttles before they publish TouchCard or TouchCardDiscarded. Starting a drag
 * publishes TouchCard straight away, and dragging and ending a drag publish moving-pile events.
 * CanTouch and CanDrag gate all of this on the board's move rules, the card's in-transit flag and
 * a tutorial flag. Every TouchCard carries a callback that publishes a succeeded or failed event
 * once the board has handled it.
 */
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    public class CardViewInput : SmarterDragAndTouch
    {
        /// <summary>
        /// Both references are assigned from outside; SendTouchCard throws if the bus is missing.
        /// </summary>
        public SolitaireBoardKlondikeVM boardViewModel;
        public IEventBus solitaireBoardBus;

        // Used to handle the auto move event
        CardViewModel cardViewModel;

        // Used to consolidate click events.
        ThrottleCallback clickEvent;
        /// <summary>
        /// Holds the latest touch data; the throttled callback reads this field when it fires, so
        /// it sends whatever was stored last.
        /// </summary>
        MHEventData clickEventPointerData;

        ThrottleCallback discardEvent;
        MHEventData discardEventPointerData;

        /// <summary>
        /// While false, touching and dragging are refused, and throttled discard events are
        /// dropped.
        /// </summary>
        bool canDragAndTouchDuringTutorial = true;

        /// <summary>
        /// Creates the two throttles with a 0.3 s window after the base setup has run.
        /// </summary>
        void Start()
        {
            base.Start();
            cardViewModel = gameObject.GetComponent<CardViewModel>();
            clickEvent = new ThrottleCallback(() => { SendTouchCard(false, clickEventPointerData); }, "CardViewInput");
            clickEvent.throttleTime = .3f;

            discardEvent = new ThrottleCallback(() => { SentTouchCardDiscarded(discardEventPointerData); }, "CardViewInput");
            discardEvent.throttleTime = .3f;
            


            
        }


        public void SetCanDragAndTouchDuringTutorial(bool canDragAndTouchDuringTutorial)
        {
            this.canDragAndTouchDuringTutorial = canDragAndTouchDuringTutorial;
        }

        /// <summary>
        /// The pile checks run only when the board model maps this card to a pile; a card that is
        /// not in the map skips them and goes on to the transit and tutorial checks.
        /// </summary>
        protected override bool CanTouch()
        {
            // Is this the pile that this card is in?
            if (boardViewModel != null && cardViewModel != null && boardViewModel.getModel().cardModelToPileModel.ContainsKey(cardViewModel.GetCard()))
            {
                CardPileModel pile = boardViewModel.getModel().cardModelToPileModel[cardViewModel.GetCard()];
                if (boardViewModel.getModel().cardRules.CardCanBeMovedFrom(cardViewModel.GetCard(), pile) == false)
                {
                    return false;
                }

                // Cards sitting in the Moving pile are already being carried by a drag.
                if (pile.pileType == CardPileType.Moving)
                {
                    this.Log("CVI","Do not touch ", "in Moving pile");
                    return false;
                }
            }

            if (cardViewModel.GetCard().hasViewInTransit == true)
            {
                this.Log("CVI", "Do not touch ", "in hasViewInTransit");
                return false;
            }

            if(canDragAndTouchDuringTutorial == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike CanTouch, this also needs the board model's canDrag flag, and it does not reject
        /// cards in the Moving pile.
        /// </summary>
        protected override bool CanDrag()
        {
            if (boardViewModel != null && boardViewModel.getModel().cardModelToPileModel.ContainsKey(cardViewModel.GetCard()))
            {
                CardPileModel pile = boardViewModel.getModel().cardModelToPileModel[cardViewModel.GetCard()];
                if (boardViewModel.getModel().cardRules.CardCanBeMovedFrom(cardViewModel.GetCard(), pile) == false)
                {
                    return false;
                }
            }

            if (cardViewModel.GetCard().hasViewInTransit == true)
            {
                this.Log("CVI", "Do not touch ", "in hasViewInTransit");
                return false;
            }

            if (boardViewModel.getModel().canDrag == false)
            {
                this.Log("CVI", "Do not drag ", "getModel().canDrag == false");
                return false;
            }

            if (canDragAndTouchDuringTutorial == false)
            {
                return false;
            }
            
            return true;
        }



        #region SmarterDragAndTouch overrides

        /// <summary>
        /// Only records the data and triggers the throttle; the actual publish happens in
        /// SendTouchCard when the throttle fires.
        /// </summary>
        protected override void AtTouch(MHEventData e)
        {
            clickEventPointerData = e;
            clickEvent.Trigger();
        }

        protected override void AtTouchDiscarded(MHEventData e)
        {
            discardEventPointerData = e;
            discardEvent.Trigger();
        }

        /// <summary>
        /// A drag start is not throttled; it publishes TouchCard at once with isStartDrag true.
        /// </summary>
        protected override void AtBeginDrag(MHEventData e)
        {
            SendTouchCard(true, e);
        }

        protected override void AtDrag(MHEventData e)
        {
            solitaireBoardBus.Publish(new BoardChannel.MovingPileDrag(e));
        }

        /// <summary>
        /// destinationWasValidAndMoveWasMade is read right after Publish returns, so only a value
        /// that bus handlers set during that call is seen.
        /// </summary>
        protected override bool AtEndDrag(MHEventData e, bool isShortSwipe)
        {
            this.Log("CVI", "OnEndDrag isShortSwipe=", isShortSwipe.ToString());
            BoardChannel.MovingPileEndDrag eventObj = new BoardChannel.MovingPileEndDrag(e, cardViewModel, isShortSwipe);
            solitaireBoardBus.Publish(eventObj);
            return eventObj.destinationWasValidAndMoveWasMade;
        }

        #endregion


        void SendTouchCard(bool isStartDrag, MHEventData pointerData)
        {
            // Define the success and failure delegates, and pass them along in the eventObject
            // When the event is finished being processed the callbacks will be invoked
            if (solitaireBoardBus == null)
                throw new UnityException("CVI on touch but no solitaireBoardBus");
            // The board's handler calls this with whether a move started; it chooses which
            // follow-up event to publish.
            BoardChannel.AtFinish finishedCallback = delegate (bool startedMove) 
            {
                if (startedMove == true)
                    AtSuccessMove();
                else
                    AtFailedMove();
            };
            
            solitaireBoardBus.Publish(new BoardChannel.TouchCard(cardViewModel, finishedCallback, isStartDrag, pointerData));
            this.Log("CVI", "Click ", " Drag : " + isStartDrag, cardViewModel.GetCard().ToString());
        }

        void SentTouchCardDiscarded(MHEventData pointerData)
        {
            // The tutorial flag is checked again here because the throttle fires later than the
            // touch that triggered it.
            if(canDragAndTouchDuringTutorial == true)
                solitaireBoardBus.Publish(new BoardChannel.TouchCardDiscarded(cardViewModel));
        }



        void AtSuccessMove()
        {
            this.Log("CVI", "on success move", cardViewModel.GetCard().ToString());
            solitaireBoardBus.Publish(new BoardChannel.TouchCardSucceded(cardViewModel));
        }

        /// <summary>
        /// Does nothing unless the card's sendWrongMoveEvent is set; if it is, it plays the INVALID
        /// animations on the children and publishes TouchCardFailed.
        /// </summary>
        public void AtFailedMove()
        {
            this.Log("CVI", "on failed move", cardViewModel.GetCard().ToString());
            if (cardViewModel.GetCard().sendWrongMoveEvent)
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "INVALID");
                solitaireBoardBus.Publish(new BoardChannel.TouchCardFailed(cardViewModel));
            }
        }
    }
}
