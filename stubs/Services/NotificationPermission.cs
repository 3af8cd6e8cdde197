// Stand-in for the device's local-notification permission: there is no system prompt here, so a
// request is only counted.
namespace Services.Notifications
{
    public static class NotificationPermission
    {
        /// <summary>How many times the permission was asked for since the program began.</summary>
        public static int RequestCount { get; private set; }

        public static void Request()
        {
            RequestCount++;
        }
    }
}
