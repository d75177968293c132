/*
 * Drives the undo button. AttachToBoardBus must be called first: it caches the Button and the
 * optional ArrowImage and subscribes to events. It also builds a throttled click callback that
 * publishes UndoActionEvent(true) on the board bus. UndoButtonChangeState events toggle the
 * button's interactable state and arrow sprite. A tutorial flag set through SetInteractable
 * suppresses clicks and keeps state events from re-enabling the button. BeforeStopGame
 * unsubscribes and drops the bus and the callback, so later clicks do nothing.
 */
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using Jalbelio.Events;

namespace UndoPowerUp
{
    /// <summary>
    /// A contract for undo button implementations, so the board can attach one to its bus, toggle
    /// it and pass clicks to it.
    /// </summary>
    public interface IUndoButton {
        void AttachToBoardBus(IEventBus bus);
        GameObject GetGameObject();
        void SetInteractable(bool isInteractable);
        void OnPointerClick(PointerEventData data);

    }

    public class UndoTouchInput : MHMonoBehaviour, IPointerClickHandler, IUndoButton
	{
		public Sprite undoActive;
		public Sprite undoInactive;
		private UnityEngine.UI.Image ArrowImage;

		private Button button;

		ThrottleCallback clickEvent;
        private IEventBus boardBus;

        public bool listenToStateChangedEvent = true;

        // If during the tutorial, the back button is temporarily disabled until the appropriate step.
        private bool backButtonEnabledDuringTutorial = true;


        public void AttachToBoardBus(IEventBus bus) {
            boardBus = bus;

            // Cache.
            button = this.gameObject.GetComponent<Button> ();

            Transform t = this.gameObject.transform.FindChild("ArrowImage");
            if(t != null)
            {
                ArrowImage = this.gameObject.transform.FindChild("ArrowImage").GetComponent<Image>();
            }

            AddListeners ();

            // The event is created with true, which asks the undo manager to charge a limited use
            // for this click.
            clickEvent = new ThrottleCallback(delegate() {
                this.Log("UndoTouch", "UndoActionEvent");
                boardBus.Publish (new BoardChannel.UndoActionEvent(true));
            }, "UndoTouchInput");

            // This gets rid of fast pressing which triggers animations errors.
            this.clickEvent.throttleTime = 0.15f;

            // The button starts inactive until an UndoButtonChangeState event reports that undo
            // moves are available.
            if (listenToStateChangedEvent) {
                this.AtChangedState (new BoardChannel.UndoButtonChangeState (false));
            }

        }
        public GameObject GetGameObject() { return this.gameObject; }

        public void SetInteractable(bool isInteractable) {
            // The value is also stored in the tutorial flag, so later state events cannot
            // re-enable a button that was switched off here.
            backButtonEnabledDuringTutorial = isInteractable;
            if (this.button != null) {
                this.button.interactable = isInteractable;
            }
        }

        private void AddListeners()
        {
            if (listenToStateChangedEvent) {
                boardBus.AddListener<BoardChannel.UndoButtonChangeState> (this, AtChangedState);
            }

            // in the board model bus else windows get no event after this object is remove from destroyed
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.BeforeStopGame> (this, AtBeforeStopGame);

        }

        public void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
            try {
                // A null boardBus means AttachToBoardBus never ran, and this is only logged.
                // Clearing clickEvent makes OnPointerClick do nothing after the game stops.
                if (boardBus == null) {
                    Debug.LogError("boardBus is null ");
                } else {
                    boardBus.RemoveAllListeners (this);
                }

                Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
					
                boardBus = null;
                clickEvent = null;
    
            }
            catch (Exception ex) {
                Debug.LogException(ex);
            }
        }


        private void AtChangedState(BoardChannel.UndoButtonChangeState e)
        {
            // While the tutorial flag is off, the interactable state is left alone, but the arrow
            // sprite still follows the reported state.
            if (backButtonEnabledDuringTutorial) {
                this.button.interactable = e.shouldBeActive;
            }
			if (this.ArrowImage != null)
            {
				this.ArrowImage.sprite = e.shouldBeActive ? undoActive : undoInactive;
			}
		}

		public void OnPointerClick (PointerEventData data)
		{
			// Clicks go through the throttle, so clicks less than 0.15 seconds apart do not each
			// publish an undo request.
			if (this.clickEvent != null && backButtonEnabledDuringTutorial) {
				this.clickEvent.Trigger ();
			}

		}

	}

}
