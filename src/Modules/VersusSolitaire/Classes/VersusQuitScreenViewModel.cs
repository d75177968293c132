/*
 * View model for the quit confirmation modal. Its continue and quit actions are built when the
 * modal attaches, so Continue and Quit need AtModalAttach to have run first. Continue only
 * finishes the modal, while quit also publishes QuitTournament with isStartGame. Closing the modal
 * counts as continue, and the buttons become interactable once the in-animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Modals;
using Jalbelio.Base;

namespace Jalbelio.VersusSolitaire {
    public class VersusQuitScreenViewModel : MHMonoBehaviour, IModalEventListener {

        /// <summary>
        /// Set by VersusQuitScreenNode when the navigation arguments carry a bool; otherwise its
        /// serialized value is used.
        /// </summary>
        public bool isStartGame;
        public Button[] buttons;

        private ModalViewModel myModalView;
        private ThrottleCallback continueCallback;
        private ThrottleCallback quitCallback;

        public VersusQuitScreenViewModel() {
        }

		public void AtModalAttach(Jalbelio.Events.ModalChannel.AtModalAttach e) {
            this.myModalView = e.modalViewModel;

            this.continueCallback = new ThrottleCallback(() => {
                myModalView.Finish();
            }, "VersusQuitScreen_Continue");

            this.quitCallback = new ThrottleCallback(() => {
                Jalbelio.Events.EventBus.Instance.Publish(new GameVersusChannel.QuitTournament(isStartGame));
                myModalView.Finish();
            }, "VersusQuitScreen_Quit");
		}

		public void AtModalShow(Jalbelio.Events.ModalChannel.AtModalShow e) {
		}

		public void AtModalClickOverlay(Jalbelio.Events.ModalChannel.AtModalClickOverlay e) {
		}
        
		/// <summary>
		/// The close control behaves exactly like Continue and does not publish QuitTournament.
		/// </summary>
		public void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e) {
            Continue();
        }

		public void AtModalHide(Jalbelio.Events.ModalChannel.AtModalHide e) {
		}

		public void AtModalDetach(Jalbelio.Events.ModalChannel.AtModalDetach e) {
		}

		public void AtModalEnter(Jalbelio.Events.ModalChannel.AtModalEnter e) {
		}

		public void AtModalExit(Jalbelio.Events.ModalChannel.AtModalExit e) {
		}
        
        public void AtModalInAnimationFinished(Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e) {

            foreach (Button b in buttons) {
                b.interactable = true;
            }
        }

        public void AtModalOutAnimationFinished(Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e) {
        }

        public void Continue() {
            continueCallback.Trigger();                        
        }

        public void Quit() {
            quitCallback.Trigger();
        }
    }
}
