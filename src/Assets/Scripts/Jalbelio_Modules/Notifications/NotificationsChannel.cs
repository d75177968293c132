/*
 * Defines the notification events sent over the event bus: requests to schedule or cancel a
 * reminder of a given type, and notices that a notification was created or that the stored login
 * hours changed. Each event is a nested class deriving from the channel.
 */
using Jalbelio.Events;
using Jalbelio.Base;

namespace Jalbelio.Notifications
{
	public class NotificationsChannel : GameEvent
	{		
		public string channelName = "NotificationsChannel";

		public class ScheduleNotification : NotificationsChannel
		{
			public NotificationType notificationType { get; private set; }

			public int forcedNotificationDelay { get; private set; }

			/// <summary>
			/// forcedNotificationDelay keeps its default of 0 with this constructor.
			/// </summary>
			public ScheduleNotification(NotificationType type)
			{
				notificationType = type;
			}

			public ScheduleNotification(NotificationType type, int forcedNotificationDelay)
			{
				notificationType = type;
				this.forcedNotificationDelay = forcedNotificationDelay;
			}
		}

		public class CancelNotification : NotificationsChannel
		{
			public NotificationType notificationType { get; private set; }

			public CancelNotification(NotificationType type)
			{
				notificationType = type;
			}
		}

		public class NotificationCreated : NotificationsChannel
		{
			public string notificationTime { get; private set; }

			public NotificationCreated(string notificationTime)
			{
				this.notificationTime = notificationTime;
			}

		}

		public class LoginTimesUpdated : NotificationsChannel
		{
			public string loginTimes { get; private set; }

			public LoginTimesUpdated(string loginTimes)
			{
				this.loginTimes = loginTimes;
			}
		}

	}
}
