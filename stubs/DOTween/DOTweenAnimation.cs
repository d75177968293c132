// Stand-in for DOTween Pro's DOTweenAnimation and DOTweenPath components: an animation set up in a
// prefab (type, end value, duration, id) whose tween is made at Awake, targets the component's object,
// and plays at once if autoPlay. Only the members the game calls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
	public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation, PunchScale, ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize, CameraPixelRect, CameraRect, UIWidthHeight }

	public class DOTweenAnimation : MonoBehaviour
	{
		public string id = "";
		public bool isActive = true;
		public bool autoPlay = true;
		public bool autoKill = true;
		public bool isFrom;
		public bool isRelative;
		public bool optionalBool0;
		public bool hasOnComplete;
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		public DOTweenAnimationType animationType = DOTweenAnimationType.None;
		public float endValueFloat;
		public Vector3 endValueV3;
		public Vector2 endValueV2;
		public Transform endValueTransform;
		public RotateMode optionalRotationMode = RotateMode.Fast;
		public UnityEvent onComplete = new UnityEvent();
		public Tween tween;

		void Awake()
		{
			if (!isActive) return;
			CreateTween();
		}

		public void CreateTween()
		{
			var t = transform;
			var cg = GetComponent<CanvasGroup>();
			Vector3 end = endValueTransform != null ? endValueTransform.position : endValueV3;
			switch (animationType)
			{
				case DOTweenAnimationType.Move: tween = t.DOMove(end, duration); break;
				case DOTweenAnimationType.LocalMove: tween = t.DOLocalMove(end, duration); break;
				case DOTweenAnimationType.Rotate: tween = t.DORotate(end, duration, optionalRotationMode); break;
				case DOTweenAnimationType.LocalRotate: tween = t.DOLocalRotate(end, duration, optionalRotationMode); break;
				case DOTweenAnimationType.Scale: tween = optionalBool0 ? t.DOScale(endValueFloat, duration) : t.DOScale(end, duration); break;
				// Without a CanvasGroup this tweens a value that goes nowhere, so nothing fades,
				// whereas DOTween Pro would fade the target's Image, SpriteRenderer, Text or
				// similar component.
				case DOTweenAnimationType.Fade: tween = cg != null ? cg.DOFade(endValueFloat, duration) : DOTween.To(() => 0f, x => { }, endValueFloat, duration); break;
				case DOTweenAnimationType.UIWidthHeight: tween = ((RectTransform)t).DOSizeDelta(endValueV2, duration); break;
				// Color, Text, punch, shake and camera types land here and animate nothing, though
				// delay, loops and onComplete still run; DOTween Pro animates each of them.
				default: tween = DOTween.To(() => 0f, x => { }, 1f, duration); break;
			}
			if (isFrom && tween is Tweener tw) tw.From();
			// isRelative is never applied here, whereas DOTween Pro makes the tween relative when
			// it is set.
			tween.SetTarget(gameObject).SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill).SetEase(easeType).SetId(id);
			tween.OnComplete(() => { if (onComplete != null) onComplete.Invoke(); });
			if (!autoPlay) tween.Pause();
		}

		public void DOPlay() { if (tween != null) tween.Play(); }
		public void DOPlayForward() { if (tween != null) tween.PlayForward(); }
		public void DOPlayBackwards() { if (tween != null) tween.PlayBackwards(); }
		public void DORestart(bool fromHere = false) { if (tween == null) CreateTween(); tween.Restart(); }
		public void DOComplete() { if (tween != null) tween.Complete(); }
		public void DOKill() { if (tween != null) tween.Kill(); tween = null; }
		public void DOPause() { if (tween != null) tween.Pause(); }
	}

	public class DOTweenPath : MonoBehaviour
	{
		public List<Vector3> wps = new List<Vector3>();
		public PathType pathType = PathType.Linear;
		public PathMode pathMode = PathMode.Full3D;
		public int pathResolution = 10;
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		public bool autoPlay = true;
		public Tween tween;

		void Awake()
		{
			tween = transform.DOPath(wps.ToArray(), duration, pathType, pathMode, pathResolution).SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetTarget(gameObject);
			if (!autoPlay) tween.Pause();
		}

		public Tween GetTween() { return tween; }
		public void DOPlay() { if (tween != null) tween.Play(); }
		public void DORestart(bool fromHere = false) { if (tween != null) tween.Restart(); }
	}
}
