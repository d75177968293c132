/*
 * Makes the overlay report touches: a click or the start of a drag both publish
 * AtModalClickOverlay on the owning modal's bus. modalViewModel is set by
 * ModalViewModel.DrawOverlay and must be set before any touch.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine.EventSystems;

namespace Jalbelio.Modals
{
    public class ModalOverlay : MHMonoBehaviour, IPointerClickHandler, IBeginDragHandler
    {
        public ModalViewModel modalViewModel;
        public bool debug = true;

        public void OnPointerClick(PointerEventData e)
        {
            if (debug)
            {
                this.Log("MHMO", "OnPointerClick");
            }
            OnTouch(false);
        }

        public void OnBeginDrag(PointerEventData e)
        {
            if (debug)
            {
                this.Log("MHMO", "OnBeginDrag");
            }
            OnTouch(true);
        }

        void OnTouch(bool isStartDrag = false)
        {
            modalViewModel.GetModel().myBus.Publish(new ModalChannel.AtModalClickOverlay());
        }
    }
}
