/*
 * A pooled shadow that sizes itself to a card's bounds, grows with a tween and follows a target
 * transform each frame until hidden.
 */
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;
using RectTransform = UnityEngine.RectTransform;

namespace AlraVex
{
    public class CardShadow : MHMonoBehaviour, IPoolRelease
    {
        public RectTransform rectTransform;

        private float targetSize = 1.3f;
        private float animationDuration = 0.5f;
        private float cardHeight = 201;

        private Transform target; 

        void Start()
        {
            base.Start();
        }

        public void Show(Bounds bounds, Transform target)
        {
            this.target = target;
            transform.position = bounds.center;
            rectTransform.sizeDelta = 2 * bounds.extents;

            Vector2 sizeLimit = new Vector2(rectTransform.sizeDelta.x * targetSize,
                rectTransform.sizeDelta.y - cardHeight + (cardHeight * targetSize));
            rectTransform.DOSizeDelta(sizeLimit, animationDuration);
        }

        public void Hide()
        {
            target = null;
            rectTransform.localScale = Vector3.one;
            ReleaseObject();
        }

        public void ReleaseObject()
        {
            // Killing tweens first stops a running size animation from acting on the object after
            // it is back in the pool.
            rectTransform.DOKill();
            PoolManager.ReleaseObject(gameObject);
        }

        void LateUpdate()
        {
            if (target == null)
                return;
            transform.position = target.position;
        }
    }
}
