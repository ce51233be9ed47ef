// Stand-in for ToastNotifications.Lifetime: how long a toast stays and how many may be shown at once.
using System;

namespace ToastNotifications.Lifetime
{
    /// <summary>
    /// This class only holds the two settings, unlike the library's supervisor, which itself times
    /// out toasts and counts them.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }

        internal TimeSpan NotificationLifetime { get; }
        internal MaximumNotificationCount MaximumNotificationCount { get; }
    }

    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        internal int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            return new MaximumNotificationCount(count);
        }
    }
}
