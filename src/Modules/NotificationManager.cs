/*
 * Forwards notification calls to the platform INotificationManager, which DependencyService
 * resolves once when the class is first used. Each call swallows any exception, so a failing or
 * missing platform service never reaches the caller.
 */
using DrabeTor.Core;
using Xamarin.Forms;

namespace DrabeTor.Modules
{
    public static class NotificationManager
    {
        private static INotificationManager notificationManager = DependencyService.Get<INotificationManager>();

        public static void Initialize()
        {
            try
            {
                notificationManager.Initialize();
            }
            catch (System.Exception)
            {
            }
        }

        public static void ShowNotification(string title, string description)
        {
            try
            {
                notificationManager.ScheduleNotification(title, description);
            }
            catch (System.Exception)
            {
            }
        }

        public static void ClearNotifications()
        {
            try
            {
                notificationManager.ClearNotifications();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
