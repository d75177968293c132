/*
 * Three states; Stopped is 0, so an unset field reads as Stopped.
 */
namespace AlraVex
{
	public enum PlayerAutoControllerStrategyState
	{
		Stopped,
		Playing,
		Paused
	}
}
