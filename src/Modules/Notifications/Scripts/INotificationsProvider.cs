namespace Jalbelio.Notifications
{
	/// <summary>
	/// The device's local notifications: schedule one (delay in seconds), cancel it by id, log those pending.
	/// </summary>
	public interface INotificationsProvider
	{
		void ScheduleLocalNotification(int id, string title, string text, int delay);
		void CancelLocalNotification(int notificationId);
		void LogLocalNotifications();
	}
}
