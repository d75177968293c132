/*
 * Copies its Selectable's interactable state onto each copyCats entry at Start and whenever this
 * object is selected; changes in between are not mirrored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

public class InteractableTwinWatcher : MHMonoBehaviour, ISelectHandler
{
    public Selectable myButton;

    public Selectable[] copyCats;

    public void OnSelect(BaseEventData eventData)
    {
        UpdateCopyCats ();
    }

    void Start ()
    {
        if (myButton == null)
        {
            // Falls back to a Selectable on the same GameObject when none is assigned.
            myButton = GetComponent<Selectable> ();
        }

        UpdateCopyCats ();
    }

    public void UpdateCopyCats()
    {
        foreach(Selectable b in copyCats)
        {
            b.interactable = myButton.IsInteractable ();
        }
    }
}
