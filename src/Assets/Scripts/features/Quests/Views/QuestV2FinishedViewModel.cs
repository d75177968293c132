/*
 * Quest view for finished quests. Init puts it in the loading state, and StartAnimations switches
 * it to the completed ribbon and celebration. Both steps restart the child animations with
 * "START", and ReleaseObject sends "STOP" to the children before the base release runs.
 */
using UnityEngine;

namespace Jalbelio.QuestsV2
{
    public class QuestV2FinishedViewModel : QuestV2ViewModel
    {
        public GameObject loadingAnimation;
        public GameObject completedRibbon;
        public GameObject celebrationContainer;

        new private void Start()
        {
            base.Start();
        }

        public override void Init(QuestModel model, Sprite backgroundSprite)
        {
            base.Init(model, backgroundSprite);
            SetCelebration(false);
        }

        public override void StartAnimations()
        {
            SetCelebration(true);
        }

        /// <summary>
        /// The loading object is always in the opposite state to the ribbon and celebration. START
        /// is sent on both calls, so the children animate in the loading state too.
        /// </summary>
        private void SetCelebration(bool showCelebration)
        {
            loadingAnimation.SetActive(!showCelebration);
            completedRibbon.SetActive(showCelebration);
            celebrationContainer.SetActive(showCelebration);
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "START");
        }

        public override void ReleaseObject()
        {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "STOP");
            base.ReleaseObject();
        }
    }
}
