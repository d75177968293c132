// Stand-in for DOTween (Demigiant), the tweening library: tweens and sequences run on the engine
// stand-in's frame loop for their duration, then set the end value and call OnComplete. Only the
// members the game calls; the ease curves are plain approximations.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum LogBehaviour { Default, Verbose, ErrorsOnly }
	public enum UpdateType { Normal, Late, Fixed, Manual }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public delegate void TweenCallback();
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T value);

	public static class DOTween
	{
		internal static readonly List<Tween> active = new List<Tween>();
		static bool hooked;

		internal static void Add(Tween t)
		{
			if (!hooked)
			{
				hooked = true;
				Engine.OnFrame += () => Update(Time.deltaTime);
				Engine.OnReset += () => active.Clear();
			}
			active.Add(t);
		}

		static void Update(float dt)
		{
			foreach (var t in active.ToList())
				if (!t.killed && t.playing) t.Advance(dt);
			active.RemoveAll(t => t.killed);
		}

		public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }
		public static void SetTweensCapacity(int tweeners, int sequences) { }
		public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Tweener.Make(() => { float from = getter(); return p => setter(from + (endValue - from) * p); }, duration);
		}
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Tweener.Make(() => { int from = getter(); return p => setter((int)Math.Round(from + (endValue - from) * p)); }, duration);
		}
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Tweener.Make(() => { var from = getter(); return p => setter(Vector3.LerpUnclamped(from, endValue, p)); }, duration);
		}

		static IEnumerable<Tween> Matching(object targetOrId) { return active.Where(t => !t.killed && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId))).ToList(); }

		public static int Kill(object targetOrId, bool complete = false)
		{
			var list = Matching(targetOrId).ToList();
			foreach (var t in list) t.Kill(complete);
			return list.Count;
		}
		public static int KillAll(bool complete = false) { var list = active.ToList(); foreach (var t in list) t.Kill(complete); return list.Count; }
		public static int Restart(object target, object id, bool includeDelay = true)
		{
			var list = active.Where(t => !t.killed && Equals(t.target, target) && Equals(t.id, id)).ToList();
			foreach (var t in list) t.Restart(includeDelay);
			return list.Count;
		}
		public static int Play(object target, object id)
		{
			var list = active.Where(t => !t.killed && Equals(t.target, target) && Equals(t.id, id)).ToList();
			foreach (var t in list) t.Play();
			return list.Count;
		}
		public static List<Tween> TweensById(object id, bool playingOnly = false)
		{
			var list = active.Where(t => !t.killed && Equals(t.id, id) && (!playingOnly || t.playing)).ToList();
			return list.Count == 0 ? null : list;
		}

		internal static float Evaluate(Ease ease, float p)
		{
			switch (ease)
			{
				case Ease.Linear: return p;
				case Ease.InQuad: case Ease.InCubic: case Ease.InQuart: case Ease.InQuint: case Ease.InExpo: case Ease.InSine: case Ease.InCirc: return p * p;
				case Ease.InOutQuad: case Ease.InOutCubic: case Ease.InOutQuart: case Ease.InOutQuint: case Ease.InOutExpo: case Ease.InOutSine: case Ease.InOutCirc:
					return p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
				case Ease.InBack: return p * p * (2.70158f * p - 1.70158f);
				case Ease.OutBack: { var q = p - 1; return 1 + q * q * (2.70158f * q + 1.70158f); }
				default: return 1 - (1 - p) * (1 - p);
			}
		}
	}

	public abstract class Tween
	{
		internal float duration, delay, delayLeft, elapsed;
		internal int loops = 1, completedLoops;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool playing = true, killed, complete, started, autoKill = true, backwards, relative, isFrom;
		internal object id, target;
		internal TweenCallback onComplete, onUpdate, onStart, onStepComplete, onKill;

		public float timeScale = 1f;
		internal float Length { get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1); } }

		internal abstract void Begin();
		internal abstract void Apply(float position);

		internal void Advance(float dt)
		{
			dt *= timeScale;
			if (delayLeft > 0)
			{
				delayLeft -= dt;
				if (delayLeft > 0) return;
				dt = -delayLeft;
				delayLeft = 0;
			}
			if (!started) { started = true; Begin(); onStart?.Invoke(); }
			Goto(backwards ? elapsed - dt : elapsed + dt);
		}

		internal void Goto(float time)
		{
			if (!started) { started = true; Begin(); }
			float length = Length;
			elapsed = Math.Max(0f, Math.Min(time, length));
			if (duration <= 0) Apply(1f);
			else
			{
				int loop = (int)(elapsed / duration);
				float local = elapsed - loop * duration;
				if (elapsed >= length && length > 0) { loop = Math.Max(loops, 1) - 1; local = duration; }
				while (completedLoops < loop) { completedLoops++; onStepComplete?.Invoke(); }
				bool yoyoBack = loopType == LoopType.Yoyo && loop % 2 == 1;
				Apply(yoyoBack ? 1 - local / duration : local / duration);
			}
			onUpdate?.Invoke();
			if ((!backwards && elapsed >= length) || (backwards && elapsed <= 0)) Finish();
		}

		void Finish()
		{
			playing = false;
			if (backwards) return;
			complete = true;
			onComplete?.Invoke();
			if (autoKill) Kill(false);
		}

		public void Kill(bool complete = false)
		{
			if (killed) return;
			if (complete && !this.complete) { Goto(Length); if (killed) return; }
			killed = true;
			playing = false;
			onKill?.Invoke();
		}
		public void Complete() { if (!killed && !complete) { backwards = false; Goto(Length); } }
		public void Complete(bool withCallbacks) { Complete(); }
		public void Play() { if (!killed) playing = true; }
		public void Pause() { playing = false; }
		public void PlayForward() { if (killed) return; backwards = false; playing = true; }
		public void PlayBackwards() { if (killed) return; backwards = true; playing = true; }
		public void Restart(bool includeDelay = true, float changeDelayTo = -1)
		{
			if (killed) return;
			if (changeDelayTo >= 0) delay = changeDelayTo;
			complete = false; backwards = false; completedLoops = 0;
			delayLeft = includeDelay ? delay : 0;
			if (started) Goto(0); else elapsed = 0;
			playing = true;
		}
		public void Rewind(bool includeDelay = true) { if (killed) return; if (started) Goto(0); complete = false; playing = false; completedLoops = 0; delayLeft = includeDelay ? delay : 0; }
		public void Goto(float to, bool andPlay) { if (killed) return; Goto(to); playing = andPlay && !complete; }
		public bool IsPlaying() { return !killed && playing; }
		public bool IsActive() { return !killed; }
		public bool IsComplete() { return complete; }
		public float Duration(bool includeLoops = true) { return includeLoops ? Length : duration; }
		public float Elapsed(bool includeLoops = true) { return includeLoops ? elapsed : elapsed % Math.Max(duration, 1e-6f); }
	}

	public class Tweener : Tween
	{
		Func<Action<float>> prepare;
		Action<float> apply;

		internal static Tweener Make(Func<Action<float>> prepare, float duration)
		{
			var t = new Tweener { prepare = prepare, duration = duration };
			DOTween.Add(t);
			return t;
		}
		internal override void Begin() { if (apply == null) apply = prepare(); }
		internal override void Apply(float p)
		{
			Begin();
			var e = DOTween.Evaluate(ease, p);
			apply(isFrom ? 1 - e : e);
		}
		public Tweener From() { isFrom = true; return this; }
	}

	public class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
		readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
		float lastPosition = -1, appendAt;

		internal Sequence() { ease = Ease.Linear; }

		Sequence Place(float at, Tween t)
		{
			DOTween.active.Remove(t);
			t.playing = false;
			items.Add(new KeyValuePair<float, Tween>(at, t));
			duration = Math.Max(duration, at + t.delay + t.Length);
			return this;
		}
		public Sequence Append(Tween t) { float at = duration; appendAt = at; return Place(at, t); }
		public Sequence Join(Tween t) { return Place(appendAt, t); }
		public Sequence Insert(float at, Tween t) { return Place(at, t); }
		public Sequence Prepend(Tween t)
		{
			float shift = t.delay + t.Length;
			for (int i = 0; i < items.Count; i++) items[i] = new KeyValuePair<float, Tween>(items[i].Key + shift, items[i].Value);
			for (int i = 0; i < callbacks.Count; i++) callbacks[i] = new KeyValuePair<float, TweenCallback>(callbacks[i].Key + shift, callbacks[i].Value);
			duration += shift;
			return Place(0, t);
		}
		public Sequence AppendInterval(float interval) { appendAt = duration; duration += interval; return this; }
		public Sequence PrependInterval(float interval) { return Prepend(new Interval(interval)); }
		public Sequence AppendCallback(TweenCallback callback) { callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback)); return this; }
		public Sequence InsertCallback(float at, TweenCallback callback) { callbacks.Add(new KeyValuePair<float, TweenCallback>(at, callback)); duration = Math.Max(duration, at); return this; }

		internal override void Begin() { }
		internal override void Apply(float p)
		{
			float position = p * duration;
			foreach (var item in items.ToList())
			{
				var t = item.Value;
				float local = position - item.Key - t.delay;
				if (local < 0 && !t.started) continue;
				bool wasComplete = t.complete;
				t.Goto(Math.Max(0, local));
				if (t.complete && !wasComplete) t.killed = false;
			}
			foreach (var cb in callbacks.ToList())
				if (cb.Key <= position && cb.Key > lastPosition) cb.Value();
			if (position < lastPosition) lastPosition = -1; else lastPosition = position;
			if (position <= 0) lastPosition = -1;
		}

		class Interval : Tween { public Interval(float d) { duration = d; } internal override void Begin() { } internal override void Apply(float p) { } }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; t.delayLeft = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { return t; }
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { return t; }
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { t.autoKill = autoKill; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
		public static T Play<T>(this T t) where T : Tween { t.Play(); return t; }
		public static T Pause<T>(this T t) where T : Tween { t.Pause(); return t; }
	}

	public static class ShortcutExtensions
	{
		static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
		{
			return Tweener.Make(() => { var from = get(); return p => set(Vector3.LerpUnclamped(from, end, p)); }, duration).SetTarget(target);
		}
		static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
		{
			return Tweener.Make(() => { var from = get(); return p => set(from + (end - from) * p); }, duration).SetTarget(target);
		}

		public static Tweener DOMove(this Transform t, Vector3 end, float duration, bool snapping = false) { return Vector(t, () => t.position, v => t.position = v, end, duration); }
		public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration, bool snapping = false) { return Vector(t, () => t.localPosition, v => t.localPosition = v, end, duration); }
		public static Tweener DOScale(this Transform t, Vector3 end, float duration) { return Vector(t, () => t.localScale, v => t.localScale = v, end, duration); }
		public static Tweener DOScale(this Transform t, float end, float duration) { return DOScale(t, new Vector3(end, end, end), duration); }
		public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) { return Vector(t, () => t.eulerAngles, v => t.eulerAngles = v, end, duration); }
		public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) { return Vector(t, () => t.localEulerAngles, v => t.localEulerAngles = v, end, duration); }
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return Tweener.Make(() => { var from = t.position; return p => t.position = PathPoint(from, path, p); }, duration).SetTarget(t);
		}
		internal static Vector3 PathPoint(Vector3 from, IList<Vector3> path, float p)
		{
			if (path.Count == 0) return from;
			float f = Mathf.Clamp01(p) * path.Count;
			int i = Math.Min((int)f, path.Count - 1);
			var a = i == 0 ? from : path[i - 1];
			return Vector3.LerpUnclamped(a, path[i], f - i);
		}
		public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration, bool snapping = false) { return Vector(t, () => t.anchoredPosition, v => t.anchoredPosition = v, end, duration); }
		public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration, bool snapping = false) { return Float(t, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v), end, duration); }
		public static Tweener DOSizeDelta(this RectTransform t, Vector2 end, float duration, bool snapping = false) { return Vector(t, () => t.sizeDelta, v => t.sizeDelta = v, end, duration); }
		public static Tweener DOFade(this CanvasGroup g, float end, float duration) { return Float(g, () => g.alpha, v => g.alpha = v, end, duration); }
		public static int DOKill(this Component c, bool complete = false) { return DOTween.Kill(c, complete); }
	}

	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
}
