using UnityEngine.iOS;

namespace MELROREN
{
    /// <summary>
    /// Lives as long as the app and asks the device for leave to show local notifications.
    /// </summary>
    public class LocalNotificationScheduler : MonoBehaviourSingleton<LocalNotificationScheduler>
    {
        public void AskForPermissions()
        {
            NotificationServices.RegisterForNotifications(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
        }
    }
}
