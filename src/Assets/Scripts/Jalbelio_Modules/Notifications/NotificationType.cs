namespace Jalbelio.Notifications
{
	/// <summary>
	/// The local notifications the game schedules and cancels.
	/// CooldownCleared and CooldownReset name the same notification (the tournament cooldown is over):
	/// the tournament sends one name, NotificationsManager handles the other.
	/// </summary>
	public enum NotificationType
	{
		CooldownCleared,
		CooldownReset = CooldownCleared,
		LeaderboardReset,
		Debug
	}
}
