/*
 * Game modal for the tower that honours its close button only while a game is running. canClose
 * turns on at StartGame and off at BeforeStopGame. The game listeners are added when the modal is
 * shown and all removed on detach. Entering the modal reports the node's enter animation as
 * finished.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Modals;
using AlraVex;
using static AlraVex.MHNavigationChannel;

namespace Jalbelio.Tower
{
    public class GameTowerModal : GameModalKlondike, IModalEventListener
    {
        /// <summary>
        /// Starts false, so close is ignored until the first StartGame.
        /// </summary>
        private bool canClose = false;

        #region Event Listeners implementation

        public void AtModalAttach( ModalChannel.AtModalAttach e)
        {
            // AtModalEnter reads this view, so attach must come before enter.
            myModalView = e.modalViewModel;
        }

        public void AtModalShow( ModalChannel.AtModalShow e)
        {
            // These listeners are registered on each show and cleared together in AtModalDetach.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeEndGame);
        }

        public void AtModalClickOverlay( ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose( ModalChannel.AtModalTouchClose e)
        {
            // for all cases except AtStartGame and AtBeforeEndGame events close button must be disabled
            if (!canClose)
            {
                return;
            }

            // show quit screen
            EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new QuitMenuScreen(ScreenType.Popup)));
            // With a game running, close opens the quit popup rather than closing the modal
            // directly.
            return;
        }

        public void AtModalHide( ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach( ModalChannel.AtModalDetach e)
        {
            // Removes both game listeners, so canClose stops changing once detached.
            EventBus.Instance.RemoveAllListeners(this);

            Logger.Info(Time.time + " " + Time.frameCount + " tower AtModalDetach");
        }
        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            myModalView.node.AfterEnterAnimationFinished();
        }

        public void AtModalExit( ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        #endregion

        void AtStartGame(GameChannel.StartGame e)
        {
            canClose = true;
        }

        void AtBeforeEndGame(GameChannel.BeforeStopGame e)
        {
            canClose = false;
        }
    }

}
