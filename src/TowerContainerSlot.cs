/*
 * Keeps a slot's single inherited label equal to its Container's lowercased, trimmed string, which
 * TowerFloorVM passes as the attach label.
 */
using System;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower {
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class TowerContainerSlot : Slot  , ISerializationCallbackReceiver  {

		[SerializeField]
		public Container _slot;

		public void OnBeforeSerialize() {
			labels = new string[]{_slot.ToString().ToLower().Trim()};
		}

		public void OnAfterDeserialize() {
			labels = new string[]{_slot.ToString().ToLower().Trim()};
		}
	}
}
