using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.DebugMenu
{
	/// <summary>
	/// The debug menu of a debug build's scene. It keeps the entries the debug tools publish
	/// (DebugChannel.AddDebugFunction(WithParam), RemoveDebugFunction) in one DebugMenuTree, which it also hands to the
	/// flow's DebugModalNode, and the last values the game reports (the other DebugChannel events).
	/// On its object's third child, the panel DebugMenuTouchInput shows on a swipe (its DebugMenuRefresher says when),
	/// the entries of the current level are buttons: a group opens, an action runs (with its default value), Back goes up.
	/// It must be in the scene before the tools start, as they publish their entries once.
	/// </summary>
	public class DebugMenuHost : MHMonoBehaviour
	{
		public Transform entriesContainer;
		public Text valuesText;

		private DebugMenuTree tree = new DebugMenuTree();
		private SortedDictionary<string, string> values = new SortedDictionary<string, string>();
		private List<GameObject> entryButtons = new List<GameObject>();

		void Awake()
		{
			IEventBus bus = EventBus.Instance;
			bus.AddListener<DebugChannel.AddDebugFunction>(this, e => { tree.Add(e.name, e.function); Refresh(); });
			bus.AddListener<DebugChannel.AddDebugFunctionWithParam>(this, e => { tree.Add(e.name, e.functionWithParam, e.defaultParamvalue); Refresh(); });
			bus.AddListener<DebugChannel.RemoveDebugFunction>(this, e => { tree.Remove(e.name); Refresh(); });
			bus.AddListener<DebugChannel.EnabledMenu>(this, e => Build());
			bus.AddListener<DebugChannel.CurrentModal>(this, e => ShowValue("CurrentModal", e.modalName));
			bus.AddListener<DebugChannel.FTUEStep>(this, e => ShowValue("FTUEStep", e.value.ToString()));
			bus.AddListener<DebugChannel.ShuffleID>(this, e => ShowValue("ShuffleID", e.value.ToString()));
			bus.AddListener<DebugChannel.NumPlayedGames>(this, e => ShowValue("NumPlayedGames", e.value.ToString()));
			bus.AddListener<DebugChannel.TournamentWins>(this, e => ShowValue("TournamentWins", e.value.ToString()));
			bus.AddListener<DebugChannel.TournamentsPlayed>(this, e => ShowValue("TournamentsPlayed", e.value.ToString()));
			bus.Publish(new StickyChannel.ProviderRequestAsync<DebugMenuTree>(tree));
		}

		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		/// <summary>The Back button: up a level.</summary>
		public void GoBack()
		{
			tree.GoBack();
			Build();
		}

		private void ShowValue(string key, string value)
		{
			values[key] = value;
			valuesText.text = string.Join("; ", values.Select(v => v.Key + ": " + v.Value).ToArray());
		}

		private void Refresh()
		{
			if (entriesContainer.gameObject.activeInHierarchy)
			{
				Build();
			}
		}

		private void Build()
		{
			foreach (GameObject old in entryButtons)
			{
				old.SetActive(false);
				Destroy(old);
			}
			entryButtons.Clear();

			List<DebugMenuTreeNode> entries = tree.GetActionNodes();
			if (entries == null)
			{
				return;
			}
			foreach (DebugMenuTreeNode entry in entries.ToList())
			{
				DebugMenuTreeNode chosen = entry;
				GameObject buttonGO = new GameObject(chosen.name);
				buttonGO.transform.SetParent(entriesContainer, false);
				buttonGO.AddComponent<Text>().text = chosen.name;
				buttonGO.AddComponent<Button>().onClick.AddListener(() => { Choose(tree, chosen); Build(); });
				entryButtons.Add(buttonGO);
			}
		}

		/// <summary>
		/// Runs an action entry (with its default value if it takes one), or opens a group.
		/// </summary>
		public static void Choose(DebugMenuTree tree, DebugMenuTreeNode entry)
		{
			if (entry.HasAction())
			{
				entry.InvokeAtion(entry.GetDefaultParameter());
			}
			else
			{
				tree.Select(entry.name);
			}
		}
	}
}
