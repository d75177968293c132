/*
 * Adds notification debug-menu entries when Start runs, by publishing AddDebugFunction events on
 * the shared event bus. The entries log local notifications, schedule or cancel a leaderboard
 * reset notification, and log last login times. The leaderboard manager reference comes from a
 * sticky provider event, so only the last entry depends on that event having arrived.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Notifications
{
    public class DebugLeaderboardNotifications : MHMonoBehaviour
    {
        private LeaderboardNotificationsManager manager;

        private void Start()
        {
            // The last debug entry calls into manager, which is assigned only when this provider
            // event is delivered to the listener.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardNotificationsManager>>(this,
                e => { manager = e.instance; });
            AddDebugMethods();
        }

        private void AddDebugMethods()
        {
            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "Notifications/Log local notifications", function = () =>
                {
                    NotificationsProvider.Instance.LogLocalNotifications();
                }
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "Notifications/LDB reset notif (Debug 1 min)", function = () =>
                {
                    // Publishes a schedule request for the LeaderboardReset type with 60 as its
                    // delay argument. Whatever listens for
                    // NotificationsChannel.ScheduleNotification does the actual scheduling.
                    EventBus.Instance.Publish<NotificationsChannel.ScheduleNotification>(
                        new NotificationsChannel.ScheduleNotification(NotificationType.LeaderboardReset, 60));
                }
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "Notifications/Cancel LDB reset notif", function = () =>
                {
                    // Cancellation is identified only by notification type, so it targets the same
                    // LeaderboardReset type scheduled by the entry above.
                    EventBus.Instance.Publish<NotificationsChannel.CancelNotification>(
                        new NotificationsChannel.CancelNotification(NotificationType.LeaderboardReset));
                }
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "Log last login times", function = () =>
                {
                    manager.LogLastLoginTimes();
                }
            });
        }
    }
}
