/*
 * Transition from the tournament tree node to the tournament win node. The glowing avatar element
 * moves onto the target in 0.7 seconds. It then takes the target's place: it becomes a sibling of
 * the target, its scale is reset, and the target's GameObject is destroyed.
 */
using Jalbelio.Navigation;
using UnityEngine;
using DG.Tweening;

[System.Serializable]
public class NodeTransitionTreeToTWin : NodeTransition
{
    public NodeTransitionTreeToTWin () :
        base("TournamentTreeNode", "TournamentWinTransitionNode")
    {
    }

    protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
        fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform); 
        fromElement.GetComponent<AlraVex.AvatarView>().SetGlow(true);

        Sequence s = DOTween.Sequence();
        s.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 0.7f));
        s.AppendCallback(delegate () {
            if (fromElement != null) {
                // Using the target's parent rather than the target lets the element survive the
                // destroy that follows.
                fromElement.transform.SetParent(toElement.transform.parent);
                // A scale of one undoes whatever scale the element had picked up from its earlier
                // parents.
                fromElement.transform.localScale = Vector3.one;
            }
            if (toElement.gameObject != null) {
                Object.Destroy(toElement.transform.gameObject);
            }
        });
        s.Play();
    }

    protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement) {
    }

}
