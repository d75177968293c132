/*
 * Transition from the tournament win node to the leaderboard win node. It only moves the shared
 * element under the target's canvas and keeps its world position. There is no tween and no enter
 * animation.
 */
using Jalbelio.Navigation;
using UnityEngine;
using DG.Tweening;


[System.Serializable]
public class NodeTransitionTWinToLWin : NodeTransition
{
    public NodeTransitionTWinToLWin() :
        base("TournamentWinTransitionNode", "LeaderboardWinNode")
    {
    }

    protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
        fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);
    }

    protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
    }

}
