/*
 * Shifts this object's local position by addLocalOffset when something is attached to the slot
 * named watchSlotLabel. It listens for SlotChannel.AfterAttach events. If searchRetroactive is
 * set, it also checks, once the SlotManager is provided, whether that slot already holds a child.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

public class ChangePositionAfterAttach : MHMonoBehaviour
{
    public string watchSlotLabel;
    public Vector3 addLocalOffset;
    protected Vector3 originalLocalPosition;
    public bool searchRetroactive = true;

	// Use this for initialization
	void Start () 
    {
        base.Start ();

        originalLocalPosition = transform.localPosition;

        EventBus.Instance.AddListener<SlotChannel.AfterAttach>(this, AtSlotAttach);

        if (searchRetroactive)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SlotManager>>(this, ev =>
                {
                    SlotManager slots = ev.instance;

                    GameObject watchSlot = slots.FindSlotByName(watchSlotLabel, null);

                    if (watchSlot != null && watchSlot.transform.childCount > 0)
                    {
                        ApplyOffset();
                    }
                });
        }
	}

    void AtSlotAttach(SlotChannel.AfterAttach ev)
    {
        if (ev.parentSlotName != watchSlotLabel)
            return;

        ApplyOffset ();
    }

    /// <summary>
    /// The shift is additive: each call adds the offset again and Revert subtracts one offset, so
    /// applies and reverts must be paired.
    /// </summary>
    protected void ApplyOffset()
    {
        Log ("Change my position with " + addLocalOffset.ToString() + " " + gameObject.name);
        transform.localPosition += addLocalOffset;
    }

    public void Revert()
    {
        transform.localPosition -= addLocalOffset;
        Log ("Revert my position with " + addLocalOffset.ToString() + " " + gameObject.name);
    }

    void OnDestroy()
    {
        // Removes every listener this object registered so that no callback runs after
        // destruction.
        EventBus.Instance.RemoveAllListeners (this);
    }
}
