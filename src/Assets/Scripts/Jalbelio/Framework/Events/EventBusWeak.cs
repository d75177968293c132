/*
 * Dispatches GameEvent objects to listeners by their exact generic type. Each type maps to a list
 * of entries, and each entry pairs a weak reference to the registering sender with that sender's
 * combined delegate. AddListener merges into the sender's existing entry or adds a new one, then
 * replays any buffered sticky events to the new listener only. PublishWithFeedback calls each
 * entry on a snapshot of the list, buffers the event afterwards if it is a StickyChannel, and
 * records a short history that is pushed to a Bugsnag tab. The Remove methods drop delegates or
 * whole entries by sender reference, and ClearAllEventListeners also wipes the sticky buffers.
 */
using System;
using System.Collections.Generic;
namespace Jalbelio.Events
{
	/// <summary>
	/// Event bus that keeps its listeners grouped by a weak reference to the sender
	/// that registered them, and replays sticky events to new listeners.
	/// </summary>
	public class EventBusWeak : IEventBus
	{
		/// <summary>
		/// Lookups use exact type keys, so a listener registered for FtueChannel is only reached by
		/// publishes whose T is FtueChannel itself.
		/// </summary>
		private readonly Dictionary<Type, List<Utils.Pair<WeakReference, Delegate>>> _delegates = new Dictionary<Type, List<Utils.Pair<WeakReference, Delegate>>>();
		/// <summary>
		/// History of published events, each stored as the type name plus the count of entries that
		/// ran, e.g. FtueStepUpdated[1]; sized 50.
		/// </summary>
		protected Buffer<string> lastPublishedEvents = new Buffer<string>(50);
		/// <summary>
		/// Per event type, the sticky events kept for replay; each buffer is sized by the first
		/// sticky event of that type.
		/// </summary>
		private Dictionary<Type, Buffer<object>> stickyEvents = new Dictionary<Type, Buffer<object>>();
		/// <summary>
		/// Part of the Bugsnag key; null turns that reporting off.
		/// </summary>
		private string name = "UnknownBus";
		/// <summary>
		/// A sender that already has an entry for T gets the listener combined into that entry, so
		/// a sender normally keeps one delegate per type, and its listeners run in registration
		/// order.
		/// </summary>
		public void AddListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent
		{
			List<Utils.Pair<WeakReference, Delegate>> list;
			if (this._delegates.TryGetValue(typeof(T), out list))
			{
				bool flag = false;
				using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Utils.Pair<WeakReference, Delegate> current = enumerator.Current;
						// Compares against the weakly held sender by reference; the loop does not
						// stop at the first match.
						if (sender == current.First.Target)
						{
							current.Second = (EventBus.EventDelegate<T>)Delegate.Combine(current.Second, listener);
							flag = true;
						}
					}
				}
				if (!flag)
				{
					list.Add(new Utils.Pair<WeakReference, Delegate>(EventBusWeak.AllocWeak(sender), listener));
				}
				this._delegates[typeof(T)] = list;
			}
			else
			{
				this._delegates[typeof(T)] = new List<Utils.Pair<WeakReference, Delegate>>();
				this._delegates[typeof(T)].Add(new Utils.Pair<WeakReference, Delegate>(EventBusWeak.AllocWeak(sender), listener));
			}
			Buffer<object> buffer;
			// Replay happens after registration and goes only to the listener passed here,
			// synchronously, once per buffered event in buffer order.
			if (this.stickyEvents.TryGetValue(typeof(T), out buffer))
			{
				foreach (object current2 in buffer)
				{
					listener((T)((object)current2));
				}
			}
		}

		public void RemoveListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent
		{
			List<Utils.Pair<WeakReference, Delegate>> list;
			if (this._delegates.TryGetValue(typeof(T), out list))
			{
				using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Utils.Pair<WeakReference, Delegate> current = enumerator.Current;
						// Only the first entry for this sender is touched; the break is also
						// required because removing from the list invalidates the enumerator.
						if (current.First.Target == sender)
						{
							current.Second = Delegate.Remove(current.Second, listener);
							// Delegate.Remove returns null once the last listener is gone, so the
							// empty entry is dropped.
							if (current.Second == null)
							{
								list.Remove(current);
							}
							break;
						}
					}
				}
				// An empty list removes the type key, so GetNumberOfListeners falls back to 0
				// through the missing key.
				if (list.Count > 0)
				{
					this._delegates[typeof(T)] = list;
				}
				else
				{
					this._delegates.Remove(typeof(T));
				}
			}
		}

		/// <summary>
		/// Remove all listeners for this sender object.
		/// </summary>
		/// <param name="sender"></param>
		public void RemoveAllListeners(object sender)
		{
			// For every event type, drops the first entry whose sender matches, taking all of that
			// sender's listeners for the type with it; lists left empty keep their key.
			using (Dictionary<Type, List<Utils.Pair<WeakReference, Delegate>>>.Enumerator enumerator = this._delegates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<Type, List<Utils.Pair<WeakReference, Delegate>>> current = enumerator.Current;
					using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator2 = current.Value.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							Utils.Pair<WeakReference, Delegate> current2 = enumerator2.Current;
							if (current2.First.Target == sender)
							{
								current.Value.Remove(current2);
								// Leaving the inner loop right after Remove keeps the modified
								// list's enumerator from being advanced.
								break;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Afterwards new listeners get no replay, and the next sticky publish of the type creates
		/// a fresh buffer with its own length.
		/// </summary>
		public void RemoveStickyEvents(Type type)
		{
			this.stickyEvents.Remove(type);
		}
		public void RemoveAllListeners<T>(object sender) where T : GameEvent
		{
			List<Utils.Pair<WeakReference, Delegate>> list;
			if (this._delegates.TryGetValue(typeof(T), out list))
			{
				using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Utils.Pair<WeakReference, Delegate> current = enumerator.Current;
						// Same as the untyped overload but limited to type T; an emptied list
						// keeps its key.
						if (current.First.Target == sender)
						{
							list.Remove(current);
							break;
						}
					}
				}
				this._delegates[typeof(T)] = list;
			}
		}
		public void ClearAllEventListeners()
		{
			// Sticky buffers are cleared too, so listeners added afterwards receive no replays.
			this.stickyEvents.Clear();
			this._delegates.Clear();
		}
		/// <summary>
		/// Returns how many sender entries ran without throwing, not how many listeners: one sender
		/// with two combined listeners counts as 1, while GetNumberOfListeners reports 2.
		/// </summary>
		public int PublishWithFeedback<T>(T e) where T : GameEvent
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			int num = 0;
			List<Utils.Pair<WeakReference, Delegate>> list;
			if (this._delegates.TryGetValue(typeof(T), out list))
			{
				// Iterates a copy, so listeners may add or remove listeners during dispatch
				// without breaking the enumeration; entries added now are not called for this
				// event.
				using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator = new List<Utils.Pair<WeakReference, Delegate>>(list).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Utils.Pair<WeakReference, Delegate> current = enumerator.Current;
						EventBus.EventDelegate<T> eventDelegate = current.Second as EventBus.EventDelegate<T>;
						if (eventDelegate != null)
						{
							// A throwing entry is logged and skipped; because its delegate is
							// combined, any targets after the throwing one in that entry are not
							// called.
							try
							{
								eventDelegate(e);
								num++;
							}
							catch (Exception ex)
							{
								Logger.Exception(ex);
							}
						}
					}
				}
			}
			Type type = typeof(T);
			if (e == null)
			{
				UnityEngine.Debug.LogError("Event has become null after consumers " + type);
				return num;
			}
			// The event is buffered after dispatch, so current listeners are not called twice, and
			// later AddListener calls receive it as a replay.
			if (e is StickyChannel)
			{
				Buffer<object> buffer;
				StickyChannel stickyChannel = e as StickyChannel;
				if (!this.stickyEvents.TryGetValue(typeof(T), out buffer))
				{
					// The buffer length comes from this first event only; later events of the type
					// reuse the existing buffer.
					this.stickyEvents[type] = new Buffer<object>((int)stickyChannel.GetStickyBufferLength());
				}
				this.stickyEvents[type].Add(e);
			}
			try
			{
				// Uses the runtime type name, which can differ from T. Failures here and in the
				// Bugsnag call are swallowed, so they do not change the returned count.
				this.lastPublishedEvents.Add(e.GetType().Name + "[" + num + "]");
			}
			catch (Exception)
			{
			}
			if (this.name != null)
			{
				try
				{
					Bugsnag.AddToTab("events", "last_events_" + this.name, this.lastPublishedEvents.GetAllAsString());
				}
				catch (Exception)
				{
				}
			}
			return num;
		}

		/// <summary>
		/// Publish the specified event
		/// </summary>
		/// <param name="e"></param>
		/// <typeparam name="T"></typeparam>
		public void Publish<T>(T e) where T : GameEvent
		{
			this.PublishWithFeedback<T>(e);
		}
		private void PublishWithoutDebug<T>(T e) where T : GameEvent
		{
			this.PublishWithFeedback<T>(e);
		}
		public int GetNumberOfListeners<T>() where T : GameEvent
		{
			List<Utils.Pair<WeakReference, Delegate>> list;
			if (this._delegates.TryGetValue(typeof(T), out list))
			{
				int num = 0;
				using (List<Utils.Pair<WeakReference, Delegate>>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Utils.Pair<WeakReference, Delegate> current = enumerator.Current;
						// Counts the individual delegates in each entry's invocation list, so
						// combined listeners are counted one by one.
						num += current.Second.GetInvocationList().GetLength(0);
					}
				}
				return num;
			}
			return 0;
		}
		private static WeakReference AllocWeak(object obj)
		{
			// Long weak reference (trackResurrection true): it keeps tracking the sender after
			// finalization until the object is collected.
			return new WeakReference(obj, true);
		}
		public void SetNameForDebug(string newName)
		{
			// Changes the Bugsnag key used by later publishes; null stops that reporting.
			this.name = newName;
		}
		public string GetNameForDebug()
		{
			return this.name;
		}
	}
}
