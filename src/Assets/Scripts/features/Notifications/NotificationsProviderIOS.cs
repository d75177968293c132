/*
 * Implements INotificationsProvider by only publishing NotificationCreated with the fire time,
 * which is now plus delay seconds formatted as "dd/MM HH:mm". Cancelling and logging have empty
 * bodies.
 */
using Jalbelio.Events;

namespace Jalbelio.Notifications
{
    public class NotificationsProviderIOS : Base.MHObject, INotificationsProvider
    {
        public NotificationsProviderIOS()
        {
        }

        public void ScheduleLocalNotification(int id, string title, string text, int delay)
        {
            EventBus.Instance.Publish(new NotificationsChannel.NotificationCreated(System.DateTime.Now.AddSeconds(delay).ToString("dd/MM HH:mm")));        
        }

        public void CancelLocalNotification(int notificationId)
        {
        }

        public void LogLocalNotifications()
        {
        }
    }
}
