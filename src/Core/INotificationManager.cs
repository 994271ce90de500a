namespace DrabeTor.Core
{
    /// <summary>
    /// The platform's notifications, registered by the platform head in DependencyService.
    /// </summary>
    public interface INotificationManager
    {
        void Initialize();
        int ScheduleNotification(string title, string message);
        void ClearNotifications();
    }
}
