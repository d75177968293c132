/*
 * Button that forwards each state change to every SelectableStateGraphic on itself or its
 * children, matching states by their position in both enums.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParentButton : Button
{
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        SelectableStateGraphic[] items = GetComponentsInChildren<SelectableStateGraphic>();
        for (int i = 0; i < items.Length; i++)
            items[i].DoTransition((int)state);
    }
}
