// Stand-in for Area730's Android local notifications: nothing reaches a device; the scheduled
// notifications are kept (Scheduled, by id) until cancelled, with the time they would show.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Area730.Notifications
{
	public class Notification
	{
		public int id;
		public string title, text, ticker, smallIcon, largeIcon;
		public int defaults;
		public long delayMs;
		public bool autoCancel;
		/// <summary>When it would show (UTC).</summary>
		public DateTime fireTime;
	}

	public class NotificationBuilder
	{
		readonly Notification n;
		public NotificationBuilder(int id, string title, string text) { n = new Notification { id = id, title = title, text = text }; }
		public NotificationBuilder setDefaults(int defaults) { n.defaults = defaults; return this; }
		public NotificationBuilder setTicker(string ticker) { n.ticker = ticker; return this; }
		public NotificationBuilder setDelay(long delayMs) { n.delayMs = delayMs; return this; }
		public NotificationBuilder setSmallIcon(string icon) { n.smallIcon = icon; return this; }
		public NotificationBuilder setLargeIcon(string icon) { n.largeIcon = icon; return this; }
		public NotificationBuilder setAutoCancel(bool autoCancel) { n.autoCancel = autoCancel; return this; }
		public Notification build() { n.fireTime = DateTime.UtcNow.AddMilliseconds(n.delayMs); return n; }
	}

	public static class AndroidNotifications
	{
		/// <summary>The notifications scheduled and not cancelled; a new one replaces one of the same id.</summary>
		public static readonly List<Notification> Scheduled = new List<Notification>();

		static AndroidNotifications() { UnityEngine.Engine.OnReset += () => Scheduled.Clear(); }

		public static void scheduleNotification(Notification notification)
		{
			Scheduled.RemoveAll(x => x.id == notification.id);
			Scheduled.Add(notification);
		}
		public static void cancelNotification(int id) { Scheduled.RemoveAll(x => x.id == id); }
		public static void cancelAll() { Scheduled.Clear(); }
	}
}
