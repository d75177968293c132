/*
 * Editor implementation of INotificationsProvider that schedules nothing. Each call only logs, and
 * scheduling also publishes NotificationCreated, so listeners for that event still fire in the
 * editor.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System;

namespace Jalbelio.Notifications
{
    public class NotificationsProviderEditor : MHObject, INotificationsProvider
    {
        public NotificationsProviderEditor()
        {
            Log("Creating notifications provider for editor!");
        }

        public void ScheduleLocalNotification(int id, string title, string text, int delay)
        {
            // The fire time is now plus delay seconds, formatted day/month hour:minute. For
            // example, a delay of 3600 at 09:30 gives a time part of 10:30.
            Log("Scheduling local notification! " + id + ", " + title + " ," + text + " at " + DateTime.Now.AddSeconds(delay).ToString("dd/MM HH:mm"));
            EventBus.Instance.Publish(new NotificationsChannel.NotificationCreated(DateTime.Now.AddSeconds(delay).ToString("dd/MM HH:mm")));
        }

        public void CancelLocalNotification(int notificationId)
        {
            Log("Canceling local notification " + notificationId + " !");
        }

        public void LogLocalNotifications()
        {
            Log("Logging local notifications!");
        }
    }
}
