/*
 * Resizes this object's RectTransform to one of three preset heights while the width stays at
 * curtainXSize. The change can be instant through SetDownSize and SetDefaultSize, or tweened
 * linearly with DOTween over animationDuration, or over towerDownDuration for the tower-down move.
 * Every method first looks up the RectTransform through GetRectTransform, which caches it on first
 * use.
 */
using UnityEngine;
using DG.Tweening;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Base;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Tower
{
    public class GameTowerBackgroundAnimations : MHMonoBehaviour
    {
        /// <summary>
        /// Filled lazily by GetRectTransform.
        /// </summary>
        private RectTransform        rectTransform;

        public float animationDuration = 1.0f;

        public float towerDownDuration = 2.0f;

        /// <summary>
        /// Target sizes in UI units. For example, StartDefaultAnimation tweens to 1920 by 1330.
        /// </summary>
        public int curtainXSize = 1920;
        public int curtainDownYSize = 2000;
        public int curtainDefaultYSize = 1330;
        public int curtainTopYSize = 1000;

        void GetRectTransform()
        {
            if (rectTransform == null)
            {
                rectTransform = this.GetComponent<RectTransform>();
            }
        }

        #region CurtainsAnimation

        public void SetDownSize()
        {
            GetRectTransform();
            rectTransform.sizeDelta = new Vector2(curtainXSize, curtainDownYSize);
        }

        public void SetDefaultSize()
        {
            GetRectTransform();
            rectTransform.sizeDelta = new Vector2(curtainXSize, curtainDefaultYSize);
        }

        // animation callback
        public void StartDownAnimation(System.Action callback = null)
        {
            GetRectTransform();
            // Snapping is on, so the tweened size stays on whole numbers. The callback runs only
            // on completion, so a tween killed before completing never calls it.
            rectTransform.DOSizeDelta(new Vector2(curtainXSize, curtainDownYSize), animationDuration, true).SetEase(Ease.Linear).OnComplete(() => 
                {
                if (callback != null)
                {
                    callback();
                }
            });
        }

        // animation callback
        public void StartDefaultAnimation(System.Action callback = null)
        {
            GetRectTransform();
            rectTransform.DOSizeDelta(new Vector2(curtainXSize, curtainDefaultYSize), animationDuration, true).SetEase(Ease.Linear).OnComplete(() => 
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
        }

        // animation callback
        public void StartUpAnimation(System.Action callback = null)
        {
            GetRectTransform();
            rectTransform.DOSizeDelta(new Vector2(curtainXSize, curtainTopYSize), animationDuration, true).SetEase(Ease.Linear).OnComplete(() => 
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
        }

        #endregion

        #region TowerDownAnimation

        public void StartTowerDownAnimation()
        {
            GetRectTransform();
            // Has the same target as StartDefaultAnimation but runs over towerDownDuration and
            // takes no callback.
            rectTransform.DOSizeDelta(new Vector2(curtainXSize, curtainDefaultYSize), towerDownDuration, true).SetEase(Ease.Linear);
        }

        #endregion

    }
}
