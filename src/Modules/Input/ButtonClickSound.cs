/*
 * Publishes a button-click sound event on pointer clicks, passing each click through a
 * ThrottleCallback with a 0.2 second throttle time, and publishes nothing when a Button component
 * is present but not interactable.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#region CLASS ButtonClickSound
public class ButtonClickSound : MHMonoBehaviour, IPointerClickHandler
{
    private Button button;
    protected ThrottleCallback eventTrigger;

    #region MONOBEHAVIOUR METHODS

    void Start()
    {
        base.Start();

        button = GetComponent<Button>();
        // Start must run before any click, since OnPointerClick calls eventTrigger without a null
        // check.
        eventTrigger = new ThrottleCallback(AtTouch, "ButtonClickSound");
        eventTrigger.throttleTime = 0.2f;
    }

    public void OnPointerClick(PointerEventData e)
    {
        eventTrigger.Trigger();
    }

    #endregion

    protected void AtTouch()
    {

        //a click on a button that is not interactable plays no sound
        if (button != null)
        {
            if (button.interactable)
            {
                eventBus.Publish(new SoundChannel.ButtonClickSoundEvent());
            }
        }
        else
        {
            // With no Button component on the object, a click that passes the throttle publishes
            // the sound unconditionally.
            eventBus.Publish(new SoundChannel.ButtonClickSoundEvent());
        }

    }
}
#endregion
