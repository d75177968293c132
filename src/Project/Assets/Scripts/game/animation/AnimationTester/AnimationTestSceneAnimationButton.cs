/*
 * Forwards a UI pointer click to the tester script, which plays this button's animation index in
 * 2D or 3D mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.CardAnimations {
	public class AnimationTestSceneAnimationButton : MonoBehaviour, IPointerClickHandler {

		public int animationIndex;
		public bool is3D;
		public AnimationTestSceneTesterScript testerScript;

		public void OnPointerClick (PointerEventData e)
		{
			testerScript.StartAnimation (animationIndex, is3D);
		}
	}
}
