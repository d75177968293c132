/*
 * Relays a modal's lifecycle events from the modal's own bus to the IModalEventListener components
 * under this object, through a private bus. AttachModal stores the view model, collects the
 * listeners and then subscribes to the modal bus. Each handler republishes its event on the
 * private bus. Detach republishes and then empties that bus, so later events reach no child.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;

namespace Jalbelio.Modals
{
    /// <summary>
    /// Listens to modal channel events and relays them to the IModalEventListener components in its children.
    /// </summary>
    public class ModalInsertable : Insertable
    {
        public Options modalOptions = null;
        /// <summary>
        /// Private bus per instance; child listeners subscribe here with this object as owner,
        /// never directly to the modal bus.
        /// </summary>
        private IEventBus relayListeners = EventBus.BusFactory();


        public ModalViewModel modalView { get; private set; }

        /// <summary>
        /// Only the first call takes effect: modalView is not cleared here, even on detach, so
        /// later calls return without subscribing again.
        /// </summary>
        public void AttachModal(ModalViewModel modalViewModel)
        {
            if (this.modalView != null)
            {
                return;
            }
            this.modalView = modalViewModel;

            // Children are collected before the modal bus subscriptions, so the relay targets
            // exist by the time any modal event arrives.
            UpdateListeners();

            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalAttach>(this, this.AtModalAttach);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalShow>(this, this.AtModalShow);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalClickOverlay>(this, this.AtModalClickOverlay);
            // The close touch goes to AtTouchClose here and to each listener's AtModalClickClose
            // below. These subscriptions stay on the modal bus until that bus is cleared, which
            // ModalViewModel does when destroyed.
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalTouchClose>(this, this.AtTouchClose);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalHide>(this, this.AtModalHide);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalDetach>(this, this.AtModalDetach);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalEnter>(this, this.AtModalEnter);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalExit>(this, this.AtModalExit);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalInAnimationFinished>(this, this.AtModalInAnimationFinished);
            this.modalView.GetModel().myBus.AddListener<Events.ModalChannel.AtModalOutAnimationFinished>(this, this.AtModalOutAnimationFinished);
        }

        /// <summary>
        /// Clears and re-collects every time, so calling it again after children change does not
        /// double-subscribe existing listeners. GetComponentsInChildren also returns a listener on
        /// this object itself and, with its default argument, skips inactive children.
        /// </summary>
        public void UpdateListeners()
        {
            this.RemoveListeners();
            this.AddListeners(GetComponentsInChildren<IModalEventListener>());
        }

        /// <summary>
        /// Each listener gets all ten relayed events; an empty array adds nothing.
        /// </summary>
        void AddListeners(IModalEventListener[] listeners)
        {
            foreach (var listener in listeners)
            {
                relayListeners.AddListener<ModalChannel.AtModalAttach>(this, listener.AtModalAttach);
                relayListeners.AddListener<ModalChannel.AtModalShow>(this, listener.AtModalShow);
                relayListeners.AddListener<ModalChannel.AtModalClickOverlay>(this, listener.AtModalClickOverlay);
                relayListeners.AddListener<ModalChannel.AtModalTouchClose>(this, listener.AtModalClickClose);
                relayListeners.AddListener<ModalChannel.AtModalHide>(this, listener.AtModalHide);
                relayListeners.AddListener<ModalChannel.AtModalDetach>(this, listener.AtModalDetach);
                relayListeners.AddListener<ModalChannel.AtModalEnter>(this, listener.AtModalEnter);
                relayListeners.AddListener<ModalChannel.AtModalExit>(this, listener.AtModalExit);
                relayListeners.AddListener<ModalChannel.AtModalInAnimationFinished>(this, listener.AtModalInAnimationFinished);
                relayListeners.AddListener<ModalChannel.AtModalOutAnimationFinished>(this, listener.AtModalOutAnimationFinished);
            }
        }

        public void RemoveListeners()
        {
            relayListeners.ClearAllEventListeners();
        }

        protected void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalShow(ModalChannel.AtModalShow e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
            relayListeners.Publish(e);
        }

        protected void AtTouchClose(ModalChannel.AtModalTouchClose e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalHide(ModalChannel.AtModalHide e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalExit(ModalChannel.AtModalExit e)
        {
            relayListeners.Publish(e);
        }

        /// <summary>
        /// Children receive the detach event before the private bus is emptied. After this, relayed
        /// events reach no listener until UpdateListeners runs again.
        /// </summary>
        protected void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            relayListeners.Publish(e);
            RemoveListeners();
        }

        protected void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            relayListeners.Publish(e);
        }

        protected void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
            relayListeners.Publish(e);
        }
    }
}
