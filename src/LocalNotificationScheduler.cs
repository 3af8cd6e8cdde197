using Services.Notifications;

namespace MELROREN
{
    /// <summary>
    /// Lives as long as the app and asks the device for leave to show local notifications.
    /// </summary>
    public class LocalNotificationScheduler : MonoBehaviourSingleton<LocalNotificationScheduler>
    {
        public void AskForPermissions()
        {
            NotificationPermission.Request();
        }
    }
}
