using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.EventSystems;

namespace AlraVex
{
	/// <summary>Deals the same game again: a tap asks for a new single player game that is a redeal.</summary>
	public class ReplayButton : MHMonoBehaviour, IPointerClickHandler
	{
		protected ThrottleCallback eventTrigger;

		public void AttachToBoard(SolitaireBoardModel board)
		{
			eventTrigger = new ThrottleCallback(() => {
				// true asks for a redeal of the same game rather than a fresh shuffle.
				EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(true));
			}, "ReplayButton");
		}

		public void OnPointerClick(PointerEventData e)
		{
			// Taps before AttachToBoard do nothing.
			if (eventTrigger != null) {
				eventTrigger.Trigger();
			}
		}
	}
}
