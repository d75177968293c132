using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>The event data a swipe sends to the selected object's ISwipeHandler.</summary>
	public class SwipeEventData : BaseEventData
	{
		public MoveDirection direction;

		public SwipeEventData(EventSystem eventSystem, MoveDirection direction) : base(eventSystem)
		{
			this.direction = direction;
		}
	}
}
