using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.UI
{
	/// <summary>
	/// A switch the player taps or slides: a tap flips it, a drag to the right turns it on and a drag to the
	/// left turns it off. onValueChanged tells each change.
	/// </summary>
	public class DraggableToggle : Toggle, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>How far (in pixels) a drag must go to count.</summary>
		public float minDragDistance = 10f;

		private float dragStartX;

		/// <summary>Sets the switch, as the game's settings say it is.</summary>
		public void SetValue(bool value)
		{
			isOn = value;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragStartX = eventData.position.x;
		}

		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}

			float dx = eventData.position.x - dragStartX;
			if (dx >= minDragDistance)
			{
				isOn = true;
			}
			else if (dx <= -minDragDistance)
			{
				isOn = false;
			}
		}
	}
}
