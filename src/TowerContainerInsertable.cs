/*
 * Marks a tower item that can be inserted into slots, deriving its inherited labels from the
 * Container values in _slots.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Events;

namespace Jalbelio.Tower {
	[DisallowMultipleComponent]
	public class TowerContainerInsertable : Insertable, ISerializationCallbackReceiver  {

		[SerializeField]
		private Container[] _slots;

		public Container[] slots {
			get { return _slots; }
			set { _slots = value; }
		}

		public void OnBeforeSerialize() {
			// Each label is the Container's lowercased, trimmed string, the same form
			// TowerContainerSlot produces, so item and slot labels match. Both callbacks rebuild
			// the labels so they stay in step with _slots.
			var all = new List<string>(_slots.Length);
			foreach(var key in _slots) {
				all.Add(key.ToString().ToLower().Trim());
			}
			labels = all.ToArray();
		}

		public void OnAfterDeserialize() {
			var all = new List<string>(_slots.Length);
			foreach(var key in _slots) {
				all.Add(key.ToString().ToLower().Trim());
			}
			labels = all.ToArray();
		}
	}
}
