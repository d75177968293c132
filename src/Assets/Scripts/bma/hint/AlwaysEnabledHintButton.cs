/*
 * This hint button lights its bulb and rays for any state other than Off, or always when
 * isAlwaysHighlighted is set. Interactability follows only the state, and it is changed only while
 * the button is active.
 */
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.UI;

public class AlwaysEnabledHintButton : HintButton
{
	#region STATE EVENTS
	protected override void AtHintState(BoardChannel.HintStateEvent stateEvent)
	{
		if(gameObject == null)
			return;
		
		if(stateEvent.state != HintPowerUp.HintState.Off)
			lighted = true;
		else
			lighted = false;

		if(isAlwaysHighlighted == true)
			lighted = true;

		if(ImageLightBulb != null)
			ImageLightBulb.sprite = lighted?bulbActive:bulbInactive;
		if(ImageRays != null)
			ImageRays.enabled = lighted;

		if (button != null && button.IsActive()) {
			if(stateEvent.state == HintPowerUp.HintState.Off)
				button.interactable = false;
			else
				button.interactable = true;
		}
	}
	#endregion
}
