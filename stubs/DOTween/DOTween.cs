// Stand-in for DOTween (Demigiant), the tweening library: tweens and sequences run on the engine
// stand-in's frame loop for their duration, then set the end value and call OnComplete. Only the
// members the game calls; the ease curves are plain approximations.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum LogBehaviour { Default, Verbose, ErrorsOnly }
	public enum UpdateType { Normal, Late, Fixed, Manual }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public delegate void TweenCallback();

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

		/// <summary>
		/// Its arguments are ignored and nothing is set up here, unlike DOTween, which applies the
		/// recycling, safe-mode and logging settings it is given.
		/// </summary>
		public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }
		/// <summary>
		/// Does nothing here, unlike DOTween, which sets the sizes of its tween pools.
		/// </summary>
		public static void SetTweensCapacity(int tweeners, int sequences) { }
		public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			var t = Tweener.Make(() => { float from = getter(); return p => setter(from + (endValue - from) * p); }, duration);
			t.rebind = (a, b) => { float from = Convert.ToSingle(a), to = Convert.ToSingle(b); return p => setter(from + (to - from) * p); };
			return t;
		}
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			var t = Tweener.Make(() => { int from = getter(); return p => setter((int)Math.Round(from + (endValue - from) * p)); }, duration);
			t.rebind = (a, b) => { int from = Convert.ToInt32(a), to = Convert.ToInt32(b); return p => setter((int)Math.Round(from + (to - from) * p)); };
			return t;
		}
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			var t = Tweener.Make(() => { var from = getter(); return p => setter(Vector3.LerpUnclamped(from, endValue, p)); }, duration);
			t.rebind = (a, b) => { Vector3 from = (Vector3)a, to = (Vector3)b; return p => setter(Vector3.LerpUnclamped(from, to, p)); };
			return t;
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
			foreach (var t in list) t.DoPlay();
			return list.Count;
		}
		public static List<Tween> TweensById(object id, bool playingOnly = false)
		{
			var list = active.Where(t => !t.killed && Equals(t.id, id) && (!playingOnly || t.playing)).ToList();
			return list.Count == 0 ? null : list;
		}

		internal static float Evaluate(Ease ease, float p)
		{
			// Every In ease is the same quadratic here. Every ease without its own case below
			// falls to the OutQuad curve in the default branch, including all Out eases, Elastic,
			// Bounce and Flash. DOTween gives each ease its own curve.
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
			MoveTo(backwards ? elapsed - dt : elapsed + dt);
		}

		internal void MoveTo(float time)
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
			if (autoKill) DoKill(false);
		}

		internal void DoKill(bool complete)
		{
			if (killed) return;
			if (complete && !this.complete) { MoveTo(Length); if (killed) return; }
			killed = true;
			playing = false;
			onKill?.Invoke();
		}
		public void Complete() { if (!killed && !complete) { backwards = false; MoveTo(Length); } }
		public void Complete(bool withCallbacks) { Complete(); }
		internal void DoPlay() { if (!killed) playing = true; }
		internal void DoPause() { playing = false; }
		public void PlayForward() { if (killed) return; backwards = false; playing = true; }
		public void PlayBackwards() { if (killed) return; backwards = true; playing = true; }
		public void Restart(bool includeDelay = true, float changeDelayTo = -1)
		{
			if (killed) return;
			if (changeDelayTo >= 0) delay = changeDelayTo;
			complete = false; backwards = false; completedLoops = 0;
			delayLeft = includeDelay ? delay : 0;
			if (started) MoveTo(0); else elapsed = 0;
			playing = true;
		}
		public void Rewind(bool includeDelay = true) { if (killed) return; if (started) MoveTo(0); complete = false; playing = false; completedLoops = 0; delayLeft = includeDelay ? delay : 0; }
		public void Goto(float to, bool andPlay = false) { if (killed) return; MoveTo(to); playing = andPlay && !complete; }
		public void ForceInit() { if (!killed && !started) { started = true; Begin(); } }
		public bool IsInitialized() { return started; }
		internal Func<Vector3[]> pathOf;
		/// <summary>A path tween's length (its start and waypoints), once initialized; -1 for other tweens.</summary>
		public float PathLength()
		{
			if (pathOf == null || !started) return -1f;
			var pts = pathOf(); float len = 0;
			for (int k = 1; k < pts.Length; k++) len += Vector3.Distance(pts[k - 1], pts[k]);
			return len;
		}
		/// <summary>The point at a fraction of a path tween's length, once initialized; zero for other tweens.</summary>
		public Vector3 PathGetPoint(float pathPercentage)
		{
			if (pathOf == null || !started) return Vector3.zero;
			return ShortcutExtensions.PointAlong(pathOf(), pathPercentage);
		}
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

		internal Func<object, object, Action<float>> rebind;
		/// <summary>Tweens between new start and end values (and a new duration if given), from the start.</summary>
		public Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1)
		{
			if (rebind == null) throw new NotSupportedException("ChangeValues on a shortcut tween");
			apply = rebind(newStartValue, newEndValue);
			started = true;
			if (newDuration > 0) duration = newDuration;
			elapsed = 0; complete = false; completedLoops = 0;
			return this;
		}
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
				t.MoveTo(Math.Max(0, local));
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
		/// <summary>
		/// The overshoot is ignored here, unlike DOTween, which uses it to shape Back, Elastic and
		/// Flash eases.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; t.delayLeft = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		/// <summary>
		/// Both SetUpdate overloads return the tween unchanged here, so every tween advances by
		/// Time.deltaTime on the frame loop. In DOTween, an independent update ignores the time
		/// scale and the update type picks the loop.
		/// </summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { return t; }
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { return t; }
		/// <summary>
		/// The flag is stored, but no tweener here reads it, so end values stay absolute. In
		/// DOTween, a relative end value is added to the start value.
		/// </summary>
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { t.autoKill = autoKill; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
		// As DOTween: on a null tween these do nothing (DOTween only logs a warning).
		public static T Play<T>(this T t) where T : Tween { if (t != null) t.DoPlay(); return t; }
		public static T Pause<T>(this T t) where T : Tween { if (t != null) t.DoPause(); return t; }
		public static void Kill(this Tween t, bool complete = false) { if (t != null) t.DoKill(complete); }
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

		/// <summary>
		/// Snapping is ignored in these shortcuts, unlike DOTween, which rounds the values to whole
		/// numbers when it is set.
		/// </summary>
		public static Tweener DOMove(this Transform t, Vector3 end, float duration, bool snapping = false) { return Vector(t, () => t.position, v => t.position = v, end, duration); }
		public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration, bool snapping = false) { return Vector(t, () => t.localPosition, v => t.localPosition = v, end, duration); }
		public static Tweener DOScale(this Transform t, Vector3 end, float duration) { return Vector(t, () => t.localScale, v => t.localScale = v, end, duration); }
		public static Tweener DOScale(this Transform t, float end, float duration) { return DOScale(t, new Vector3(end, end, end), duration); }
		/// <summary>
		/// The rotate mode is ignored and the Euler angles are lerped component by component. In
		/// DOTween, Fast mode turns the shortest way and never rotates beyond 360 degrees.
		/// </summary>
		public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) { return Vector(t, () => t.eulerAngles, v => t.eulerAngles = v, end, duration); }
		public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) { return Vector(t, () => t.localEulerAngles, v => t.localEulerAngles = v, end, duration); }
		/// <summary>Moves along the start position and the waypoints at constant speed (straight segments).</summary>
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			Vector3[] points = null;
			// The path type, mode, resolution and gizmo colour are ignored, so CatmullRom paths
			// also run as straight segments, unlike DOTween, which curves them.
			var tween = Tweener.Make(() => { points = new[] { t.position }.Concat(path).ToArray(); return p => t.position = PointAlong(points, p); }, duration).SetTarget(t);
			tween.pathOf = () => points;
			return tween;
		}
		internal static Vector3 PointAlong(Vector3[] points, float p)
		{
			if (points.Length == 0) return Vector3.zero;
			float total = 0;
			for (int k = 1; k < points.Length; k++) total += Vector3.Distance(points[k - 1], points[k]);
			if (total <= 0) return points[points.Length - 1];
			float want = Mathf.Clamp01(p) * total;
			for (int k = 1; k < points.Length; k++)
			{
				float seg = Vector3.Distance(points[k - 1], points[k]);
				if (want <= seg && seg > 0) return Vector3.LerpUnclamped(points[k - 1], points[k], want / seg);
				want -= seg;
			}
			return points[points.Length - 1];
		}
		public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration, bool snapping = false) { return Vector(t, () => t.anchoredPosition, v => t.anchoredPosition = v, end, duration); }
		public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration, bool snapping = false) { return Float(t, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v), end, duration); }
		public static Tweener DOSizeDelta(this RectTransform t, Vector2 end, float duration, bool snapping = false) { return Vector(t, () => t.sizeDelta, v => t.sizeDelta = v, end, duration); }
		public static Tweener DOFade(this CanvasGroup g, float end, float duration) { return Float(g, () => g.alpha, v => g.alpha = v, end, duration); }
		public static int DOKill(this Component c, bool complete = false) { return DOTween.Kill(c, complete); }
	}

	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	/// <summary>DOTween's shortcuts for Unity UI (4.6+), the same as those on ShortcutExtensions.</summary>
	public static class ShortcutExtensions46
	{
		/// <summary>
		/// Not an extension method here, unlike DOTween, so it has to be called as
		/// ShortcutExtensions46.DOAnchorPosY(t, ...) rather than on the RectTransform.
		/// </summary>
		public static Tweener DOAnchorPosY(RectTransform t, float end, float duration, bool snapping = false) { return ShortcutExtensions.DOAnchorPosY(t, end, duration, snapping); }
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}
