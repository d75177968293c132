namespace Jalbelio.Notifications
{
	/// <summary>
	/// The local notifications the game schedules and cancels.
	/// </summary>
	public enum NotificationType
	{
		CooldownCleared,
		LeaderboardReset,
		Debug
	}
}
