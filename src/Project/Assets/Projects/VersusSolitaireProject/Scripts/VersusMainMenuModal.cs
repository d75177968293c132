/*
 * Handles modal lifecycle events for the versus main menu, and most of the handlers are empty. On
 * attach it hands the modal's view model to the sibling VersusMainMenuViewModel, which needs it to
 * finish the menu later. A close request coming from the back button opens the quit menu as a
 * modal instead of closing the menu.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine.UI;
using Jalbelio;


namespace Jalbelio.VersusSolitaire
{
    public class VersusMainMenuModal : MHMonoBehaviour, IModalEventListener
    {
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            // VersusMainMenuViewModel must sit on the same GameObject; it keeps this reference and
            // calls Finish on it once the play press passes the coin check.
            var modalVM = GetComponent<VersusMainMenuViewModel>();
            modalVM.AttachModal(e.modalViewModel);
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            if( e.isBackButton )
            {
                eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.MHNavigationChannel.QuitMenuScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
            }
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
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
    }
}
