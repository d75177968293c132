/*
 * Transition from the tournament tree node to the game start node. The shared element is moved
 * under the target's canvas, its avatar glow is turned on, and it is tweened to the target over
 * two seconds. It then becomes a child of the target element.
 */
using Jalbelio.Navigation;
using UnityEngine;
using DG.Tweening;

[System.Serializable]
public class NodeTransitionTreeToStart : NodeTransition
{
    public NodeTransitionTreeToStart () :
        base("TournamentTreeNode", "GameStartNode")
    {
    }

    protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
        fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform); 
        // The element must carry an AvatarView, or this throws before the tween starts.
        fromElement.GetComponent<AlraVex.AvatarView>().SetGlow(true);

        Sequence s = DOTween.Sequence();
        s.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 2.0f));
        s.AppendCallback(delegate () {
            if (fromElement != null) {
                // World position is kept when the parent changes, so the element stays where the
                // tween left it.
                fromElement.transform.SetParent(toElement.transform);
            }
        });
        s.Play();
    }

    protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement) {
    }

}
