using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

using Jalbelio.Base;
using Jalbelio.ResourceLoading;

namespace Jalbelio.FTUE
{
    /// <summary>
    /// In game Bubble with some text
    /// Offers callbacks at clicks and show
    /// User may define an autoclose or click to close
    /// Uses native anim with 2 keys, use this.Show() and this.Hide()
    /// </summary>
    public class TutorialBubble : MHMonoBehaviour, IPointerClickHandler, IPoolRelease
    {
        public Text textComponent;

        public string inAnimationKey;
        public string outAnimationKey;
        public float autoCloseDelay = 7f;
        public float tapEnableDelay = 1f;
        public bool closeOnClick = false;
        public bool autoHide = true;
        bool canClick = false;

        /// <summary>
        /// Reset only in Show, so a reused bubble must be shown before ReleaseObject takes effect
        /// again.
        /// </summary>
        bool released = false;

        List<Sequence> timers = new List<Sequence>();

        /// <summary>
        /// Starts in animation
        /// </summary>
        public void Show()
        {
            released = false;
            AnimationHelper.StartAllAnimationsInChildren(gameObject, inAnimationKey);
        }

        /// <summary>
        /// Starts out animation
        /// </summary>
        public void Hide()
        {
            // Clicks are disabled at once, so taps during the out animation are ignored.
            canClick = false;
            AnimationHelper.StartAllAnimationsInChildren(gameObject, outAnimationKey);
        }

        /// <summary>
        /// Do not call directly, this is the AnimationEventGeneric callback at end of In animation
        /// </summary>
        public void ShowAnimationFinished()
        {
            // Both timers start when the in animation ends. With defaults, taps are accepted after
            // 1s and the bubble hides itself after 7s.
            var timer = DOTween.Sequence();
            timer.AppendInterval(tapEnableDelay);
            timer.AppendCallback(delegate ()
            {
                canClick = true;
            });
            timer.Play();
            // Timers carry no id, so they are kept here to be killed on release.
            timers.Add(timer);

            if (autoHide)
            {
                timer = DOTween.Sequence();
                timer.AppendInterval(autoCloseDelay);
                timer.AppendCallback(delegate ()
                {
                    Hide();
                });
                timer.Play();
                timers.Add(timer);
            }
        }

         
        /// <summary>
        /// Do not call directly, this is the AnimationEventGeneric callback at end of Out animation
        /// </summary>
        public void HideAnimationFinished()
        {
            // Invoked before ReleaseObject, because release clears the event.
            if (hideCallback != null)
                hideCallback();
            ReleaseObject();
        }


        public event System.Action clickCallback;

        public event System.Action hideCallback;

        public void ReleaseObject()
        {
            if (released) return;
            released = true;
            // Cleared so a reused bubble does not briefly show the previous text.
            textComponent.text = string.Empty;
            clickCallback = null;
            hideCallback = null;
            canClick = false;
            foreach (var botTimer in timers)
                botTimer.Kill();
            PoolManager.ReleaseObject(gameObject);
        }


        public void OnPointerClick(PointerEventData pointerEventData)
        {
            if (canClick == false) return;
            // Cleared before the callback, so only the first tap after the enable delay is
            // handled.
            canClick = false;

            if (clickCallback != null)
                clickCallback();

            if (closeOnClick)
                Hide();
        }

        /// <summary>
        /// Creates an auto closing TutorialBubble at indicated position and parent, 
        /// with specified in game text (this is in-game key!). 
        /// </summary>
        public static TutorialBubble Create(string text, Vector3 position, Transform parent,
                                            bool closeAtClick = false, System.Action ckickCallback = null,
                                            bool autoHide = true, System.Action hideCallback = null)
        {
            var go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TutorialModal", "TutorialBubble"));
            go.transform.SetParent(parent);
            go.transform.localPosition = position;
            GameObjectHelper.SetStretched(go);
            var tb = go.GetComponent<TutorialBubble>();
            // The text argument is a language key, not display text.
            tb.textComponent.text = Language.Get(text);
            tb.closeOnClick = closeAtClick;
            tb.autoHide = autoHide;
            if (ckickCallback != null)
            {
                tb.clickCallback += ckickCallback;
            }
            if (hideCallback != null)
            {
                tb.hideCallback += hideCallback;
            }
            // Create does not call Show; the caller must start the in animation.
            return tb;
        }
    }
}
