/*
 * Writes a floor number into the Text component on this GameObject.
 */
using Jalbelio.Base;
using UnityEngine.UI;

namespace Jalbelio.Tower {
	public class TowerFloorNumberText : MHMonoBehaviour {
		
		public void Apply(int floorNumber) {
			GetComponent<Text>().text = floorNumber.ToString();
		}
	}
}
