/*
 * Registers and runs the content's in and out animations for one modal view model. The constructor
 * measures the canvas once for all instances, then registers one animation per direction on the
 * content object. Each is tagged with the options' ID plus "_IN" or "_OUT", and StartInAnimation
 * and StartOutAnimation later run the registered animations by that tag. When a direction is None,
 * its start method skips straight to the finished callback, which publishes the matching event on
 * the modal bus. The out path then ends the feature through the view model.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using DG.Tweening;

namespace Jalbelio.Modals
{
    public class ModalViewModelAnimations : MHObject
    {
        private ModalViewModel modalViewModel;
        private Modal modal;
        /// <summary>
        /// Static, so it is shared by every instance: the first constructor to see it at zero
        /// measures the parent canvas, and later modals reuse that size even under a different
        /// canvas.
        /// </summary>
        private static Vector2 canvasSize;

        public ModalViewModelAnimations(ModalViewModel modalViewModel)
        {
            this.modalViewModel = modalViewModel;
            this.modal = modalViewModel.modal;
            if (canvasSize == Vector2.zero)
            {
                RectTransform canvasRT = modalViewModel.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
                // Width and height are rounded to whole units; for example, a 1079.6 by 1920.2
                // rect gives 1080 by 1920. The slide offsets below are whole-canvas distances
                // built from these.
                canvasSize = new Vector2(Mathf.RoundToInt(canvasRT.rect.width), Mathf.RoundToInt(canvasRT.rect.height));
            }
            this.UpdateAnimations();
        }

        void UpdateAnimations()
        {
            // The CanvasGroup is optional; without one, only the transform is reset.
            CanvasGroup canvasGroup = this.modalViewModel.myContentGO.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
            }
            GameObjectHelper.ResetLocalPositionScaleRotation(this.modalViewModel.myContentGO);
            // With both directions None, nothing is registered; the start methods then call the
            // finished callbacks directly.
            if (this.modal.options.inAnimation.type == AnimationType.None && this.modal.options.outAnimation.type == AnimationType.None)
            {
                return;
            }

            // Registration uses the direction's ID plus "_IN", so FadeIn for the in direction and
            // FadeOut for the out direction on the same content get "ModalFadeInOrOut_IN" and
            // "ModalFadeInOrOut_OUT" and do not collide. None has no case, so that direction
            // registers nothing. The boolean passed is true for FadeIn, Grow and all four slides
            // here, and false for FadeOut and Shrink.
            switch (this.modal.options.inAnimation.type)
            {
                case AnimationType.FadeIn:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", 0, modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.FadeOut:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", 0, modal.options.inAnimation.duration, modal.options.inAnimation.ease, false, this.InAnimationFinished);
                    break;

                case AnimationType.LeftToRight:
                    // Slide-in offsets are one canvas width or height toward the side named first;
                    // for example, with a 1080-wide canvas, LeftToRight gives (-1080, 0, 0).
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", new Vector3(-canvasSize.x, 0, 0), modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.RightToLeft:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", new Vector3(canvasSize.x, 0, 0), modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.BottomToTop:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", new Vector3(0, -canvasSize.y, 0), modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.TopToBottom:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", new Vector3(0, canvasSize.y, 0), modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.Grow:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", 0.1f, modal.options.inAnimation.duration, modal.options.inAnimation.ease, true, this.InAnimationFinished);
                    break;

                case AnimationType.Shrink:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN", 0.1f, modal.options.inAnimation.duration, modal.options.inAnimation.ease, false, this.InAnimationFinished);
                    break;
            }

            // Alpha and transform are restored after each registration, so the out registration,
            // and the content itself, start from the rest state whatever the in registration left.
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
            }
            GameObjectHelper.ResetLocalPositionScaleRotation(this.modalViewModel.myContentGO);

            switch (this.modal.options.outAnimation.type)
            {
                case AnimationType.FadeIn:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", 0, modal.options.outAnimation.duration, modal.options.outAnimation.ease, true, this.OutAnimationFinished);
                    break;

                case AnimationType.FadeOut:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", 0, modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;

                case AnimationType.LeftToRight:
                    // Slide-out offsets point toward the side named last, mirroring the in case:
                    // LeftToRight out gives (1080, 0, 0) on a 1080-wide canvas. The boolean is
                    // false for all four slides here.
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", new Vector3(canvasSize.x, 0, 0), modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;

                case AnimationType.RightToLeft:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", new Vector3(-canvasSize.x, 0, 0), modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;

                case AnimationType.BottomToTop:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", new Vector3(0, canvasSize.y, 0), modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;

                case AnimationType.TopToBottom:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", new Vector3(0, -canvasSize.y, 0), modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;

                case AnimationType.Grow:
                    // Grow and Shrink both pass 0.1 in either direction; only the boolean
                    // separates them.
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", 0.1f, modal.options.outAnimation.duration, modal.options.outAnimation.ease, true, this.OutAnimationFinished);
                    break;

                case AnimationType.Shrink:
                    AnimationHelper.UpdateAnimation(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT", 0.1f, modal.options.outAnimation.duration, modal.options.outAnimation.ease, false, this.OutAnimationFinished);
                    break;
            }
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
            }
            GameObjectHelper.ResetLocalPositionScaleRotation(this.modalViewModel.myContentGO);
        }

        #region Control

        /// <summary>
        /// Centres the content before running the tagged in animations; with None it skips to
        /// InAnimationFinished, so AtModalInAnimationFinished is published either way. ID is read
        /// only after the None check, since GetAnimationTypeID throws for None.
        /// </summary>
        public void StartInAnimation()
        {
            if (this.modal.options.inAnimation.type != AnimationType.None)
            {
                GameObjectHelper.SetCenterd(this.modalViewModel.myContentGO);
                AnimationHelper.StartAllAnimationsInChildren(this.modalViewModel.myContentGO, modal.options.inAnimation.ID + "_IN");
            }
            else
            {
                this.InAnimationFinished();
            }
        }

        /// <summary>
        /// Follows the same pattern as the in path; with None, the feature is finished at once
        /// through OutAnimationFinished.
        /// </summary>
        public void StartOutAnimation()
        {
            if (this.modal.options.outAnimation.type != AnimationType.None)
            {
                GameObjectHelper.SetCenterd(this.modalViewModel.myContentGO);
                AnimationHelper.StartAllAnimationsInChildren(this.modalViewModel.myContentGO, modal.options.outAnimation.ID + "_OUT");
            }
            else
            {
                this.OutAnimationFinished();
            }
        }

        #endregion

        #region Animation finished

        /// <summary>
        /// Calls SetStretched on the content after the SetCenterd done at start and resets its
        /// local transform, then announces the end of the in animation on the modal bus.
        /// </summary>
        public void InAnimationFinished()
        {
            GameObjectHelper.SetStretched(this.modalViewModel.myContentGO);
            GameObjectHelper.ResetLocalPositionScaleRotation(this.modalViewModel.myContentGO);
            this.modal.myBus.Publish(new ModalChannel.AtModalInAnimationFinished());
        }

        /// <summary>
        /// The event is published before FinishFeature, so bus listeners hear it before the node is
        /// told the feature is done.
        /// </summary>
        public void OutAnimationFinished()
        {
            this.modal.myBus.Publish(new ModalChannel.AtModalOutAnimationFinished());
            this.modalViewModel.FinishFeature();
        }

        #endregion
    }
}
