/*
 * Plays a crown-won animation on a UI object in four logged steps, with the per-player data held
 * in player and destinationPosition. Init stores the winner, starts the MOVE_IN child animations,
 * subscribes to crown-position requests and moves the object to the top of a canvas.
 * EndedInAnimations and EndedExitAnimations are not called anywhere in this class, so they must be
 * invoked from outside for the sequence to advance. When a GetLastWonCrownPosition request names
 * this object's player, a coroutine waits delayExitAnimations seconds, shrinks the children and
 * retargets their MOVE_OUT tweens to the crown slot. EndedExitAnimations then announces
 * completion, unsubscribes and destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using Jalbelio.Navigation;
using AlraVex;
using System.Collections.Generic;
using Jalbelio.Currencies;
using DG.Tweening;

namespace Jalbelio.VersusSolitaire
{
    public class BigCrownWinRoundVM : MHMonoBehaviour
    {
        // cached references
        protected Transform destinationPosition;

        // data
        protected Player player;
        /// <summary>
        /// Seconds the exit coroutine waits after the crown position arrives before it stops
        /// FADE_IN_OUT and starts SHRINK and MOVE_OUT.
        /// </summary>
        public float delayExitAnimations = 0;

        public BigCrownWinRoundVM()
        {
            
        }

        public void Init(Player winner)
        {
            this.player = winner;
            StartInAnimations();

            // Registered with this as owner, which is what lets EndedExitAnimations drop it with
            // RemoveAllListeners(this).
            EventBus.Instance.AddListener<GameVersusChannel.GetLastWonCrownPosition>(this, AtGetLastWonCrownPosition);

            // set it to be the last sibling in the correct canvas
            Transform canvasParent = GetMyCanvas().transform;
            // When the canvas found is the navigation manager root, or has no parent, the object
            // goes under that transform's CanvasModal child instead.
            if (canvasParent.name == "MHNavManager" || canvasParent.parent == null)
            {
                canvasParent = canvasParent.FindChild("CanvasModal");
            }
            transform.SetParent(canvasParent);
            // As the last sibling, the object is drawn above the other UI children of the same
            // parent.
            transform.SetAsLastSibling();
        }

        public void StartInAnimations()
        {
            this.Log("StartInAnimations (step 1)");
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "MOVE_IN");
        }

        public void EndedInAnimations()
        {
            this.Log("EndedInAnimations (step 2)");
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "FADE_IN_OUT");
        }

        protected void AtGetLastWonCrownPosition(GameVersusChannel.GetLastWonCrownPosition ev)
        {
            // Answers the request through the event object: false when another player's crown is
            // asked for, true when this animation is about to fly to it.
            if (ev.forWho != player)
            {
                ev.hideBecauseIAmcoming = false;
                return;
            }

            ev.hideBecauseIAmcoming = true;
            destinationPosition = ev.lastCrownPositionScore;
            // Started on this component, so the coroutine stops if the object is disabled or
            // destroyed first.
            StartCoroutine(StartExitAnimations());
        }


        public System.Collections.IEnumerator StartExitAnimations()
        {
            yield return new WaitForSeconds(delayExitAnimations);

            this.Log("StartExitAnimations (step 3)");
            // Kills the FADE_IN_OUT tweens so they stop animating alongside SHRINK.
            AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "FADE_IN_OUT");
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "SHRINK");

            // includeInactive is true, but only animations whose isActive flag is set are
            // retargeted below.
            DOTweenAnimation[] toMove = gameObject.GetComponentsInChildren<DOTweenAnimation>(true);
            foreach (DOTweenAnimation anim in toMove)
            {
                if (anim.id == "MOVE_OUT" && anim.isActive)
                {
                    // Kill(false) stops the old tween without completing it, so it does not jump
                    // to its original end; the tween is then rebuilt toward the crown transform,
                    // made linear and played.
                    anim.tween.Kill(false);
                    anim.endValueTransform = destinationPosition;
                    anim.CreateTween();
                    anim.tween.SetEase(Ease.Linear);
                    anim.tween.PlayForward();
                    this.Log("StartExitAnimations move to " + destinationPosition.position.ToString());
                }
            }
        }

        public void EndedExitAnimations()
        {
            this.Log("EndedExitAnimations (step 4)");
            // Completion is published before the listeners are removed and the object is
            // destroyed.
            EventBus.Instance.Publish(new GameVersusChannel.CrownWinAnimationFininshed());
            EventBus.Instance.RemoveAllListeners(this);
            Destroy(gameObject);
        }
    }
}
