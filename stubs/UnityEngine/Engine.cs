// The engine stand-in's heart (not a Unity API): the scene's root objects, the lifecycle calls by
// reflection (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause),
// coroutines, Invoke, timed actions (an Animator's state events), Destroy at the end of the frame, and a
// frame loop with a fixed time step so runs repeat exactly. The player and the tests drive it with Step/Run
// and start afresh with Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float TimeStep = 0.05f;

		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();

		/// <summary>Called once a frame after Update (tweens of the DOTween stand-in run here).</summary>
		public static event Action OnFrame;
		/// <summary>Called by Reset first, as the app ends: other stand-ins end what the app's process takes along (worker threads).</summary>
		public static event Action OnEnd;
		/// <summary>Called by Reset, so other stand-ins clear their state too.</summary>
		public static event Action OnReset;
		/// <summary>Errors and exceptions logged since the last Reset.</summary>
		public static readonly List<string> LoggedErrors = new List<string>();
		internal static void LogError(string error) { lock (LoggedErrors) LoggedErrors.Add(error); }

		class Invocation { public MonoBehaviour target; public string method; public float time; public float repeat; }

		public static void Reset()
		{
			OnEnd?.Invoke();
			foreach (var r in roots.ToList()) DestroyNow(r);
			roots.Clear(); pendingStart.Clear(); coroutines.Clear(); destroyQueue.Clear(); invocations.Clear(); timers.Clear();
			LoggedErrors.Clear();
			IsPaused = false;
			MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Time.Reset();
			PlayerPrefs.Reload();
			Resources.ClearCache();
			Application.ResetStandIn();
			Input.ResetStandIn();
			OnReset?.Invoke();
		}

		internal static void AddRoot(GameObject go) { if (!go.isAsset && !roots.Contains(go)) roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
		public static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToList(); }

		internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
		{
			return Roots().SelectMany(r => r.SelfAndDescendants(includeInactive)).ToList();
		}
		internal static IEnumerable<Component> AllComponents(bool includeInactive)
		{
			return AllGameObjects(includeInactive).SelectMany(g => g.components).ToList();
		}
		internal static IEnumerable<Object> AllObjects(bool includeInactive) { return AllComponents(includeInactive); }

		// ---- lifecycle ----

		internal static void Awaken(GameObject go)
		{
			foreach (var g in go.SelfAndDescendants(false).ToList())
				foreach (var c in g.components.ToList()) Enter(c);
		}

		internal static void Awaken(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; CallMessage(mb, "Awake", null); }
			if (mb.enabled && !mb.onEnableCalled && !mb.destroyed) { mb.onEnableCalled = true; CallMessage(mb, "OnEnable", null); }
			if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
		}

		static void Enter(Component c)
		{
			if (c is Animator a && a.isActiveAndEnabled) a.Enter();
			else Awaken(c);
		}

		/// <summary>Runs an action after the given seconds of game time, in the frame (the Animator's state events use it).</summary>
		internal static void After(float seconds, Action action) { timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

		static void RunTimers()
		{
			foreach (var t in timers.Where(t => t.Key <= Time.time + 1e-4f).ToList())
			{
				timers.Remove(t);
				try { t.Value(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			foreach (var g in go.SelfAndDescendants(true).ToList())
			{
				if (g != go && !g.activeSelf) continue;
				foreach (var c in g.components.Where(c => c is MonoBehaviour || c is Animator).ToList())
				{
					if (active) Enter(c);
					else if (c is MonoBehaviour mb) Disable(mb, true);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (enabled && b is Animator a) { a.Enter(); return; }
			var mb = b as MonoBehaviour;
			if (mb == null) return;
			if (enabled) Awaken(mb); else Disable(mb, false);
		}

		static void Disable(MonoBehaviour mb, bool stopCoroutines)
		{
			if (mb.onEnableCalled) { mb.onEnableCalled = false; CallMessage(mb, "OnDisable", null); }
			if (stopCoroutines) StopCoroutines(mb, null);
		}

		internal static void ScheduleDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); }

		public static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToList()) DestroyComponent(c);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				roots.Remove(go);
				go.destroyed = true;
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Disable(mb, true);
				if (mb.awoken) CallMessage(mb, "OnDestroy", null);
				pendingStart.Remove(mb);
				invocations.RemoveAll(i => i.target == mb);
			}
			c.destroyed = true;
		}

		// ---- the frame ----

		public static void Step()
		{
			MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Time.Advance(TimeStep);
			RunStarts();
			foreach (var mb in AllComponents(false).OfType<MonoBehaviour>().ToList())
				if (mb.started && mb.enabled && !mb.destroyed) CallMessage(mb, "Update", null);
			RunInvocations();
			RunTimers();
			RunCoroutines();
			foreach (var mb in AllComponents(false).OfType<MonoBehaviour>().ToList())
				if (mb.started && mb.enabled && !mb.destroyed) CallMessage(mb, "LateUpdate", null);
			OnFrame?.Invoke();
			RunStarts();
			foreach (var d in destroyQueue.Where(d => d.Key <= Time.time).ToList())
			{
				destroyQueue.Remove(d);
				DestroyNow(d.Value);
			}
		}

		/// <summary>Runs the frame loop for the given seconds of game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / TimeStep));
			for (int i = 0; i < frames && !Application.QuitRequested; i++) Step(); // after Application.Quit no frame runs
		}

		static void RunStarts()
		{
			for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
			{
				foreach (var mb in pendingStart.ToList())
				{
					if (mb.destroyed) { pendingStart.Remove(mb); continue; }
					if (!mb.isActiveAndEnabled) continue;
					pendingStart.Remove(mb);
					mb.started = true;
					CallMessage(mb, "Start", null);
				}
				if (pendingStart.All(m => !m.isActiveAndEnabled)) break;
			}
		}

		/// <summary>The thread that runs the frames (Step) and Reset: Unity's main thread.</summary>
		public static int MainThreadId { get; private set; } = System.Threading.Thread.CurrentThread.ManagedThreadId;

		/// <summary>Whether the app is paused (sent to the background) by SetPaused.</summary>
		public static bool IsPaused { get; private set; }

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour, as a device does.</summary>
		public static void SetPaused(bool paused)
		{
			IsPaused = paused;
			foreach (var mb in AllComponents(false).OfType<MonoBehaviour>().ToList())
				CallMessage(mb, "OnApplicationPause", paused);
		}

		// ---- messages by reflection ----

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "::" + name;
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
				if (found != null) break;
			}
			methodCache[key] = found;
			return found;
		}

		internal static object CallMessage(object target, string name, object arg)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				var ps = m.GetParameters();
				var result = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
				if (result is IEnumerator e && target is MonoBehaviour mb) return mb.StartCoroutine(e);
				return result;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
				return null;
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			invocations.Add(new Invocation { target = mb, method = method, time = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			invocations.RemoveAll(i => i.target == mb && (method == null || i.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			return invocations.Any(i => i.target == mb && (method == null || i.method == method));
		}
		static void RunInvocations()
		{
			foreach (var inv in invocations.Where(i => i.time <= Time.time).ToList())
			{
				if (inv.repeat > 0) inv.time += inv.repeat; else invocations.Remove(inv);
				if (!inv.target.destroyed && inv.target.gameObject.activeInHierarchy) CallMessage(inv.target, inv.method, null);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines.Where(c => c.owner == owner && (which == null || which(c))).ToList())
			{
				co.finished = true;
				coroutines.Remove(co);
			}
		}

		static void RunCoroutines()
		{
			foreach (var co in coroutines.ToList())
				if (!co.finished && co.frame != Time.frameCount && co.Ready()) Advance(co);
			coroutines.RemoveAll(c => c.finished);
		}

		static void Advance(Coroutine co)
		{
			co.waitUntil = 0; co.waitFor = null; co.waitFrame = false; co.frame = Time.frameCount;
			while (co.stack.Count > 0)
			{
				if (co.owner != null && co.owner.destroyed) { co.finished = true; return; }
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					co.finished = true;
					return;
				}
				if (!more) { co.stack.Pop(); continue; }
				var y = top.Current;
				// Yielding WaitForEndOfFrame or WaitForFixedUpdate resumes just like null, in the
				// next frame's coroutine pass after Update. Unity resumes the first at the end of
				// the same frame and the second after the next FixedUpdate; this stub has no such
				// phases.
				if (y == null || y is WaitForEndOfFrame || y is WaitForFixedUpdate) { co.waitFrame = true; return; }
				if (y is WaitForSeconds w) { co.waitUntil = Time.time + w.seconds; return; }
				// The wait is counted in game time, so it lasts as many Steps as a WaitForSeconds
				// of the same length. Unity counts it in unscaled real time.
				if (y is WaitForSecondsRealtime wr) { co.waitUntil = Time.time + wr.waitTime; return; }
				if (y is Coroutine other) { if (!other.finished) { co.waitFor = other; return; } continue; }
				if (y is YieldInstruction yi) { co.waitFor = yi; return; }
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitFrame = true;
				return;
			}
			co.finished = true;
		}
	}

	public class YieldInstruction
	{
		internal virtual bool KeepWaiting { get { return false; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool finished, waitFrame;
		internal float waitUntil;
		internal YieldInstruction waitFor;
		internal string methodName;
		internal int frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }
		internal override bool KeepWaiting { get { return !finished; } }
		internal bool Ready()
		{
			if (waitFor != null) return !waitFor.KeepWaiting;
			if (waitUntil > 0) return Time.time >= waitUntil - 1e-4f;
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime; float until = -1;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting { get { if (until < 0) until = Time.time + waitTime; return Time.time < until; } }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1f : 0f; } }
		/// <summary>
		/// Stored but never read: here a load is always finished at once (isDone starts true,
		/// progress 1). In Unity, setting this to false holds the load at progress 0.9 until it is
		/// set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		internal override bool KeepWaiting { get { return !isDone; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled;

		public bool useGUILayout { get; set; }
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException("routine");
			return Engine.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName);
			if (m == null) throw new MissingMethodException(GetType().Name, methodName);
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			var co = StartCoroutine(e);
			co.methodName = methodName;
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, Math.Max(repeatRate, Engine.TimeStep)); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return Engine.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
