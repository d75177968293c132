/*
 * Lazily creates and caches one notifications provider, always the Android implementation, and
 * exposes it through the INotificationsProvider interface.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Notifications
{
    public class NotificationsProvider
    {
        private static INotificationsProvider instance;

        public static INotificationsProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NotificationsProviderAndroid();
                    if (instance == null)
                    {
                        throw new UnityException("No notifications manager could be created");
                    }
                }

                return instance;
            }
        }
    }
}
