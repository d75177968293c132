using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower {
	//only component in this prefab
	//A layout and a collection is generated at first.
	//Which layout are eligible based on previous one : weight + stairs
	//Colors are generated base onthe color weight
	//Color are generated for the collections
	public class TowerLayout : MHMonoBehaviour, IWeight {

		
		/// <summary>
		/// True layouts are only offered for ground floors, false ones only for upper floors.
		/// </summary>
		public bool mayBeGroundFloor;
		/// <summary>
		/// Must equal the floor below's myStairPosition for this layout to be picked.
		/// </summary>
		public FloorStairPosition previousStairPosition; 
		/// <summary>
		/// Must differ from the floor below's stair position.
		/// </summary>
		public FloorStairPosition myStairPosition;
		public string Slug = "unnamed_layout";
		public int weight = 100;

		private void Start() {
			base.Start();
		}

		//Split Tests
		public int GetWeight() {
			return weight;
		}

		public void SetWeight(int newValue) {
			weight = newValue;
		}

		public string GetSplitTestResourceNameWeight() {
			return "tower_" + Slug.ToLower().Trim();
		}

		public static List<TowerLayout> GetAllLayoutsFromBuild() {

			return null;
		}

		public static TowerLayout GetRandomBase() {
			return null;
		}


		public static TowerLayout GetRandomFloor(TowerLayout previousFloor) {
			return GetRandomFloor(previousFloor.myStairPosition);
		}

		public static TowerLayout GetRandomFloor(FloorStairPosition previousStairPos) {
			return null;
		}
		
	}
}
