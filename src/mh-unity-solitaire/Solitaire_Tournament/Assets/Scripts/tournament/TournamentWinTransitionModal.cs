/*
 * Drives the win-transition modal through a chain of named child animations. The show event starts
 * the intro, and each completion callback runs a virtual hook for subclasses and then starts the
 * next stage. The intro chain is AnimationIN, CupIN, then CongratsIN; the exit chain is CupOUT,
 * AnimationOUT, then a short delay before the node is told the exit animation finished. The modal
 * view model captured on attach is needed by the enter, finish and fade-out steps.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using Jalbelio;

namespace AlraVex
{
    public class TournamentWinTransitionModal : MHMonoBehaviour, IModalEventListener
    {
		/// <summary>
		/// Set in AtModalAttach; AtModalEnter, FinishModal and OnFadeOutFinished dereference it.
		/// </summary>
		protected ModalViewModel myModalView;


		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;

            AtAfterModalAttach();
		}

        public virtual void AtAfterModalAttach()
        {
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
		{
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "AnimationIN");
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
			
		}

		public virtual void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
            FinishModal();
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
			
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{

		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
			myModalView.node.AfterEnterAnimationFinished ();
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
            StartOutAnimation();
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        public void FinishModal()
        {
            myModalView.Finish();
        }

        /// <summary>
        /// Public and not called within this class; it continues the chain once the intro animation
        /// completes.
        /// </summary>
        public void OnAnimationInFinished()
        {

            AfterInAnimationFinished();

            AnimationHelper.StartAllAnimationsInChildren(gameObject, "CupIN");
        }

        public virtual void AfterInAnimationFinished()
        {
            // Unity's Invoke finds the method by name, so renaming FinishModal stops this 2.5 s
            // auto-close without a compile error; an override that skips base also drops the
            // auto-close.
            Invoke("FinishModal", 2.5f);
        }

        public void OnCupAnimationInFinished()
        {
            AfterCupAnimationInFinished();

            AnimationHelper.StartAllAnimationsInChildren(gameObject, "CongratsIN");
        }

        public virtual void AfterCupAnimationInFinished()
        {

        }


        private void StartOutAnimation()
        {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "CupOUT");
        }

        public void OnCupAnimationOutFinished()
        {

            AfterCupOutAnimationFinished();

            AnimationHelper.StartAllAnimationsInChildren(gameObject, "AnimationOUT");
        }

        public virtual void AfterCupOutAnimationFinished()
        {

        }


        public void OnAnimationOutFinished()
        {

            AfterOutAnimationFinished();

            // Waits 0.3 s before reporting the exit as done; OnFadeOutFinished is also found by
            // name, so keep the string in step with the method.
            Invoke("OnFadeOutFinished", 0.3f);
        }

        public virtual void AfterOutAnimationFinished()
        {

        }

        //this also signals that the modal has finished animating
        public void OnFadeOutFinished()
        {
            AfterFadeOutAnimationFinished();

            myModalView.node.AfterExitAnimationFinished();
        }

        public virtual void AfterFadeOutAnimationFinished()
        {

        }
    }
}
