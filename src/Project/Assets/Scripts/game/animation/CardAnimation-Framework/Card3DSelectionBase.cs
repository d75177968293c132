using UnityEngine;
using AlraVex;


namespace Jalbelio.CardAnimations {
	/// <summary>
	/// Even though we've created this method, it's still recommended to use
	/// pivot or scale as the metric for card selection, and not the mesh bound,
	/// as bound is a global metric.
	/// </summary>
	[SelectionBase]
	public class Card3DSelectionBase : MonoBehaviour {
	}
}
