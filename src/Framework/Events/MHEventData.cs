using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Extends unity PointerEventData wit World position info about the touch input.
/// </summary>
public class MHEventData{

	public MHEventData(PointerEventData e)
	{
		originalEvent = e;

		// Both points are computed once here and need a camera tagged MainCamera, or Camera.main
		// is null.
		worldPositionCurrent = Camera.main.ScreenToWorldPoint (e.position);
		worldPositionPress = Camera.main.ScreenToWorldPoint (e.pressPosition);
	}

	public PointerEventData originalEvent
	{
		get;
		private set;
	}

	public Vector3 worldPositionCurrent
	{
		get;
		private set;
	}

	public Vector3 worldPositionPress
	{
		get;
		private set;
	}
}
