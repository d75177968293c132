using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>An object that reacts to the dashboard's swipes while it is selected.</summary>
	public interface ISwipeHandler : IEventSystemHandler
	{
		void OnSwipe(SwipeEventData eventData);
	}
}
