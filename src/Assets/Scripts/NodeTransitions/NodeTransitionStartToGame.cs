/*
 * Navigation transition from a start node to the game node. When the exit animation starts, the
 * shared element is moved under the target's canvas and tweened over one second to the target
 * element's position. The tween callback then releases the avatar on the moving element and
 * activates all avatars under the target. Each side is null-checked, and any exception is logged
 * so the callback does not throw.
 */
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Navigation;
using UnityEngine;
using DG.Tweening;

[System.Serializable]
public class NodeTransitionStartToGame : NodeTransition
{
    public NodeTransitionStartToGame(string fromNode, string toNode) :
        base(fromNode.ToString(), toNode.ToString()) {
        hideToModalWhileFromExits = false;
        showBothModalsAtFoundTransitions = true;
    }

    protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
        // Moving the element under the target's canvas lets it travel across both screens.
        // SetParent keeps its world position, so the element does not jump.
        fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);

        Sequence s = DOTween.Sequence();
        s.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 1.0f));
        s.AppendCallback(delegate () {
            try {
                // Unity's == also reports destroyed objects as null, so an element destroyed
                // during the tween is skipped.
                if (fromElement == null) {
                    Debug.LogWarning("NodeTransitionStartToGame fromElement is null");
                }
                else {
                    AfterFinishedReleaseAvatars(fromElement);
                }
                if (toElement == null) {
                    Debug.LogWarning("NodeTransitionStartToGame toElement is null");
                }
                else {
                    AfterFinishedActivateGameAvatars(toElement);
                }
            }
            catch (System.Exception e) {
                Debug.LogError(e);
            }
        });
        s.Play();
    }

    /// <summary>
    /// This handles two layouts. Either the AvatarView sits on the element itself, or the element
    /// has exactly one child that carries it. In both cases the avatar is released and the
    /// transition component is destroyed, but its GameObject is left in place. With zero children
    /// or two or more children, nothing is released.
    /// </summary>
    static void AfterFinishedReleaseAvatars(NodeTransitionCommonElement fromElement) {
        var av = fromElement.GetComponent<AlraVex.AvatarView>();
        if (av != null)
        {
            av.ReleaseObject();
            Object.Destroy(fromElement.GetComponent<NodeTransitionCommonElement>());
        }
        else
        {
            if (fromElement.transform.childCount == 1)
            {
                av = fromElement.transform.GetChild(0).GetComponent<AlraVex.AvatarView>();
                if (av != null)
                {
                    av.ReleaseObject();
                    Object.Destroy(fromElement);
                }
            }
        }
    }

    static void AfterFinishedActivateGameAvatars(NodeTransitionCommonElement toElement) {
        //activate avatars of target node
        List<AlraVex.AvatarView> avatars = toElement.gameObject.GetComponentsInChildren<AlraVex.AvatarView>(true).ToList();
        foreach (AlraVex.AvatarView view in avatars) {
            view.gameObject.SetActive(true);
        }
    }

    protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
    {
    }

}
