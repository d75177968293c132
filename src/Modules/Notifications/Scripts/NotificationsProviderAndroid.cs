/*
 * Schedules and cancels Android local notifications through the Area730 notifications plugin.
 * After scheduling it publishes a NotificationCreated event with the due time formatted as
 * day/month hour:minute.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Notifications
{
    public class NotificationsProviderAndroid : MHObject, INotificationsProvider
    {
        public void ScheduleLocalNotification(int id, string title, string text, int delay)
        {
            Log("Scheduling local notification! " + id + ", " + title + " ," + text + " at " +
                           System.DateTime.Now.AddSeconds(delay).ToString("dd/MM HH:mm"));
            var builder = new Area730.Notifications.NotificationBuilder(id, title, text);
            // delay is in seconds, as the log's AddSeconds shows, and is multiplied by 1000 for
            // the builder, so 60 becomes 60000. Icons are given by resource name.
            builder
                .setDefaults(1)
                .setTicker(title)
                .setDelay(delay * 1000)
                .setSmallIcon("notification_badge")
                .setLargeIcon("app_icon")
                .setAutoCancel(true);
            Area730.Notifications.AndroidNotifications.scheduleNotification(builder.build());
            // The due time is read from DateTime.Now again, so it can differ slightly from the
            // logged one.
            EventBus.Instance.Publish(new NotificationsChannel.NotificationCreated(System.DateTime.Now.AddSeconds(delay).ToString("dd/MM HH:mm")));
        }

        public void CancelLocalNotification(int notificationId)
        {
            Area730.Notifications.AndroidNotifications.cancelNotification(notificationId);
        }

        /// <summary>
        /// The body is empty, so the debug entry that calls this through
        /// NotificationsProvider.Instance does nothing with this provider.
        /// </summary>
        public void LogLocalNotifications()
        {
        }
    }
}
