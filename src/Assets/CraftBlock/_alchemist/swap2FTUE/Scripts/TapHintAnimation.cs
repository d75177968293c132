/*
 * Spawns a pooled tap-hint prefab under a parent at a local position and plays its "Tap" child
 * animations, with an optional delay before they start. When the animation finishes, it runs an
 * optional callback and returns the object to the pool. Create spawns and positions the object,
 * attaches the callback and starts the delayed animation.
 */
using DG.Tweening;
using UnityEngine;

using Jalbelio.Base;
using Jalbelio.ResourceLoading;

namespace Jalbelio.FTUE
{
    /// <summary>
    /// Animates a HUD white ball animation regular interval to indicate the player where to click
    /// It uses the Pool system
    /// </summary>
    public class TapHintAnimation : MHMonoBehaviour, IPoolRelease
    {
        public float delay = 2f;
        public System.Action callback;
        bool released = false;

        public void OnAnimationFinished()
        {
            if (callback != null)
                callback();
            ReleaseObject();
        }

        public void ReleaseObject()
        {
            // Repeated releases return early, so the object goes back to the pool only once.
            if (released) return;
            released = true;
            callback = null;
            StopAllCoroutines();
            // Kills the delay sequence tagged with this component, so a pending callback cannot
            // reactivate a released object.
            DOTween.Kill(this);
            PoolManager.ReleaseObject(gameObject);
        }

        void StartAnimationWithDelay(float delayInSeconds)
        {
            released = false;
            // A delay of 2 hides the object, waits two seconds, then shows it and plays the
            // animations.
            if (delayInSeconds != 0)
            {
                gameObject.SetActive(false);
                var seq = DOTween.Sequence().SetId(this);
                seq.AppendInterval(delayInSeconds);
                seq.AppendCallback(delegate ()
                {
                    gameObject.SetActive(true);
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "Tap");
                });
            }
            else
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "Tap");
            }
        }



        public static TapHintAnimation Create(Vector3 position, Transform parent, System.Action callback = null)
        {
            var go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TutorialModal", "TapHintAnimation"));
            go.transform.SetParent(parent);
            go.ResetLocalPositionScaleRotation();
            go.transform.localPosition = position;
            var tutorialHand = go.GetComponent<TapHintAnimation>();
            if (callback != null)
            {
                tutorialHand.callback += callback;
            }
            tutorialHand.StartAnimationWithDelay(tutorialHand.delay);
            return tutorialHand;
        }
    }
}
