using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>
	/// The functions ExecuteEvents.Execute calls on the dashboard's own handlers, like ExecuteEvents'
	/// pointerClickHandler for Unity's.
	/// </summary>
	public static class MHExecuteEvents
	{
		public static readonly ExecuteEvents.EventFunction<IButtonHandler> buttonHandler = (handler, eventData) => handler.OnButton((ButtonEventData)eventData);

		public static readonly ExecuteEvents.EventFunction<ISwipeHandler> swipeHandler = (handler, eventData) => handler.OnSwipe((SwipeEventData)eventData);
	}
}
