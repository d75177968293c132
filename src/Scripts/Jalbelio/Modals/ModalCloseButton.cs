/*
 * Turns a completed press on the close button into an AtModalTouchClose event, published both to
 * the modal bus assigned to it and to the global EventBus instance.
 */
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.EventSystems;

public class ModalCloseButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {

    public Jalbelio.Events.IEventBus bus;
    private bool pointerDownCalled;
    private ThrottleCallback callback;

	public void OnPointerDown(PointerEventData e)
    {
        pointerDownCalled = true;
    }

    public void OnPointerClick(PointerEventData e)
    {
        // A click only counts if this component saw the pointer go down first; the flag is cleared
        // after each counted click.
        if (!pointerDownCalled)
        {
            return;
        }

        if (callback == null)
        {
            /* Using anonymous lambda here because we don't want this script to know anything about Modal */
            callback = new ThrottleCallback(() =>
            {
                // Without an assigned bus, nothing is published on either bus.
                if (bus == null)
                {
                    Debug.LogError("ModalCloseButton doesnot have modal bus" + transform.parent.gameObject.name);
                    return;
                }
                bus.Publish(new Jalbelio.Events.ModalChannel.AtModalTouchClose(false));
                Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.ModalChannel.AtModalTouchClose(false));

            }, "ModalCloseButton");
        }
        callback.Trigger();
        pointerDownCalled = false;
    }
}
