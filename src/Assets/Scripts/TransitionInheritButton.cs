/*
 * Button that repeats each of its state transitions on a hand-picked list of
 * SelectableStateGraphic components, skipping a null list or null entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransitionInheritButton : Button
{
    public SelectableStateGraphic[] otherButtons;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        if (otherButtons != null)
        {
            foreach (SelectableStateGraphic c in otherButtons)
            {
                if (c != null)
                {
                    c.DoTransition((int)state);
                }
            }
        }
    }
}
