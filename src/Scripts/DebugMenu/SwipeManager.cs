/// <summary>
/// The debug menu's swipe setting: the shortest drag (minSwipeDistance) that counts as a swipe.
/// </summary>
public class SwipeManager
{
	public float minSwipeDistance = 50f;

	public override string ToString()
	{
		return "SwipeManager(min " + minSwipeDistance + ")";
	}
}
