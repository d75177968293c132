/*
 * Modal lifecycle handler for the pre-game ribbon. It stores the modal's view model on attach and
 * listens for PlayersReady only while the modal is shown. It finishes the modal when that event
 * arrives or when Close is called, and it removes its listeners on detach.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;

namespace Jalbelio.VersusSolitaire
{
    public class VersusStartGameModal : MHMonoBehaviour, IModalEventListener
    {
        protected ModalViewModel myModalView;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            EventBus.Instance.AddListener<GameVersusChannel.PlayersReady>(this, AtPlayersReady);
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            // When the ribbon is shown over a paused game, a close or back-button request runs the
            // same exit path as both players pressing ready. Before a game, the close request is
            // ignored.
            if (!GetComponent<VersusStartGameRibbonVM>().isStartGame)
            {
                GetComponent<VersusStartGameRibbonVM>().BothPlayersAreReady();
            }
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Undoes the PlayersReady subscription made in AtModalShow.
            eventBus.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        void AtPlayersReady(GameVersusChannel.PlayersReady e)
        {
            myModalView.Finish();
        }

        public void Close()
        {
            myModalView.Finish();
        }
    }
}
