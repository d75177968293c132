using System.Collections.Generic;
using System.Linq;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.DebugMenu
{
	/// <summary>
	/// The debug menu behind the debug tools: a scene component that listens on the main bus to
	/// DebugChannel's AddDebugFunction(WithParam) and RemoveDebugFunction, keeps the entries in a
	/// DebugMenuTree (for browsing by group) and by their full path, and runs an entry by that path.
	/// It also keeps the last value of each debug value event (current modal, FTUE step, shuffle id, stats).
	/// It must be in the scene before the tools start, as they publish their entries once, from Start.
	/// </summary>
	public class DebugMenuHost : MonoBehaviour
	{
		private class Entry
		{
			public UnityAction function;
			public UnityAction<string> functionWithParam;
			public string defaultParamValue;
		}

		public readonly DebugMenuTree tree = new DebugMenuTree();

		private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		void Awake()
		{
			IEventBus bus = EventBus.Instance;
			bus.AddListener<DebugChannel.AddDebugFunction>(this, AtAddDebugFunction);
			bus.AddListener<DebugChannel.AddDebugFunctionWithParam>(this, AtAddDebugFunctionWithParam);
			bus.AddListener<DebugChannel.RemoveDebugFunction>(this, AtRemoveDebugFunction);
			bus.AddListener<DebugChannel.CurrentModal>(this, e => values["CurrentModal"] = e.modalName);
			bus.AddListener<DebugChannel.FTUEStep>(this, e => values["FTUEStep"] = e.value.ToString());
			bus.AddListener<DebugChannel.ShuffleID>(this, e => values["ShuffleID"] = e.value.ToString());
			bus.AddListener<DebugChannel.NumPlayedGames>(this, e => values["NumPlayedGames"] = e.value.ToString());
			bus.AddListener<DebugChannel.TournamentWins>(this, e => values["TournamentWins"] = e.value.ToString());
			bus.AddListener<DebugChannel.TournamentsPlayed>(this, e => values["TournamentsPlayed"] = e.value.ToString());
		}

		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		/// <summary>The full paths of the entries, sorted.</summary>
		public List<string> GetEntryNames()
		{
			return entries.Keys.OrderBy(name => name).ToList();
		}

		public bool HasEntry(string name)
		{
			return entries.ContainsKey(name);
		}

		/// <summary>The last value reported for a debug value (e.g. "ShuffleID"), or null.</summary>
		public string GetValue(string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		public Dictionary<string, string> GetValues()
		{
			return new Dictionary<string, string>(values);
		}

		/// <summary>Runs the entry at that path (an entry with a parameter gets its default value); false when there is none.</summary>
		public bool Run(string name)
		{
			Entry entry;
			if (!entries.TryGetValue(name, out entry))
			{
				return false;
			}
			if (entry.functionWithParam != null)
			{
				entry.functionWithParam(entry.defaultParamValue);
			}
			else if (entry.function != null)
			{
				entry.function();
			}
			return true;
		}

		/// <summary>Runs the entry at that path with a parameter; false when there is none.</summary>
		public bool Run(string name, string paramValue)
		{
			Entry entry;
			if (!entries.TryGetValue(name, out entry))
			{
				return false;
			}
			if (entry.functionWithParam != null)
			{
				entry.functionWithParam(paramValue);
			}
			else if (entry.function != null)
			{
				entry.function();
			}
			return true;
		}

		private void AtAddDebugFunction(DebugChannel.AddDebugFunction e)
		{
			if (string.IsNullOrEmpty(e.name) || e.function == null)
			{
				Debug.LogWarning("DebugMenuHost: entry without a name or a function ignored");
				return;
			}
			entries[e.name] = new Entry { function = e.function };
			tree.Add(e.name, e.function);
		}

		private void AtAddDebugFunctionWithParam(DebugChannel.AddDebugFunctionWithParam e)
		{
			if (string.IsNullOrEmpty(e.name) || e.functionWithParam == null)
			{
				Debug.LogWarning("DebugMenuHost: entry without a name or a function ignored");
				return;
			}
			entries[e.name] = new Entry { functionWithParam = e.functionWithParam, defaultParamValue = e.defaultParamvalue };
			tree.Add(e.name, e.functionWithParam, e.defaultParamvalue);
		}

		private void AtRemoveDebugFunction(DebugChannel.RemoveDebugFunction e)
		{
			if (string.IsNullOrEmpty(e.name) || !entries.Remove(e.name))
			{
				return;
			}
			tree.Remove(e.name);
		}
	}
}
