/*
 * Base class that separates taps from drags on a UI element and hands them to overridable hooks. A
 * drag opens a window of dragTimeThreshold seconds. A drag ending inside that window is reported
 * as a short swipe, and if the subclass does not confirm it, it is replayed as a touch. CanDrag
 * and CanTouch let subclasses block either input, and the default hooks only log warnings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.Base;
using Jalbelio.Events;

public class SmarterDragAndTouch : MHMonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public bool isInDrag { get; private set; }
    private float dragAsTouchTime = 0;
    public float dragTimeThreshold = 0.2f;

    public void OnPointerClick (PointerEventData e)
    {
        MHEventData mhEventData = new MHEventData(e);

        if (isInDrag)
            return;
        if (CanTouch())
        {
            Log("SmarterDrag", "Direct touch");
            AtTouch(mhEventData);
        }
        else
        {
            AtTouchDiscarded(mhEventData);
        }
    }

    public void OnBeginDrag(PointerEventData e)
    {
        MHEventData mhEventData = new MHEventData(e);

        if (!CanDrag())
            return;
        // A second begin inside the window of the last one is ignored, which keeps the first drag.
        if (IsInWaitingDrag())
        {
            return;
        }

        // A begin while a drag is still open ends that drag with a fresh event marked as not a
        // short swipe, and does not start a new drag.
        if (isInDrag)
        {
            MHEventData newe = new MHEventData(new PointerEventData(EventSystem.current));
            AtEndDrag(newe, false);
            return;
        }

        // With the default 0.2, a begin at time 10.0 sets the deadline to 10.2; an end at 10.15
        // counts as a short swipe and one at 10.3 does not.
        dragAsTouchTime = Time.time + dragTimeThreshold;
        AtBeginDrag(mhEventData);
        isInDrag = true;
    }

    /*ref: https://forum.unity.com/threads/unity-4-6-rc3-issue-with-iendragendhandler-raycast-targets.263746/#post-1800311
     * OnEndDrag gets called inmediately after OnBeginDrag, so in that case we should treat OnEndDrag as a click*/
    public void OnEndDrag(PointerEventData e)
    {
        MHEventData mhEventData = new MHEventData(e);
        if (!CanDrag())
        {
            isInDrag = false;
            return;
        }

        bool hasConfirmed = false;
        if (isInDrag)
        {
            Log("SmarterDrag", "AtEndDrag shortSwipe = " + IsInWaitingDrag());
            isInDrag = false;
            hasConfirmed = AtEndDrag(mhEventData, IsInWaitingDrag());
        }
        // Also reached when no drag is open, for instance after a second begin closed it, so an
        // end inside the window can still produce a touch.
        if (!hasConfirmed && IsInWaitingDrag())
        {
            if(CanTouch())
            {
                Log ("SmarterDrag", "Treat OnEndDrag as a click too");
                AtTouch (mhEventData);
            } else
            {
                Logger.Warn ("Try to touch as small drag but CanTouch is false");
            }
        }
    }

    public void OnDrag(PointerEventData e)
    {
        MHEventData mhEventData = new MHEventData(e);
        if (!CanDrag())
            return;
        if (isInDrag)
        {
            AtDrag(mhEventData);
        }
    }

    bool IsInWaitingDrag()
    {
        return Time.time <= dragAsTouchTime;
    }

    protected virtual bool CanDrag()
    {
        return true;
    }

    protected virtual bool CanTouch()
    {
        return true;
    }

    protected virtual void AtTouch(MHEventData e)
    {
        Logger.Warn(this.GetType().Name + " does not implement SmarterDragAndTouch.AtTouch");
    }

    protected virtual void AtTouchDiscarded(MHEventData e)
    {
        Logger.Warn(this.GetType().Name + " does not implement SmarterDragAndTouch.AtTouchDiscarded");
    }

    protected virtual void AtBeginDrag(MHEventData e)
    {
        Logger.Warn(this.GetType().Name + " does not implement SmarterDragAndTouch.AtBeginDrag");
    }

    protected virtual void AtDrag(MHEventData e)
    {
        Logger.Warn(this.GetType().Name + " does not implement SmarterDragAndTouch.AtDrag");
    }

    /// <summary>
    /// Subclasses return true to claim the end of the drag; false lets a short swipe fall through
    /// to AtTouch.
    /// </summary>
    protected virtual bool AtEndDrag(MHEventData e, bool isShortSwipe)
    {
        Logger.Warn(this.GetType().Name + " does not implement SmarterDragAndTouch.AtEndDrag");
        return false; //False means no SmarterDrag event was received (eg: there are no SmarterDrag targets in the location)
    }
}
