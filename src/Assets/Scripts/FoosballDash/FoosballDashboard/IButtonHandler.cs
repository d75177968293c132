using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>An object that reacts to the dashboard's named buttons while it is selected.</summary>
	public interface IButtonHandler : IEventSystemHandler
	{
		void OnButton(ButtonEventData eventData);
	}
}
