using System.Collections.Generic;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for scheduling local notifications
    /// </summary>
    public interface ILocalNotificationScheduler
    {
        /// <summary>
        /// Reschedules all notifications based on states from server
        /// </summary>
        /// <param name="oldNotifications">Old notifications</param>
        /// <param name="newNotifications">Notifications from server</param>
        void RescheduleNotifications(List<NotificationModel> oldNotifications,
            List<NotificationModel> newNotifications);

        /// <summary>
        /// Removes a notification
        /// </summary>
        /// <param name="notification">Notification to remove</param>
        void Remove(NotificationModel notification);
    }
}
