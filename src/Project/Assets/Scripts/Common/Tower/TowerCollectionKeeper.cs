using System;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Tower;


[Serializable]
public class TowerCollectionKeeper : FeatureInventory, IWeight {

	[SerializeField] protected int weight = 100;
	protected Shuffler<GameObject> shufflerer = new Shuffler<GameObject>();

	public int Weight {
		get {
			return this.weight;
		}
		set {
			this.weight = value;
		}
	}

	public Dictionary<Container, List<GameObject>> cachePrefabBySlot {
		get;
		private set;
	}

	protected void OnEnable() {
		// Rebuilt on every enable. Each resource must be a GameObject with
		// TowerContainerInsertable. A prefab is stored once per slot, even if it is listed twice.
		this.cachePrefabBySlot = new Dictionary<Container, List<GameObject>>();
		foreach (var skin in this.Skins) {
			foreach (var resource in skin.Resources) {
				var prefab = resource.resource as GameObject;
				foreach (var slot in prefab.GetComponent<TowerContainerInsertable>().slots) {
					if (!this.cachePrefabBySlot.ContainsKey(slot)) {
						this.cachePrefabBySlot[slot] = new List<GameObject>();
					}
					if (!this.cachePrefabBySlot[slot].Contains(prefab)) {
						this.cachePrefabBySlot[slot].Add(prefab);
					}
				}
			}
		}
	}

	// for debug
	public int GetTotalNumberOfItems() {
		int total = 0;
		foreach (var perSlot in this.cachePrefabBySlot.Values) {
			total += perSlot.Count;
		}
		return total;
	}

	// for each slot, we get items in random order, but in the same order as if we requested a second time with te same seed
	// there's no randomness as long randomSeed is the same (unique for one game in the tower)
	public List<GameObject> GetAllItemsFor(Container slot, int randomSeed) {
		if (this.cachePrefabBySlot.ContainsKey(slot)) {
			// Shuffles a copy so the cached order stays fixed. The same seed then always yields
			// the same order.
			var list = new List<GameObject>(this.cachePrefabBySlot[slot]);
			// A list exists only after a prefab is added to it, so list[0] is present.
			if (list[0].GetInstanceID() != this.cachePrefabBySlot[slot][0].GetInstanceID()) {
				Debug.LogError("C# messes with the list order, so our seeds will not work!");				
			}
			this.shufflerer.ShuffleList(list, randomSeed);

			return list;
		}
		// An unknown slot gives an empty list.
		Debug.LogError("Collection " + this.Slug + " does not have items for slot " + slot.ToString());
		return new List<GameObject>();
	}

	public int GetWeight() {
		return this.Weight;
	}

	public void SetWeight(int newValue) {
		this.Weight = newValue;
	}

	public string GetSplitTestResourceNameWeight () {
		// Example: Slug " Modern " gives "tower_modern".
		return "tower_" + this.Slug.ToLower().Trim();
	}
}
