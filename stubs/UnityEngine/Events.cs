// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and persistent calls (a target
// object and a method name, as prefabs wire buttons). Not Unity: the plain part the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	/// <summary>A call wired in a prefab: the component (or object) and the method to call on it.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public string argument;
		internal void Invoke(object[] args)
		{
			if (target == null) return;
			// a prefab names its object ("/Path"): the call goes to the component of that object that has the method
			var holder = target is GameObject go ? go.GetComponents<Component>().FirstOrDefault(c => Engine.FindMethod(c.GetType(), method) != null) ?? target : target;
			var m = Engine.FindMethod(holder.GetType(), method);
			if (m == null) throw new MissingMethodException(holder.GetType().Name, method);
			var ps = m.GetParameters();
			Engine.CallMessage(holder, method, ps.Length == 0 ? null : argument != null ? Convert.ChangeType(argument, ps[0].ParameterType) : args.FirstOrDefault());
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		public List<PersistentCall> calls = new List<PersistentCall>();
		public int GetPersistentEventCount() { return calls.Count; }
		protected void InvokePersistent(params object[] args) { foreach (var c in calls.ToList()) c.Invoke(args); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { (listeners ?? (listeners = new List<UnityAction>())).Add(call); }
		public void RemoveListener(UnityAction call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }
		public void Invoke()
		{
			InvokePersistent();
			if (listeners != null) foreach (var l in listeners.ToList()) l();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { (listeners ?? (listeners = new List<UnityAction<T0>>())).Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			if (listeners != null) foreach (var l in listeners.ToList()) l(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
		public void AddListener(UnityAction<T0, T1> call) { (listeners ?? (listeners = new List<UnityAction<T0, T1>>())).Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }
		public void Invoke(T0 arg0, T1 arg1)
		{
			InvokePersistent(arg0, arg1);
			if (listeners != null) foreach (var l in listeners.ToList()) l(arg0, arg1);
		}
	}
}
