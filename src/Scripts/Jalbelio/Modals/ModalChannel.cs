/*
 * Defines the event types published on a modal's bus over its life: attach, show, enter, exit,
 * hide, detach, overlay and close touches, focus changes and the end of the in and out animations.
 * Most carry no data. Attach carries the view model, the close touch carries whether it came from
 * the back button, and the focus change carries the new state.
 */
using Jalbelio.Events;

namespace Jalbelio.Events
{
    public class ModalChannel : GameEvent
    {
        public string channelName = "ModalChannel";

        public class AtModalAttach : ModalChannel
        {
            public Jalbelio.Modals.ModalViewModel modalViewModel;

            public AtModalAttach(Jalbelio.Modals.ModalViewModel modalViewModel)
            {
                this.modalViewModel = modalViewModel;
            }
        }
        public class AtModalShow : ModalChannel { }
        public class AtModalClickOverlay : ModalChannel { }
        public class AtModalTouchClose : ModalChannel
        {
            public bool isBackButton { get; private set; }

            public AtModalTouchClose(bool isBackButton = false)
            {
                this.isBackButton = isBackButton;
            }
        }
        public class AtModalHide : ModalChannel { }
        public class AtModalDetach : ModalChannel { }
        public class AtModalEnter : ModalChannel { }
        public class AtModalExit : ModalChannel { }
        public class AtModalFocusChange : ModalChannel
        {
            public bool isFocused { get; protected set; }

            public AtModalFocusChange(bool newValue)
            {
                this.isFocused = newValue;
            }
        }

        public class AtModalInAnimationFinished : ModalChannel { }
        public class AtModalOutAnimationFinished : ModalChannel { }
    }
}
