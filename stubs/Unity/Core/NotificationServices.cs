// Stand-in for the Unity engine: the registration for iOS local notifications. There is no system prompt
// here: the device grants what is asked for, until the player loop is reset.
namespace UnityEngine.iOS
{
    [System.Flags]
    public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    public static class NotificationServices
    {
        public static NotificationType enabledNotificationTypes { get; private set; }

        public static void RegisterForNotifications(NotificationType notificationTypes)
        {
            enabledNotificationTypes |= notificationTypes;
        }

        internal static void Reset()
        {
            enabledNotificationTypes = NotificationType.None;
        }
    }
}
