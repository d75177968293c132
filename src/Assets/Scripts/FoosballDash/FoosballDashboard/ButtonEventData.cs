using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>The event data a named button sends to the selected object's IButtonHandler.</summary>
	public class ButtonEventData : BaseEventData
	{
		public ButtonState buttonState;
		public string actionName;

		public ButtonEventData(EventSystem eventSystem, ButtonState buttonState, string actionName) : base(eventSystem)
		{
			this.buttonState = buttonState;
			this.actionName = actionName;
		}
	}
}
