using UnityEngine;

/// <summary>
/// Tells a swipe from a drag's start and end points: the drag's main direction once it is longer than
/// minSwipeDistance, else none.
/// </summary>
public class SwipeManager
{
	public enum Direction
	{
		None,
		Left,
		Right,
		Up,
		Down
	}

	public float minSwipeDistance = 50f;

	public Direction GetDirection(Vector2 start, Vector2 end)
	{
		float dx = end.x - start.x;
		float dy = end.y - start.y;
		if (Mathf.Abs(dx) < minSwipeDistance && Mathf.Abs(dy) < minSwipeDistance)
		{
			return Direction.None;
		}
		if (Mathf.Abs(dx) >= Mathf.Abs(dy))
		{
			return dx > 0 ? Direction.Right : Direction.Left;
		}
		return dy > 0 ? Direction.Up : Direction.Down;
	}

	public override string ToString()
	{
		return "SwipeManager(min " + minSwipeDistance + ")";
	}
}
