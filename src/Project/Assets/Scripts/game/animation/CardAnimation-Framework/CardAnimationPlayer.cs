/*
 * Base class for card animation players. Subclasses override Play, Stop, Release and
 * AnimationCount, and keep their tweens in animationTweens so SetTweensTimeScale can change their
 * speed. They call Finished when they are done.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;
using DG.Tweening;
using Jalbelio.Events;
using SimpleJSON;

namespace Jalbelio.CardAnimations {
	public class CardAnimationPlayer : MHMonoBehaviour {

		public delegate void AnimationFinishedEvent();

		public event AnimationFinishedEvent OnAnimationFinished;

		public List<Tween> animationTweens;

		public int forcedAnimationId = -1;

		public virtual void Play() {}
		public virtual void Play(int index) {}
		public virtual void Stop() {}
		public void SetTweensTimeScale(float timeScale) {
			if (animationTweens != null) {
				foreach (var t in animationTweens)
					t.timeScale = timeScale;
			}
		}

		protected virtual void Release(){}

		/// <summary>
		/// Calls Release before notifying listeners, then clears all subscribers, so each
		/// subscription fires at most once.
		/// </summary>
		protected void Finished() {
			Release ();

			if (OnAnimationFinished != null)
				OnAnimationFinished ();
			//Clear all from the invocation list
			OnAnimationFinished = null;
		}

		public virtual int AnimationCount() {
			return 0;
		}
	}
}
