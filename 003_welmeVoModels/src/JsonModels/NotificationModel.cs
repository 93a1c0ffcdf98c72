using System;
using Newtonsoft.Json;
using welmeVo.Models.DbModels;

namespace welmeVo.Models.JsonModels
{
    /// <summary>
    /// A survey reminder as the phone keeps it. With UseUtc false FireTimeUtc is UTC; with UseUtc
    /// true (the study's time zone is used) it is taken as the phone's wall-clock time.
    /// </summary>
    public class NotificationModel : ScheduledNotification
    {
        /// <summary>
        /// Unique key of the reminder, carried in the shown notification.
        /// </summary>
        public string Identifier { get; set; }
        public bool UseUtc { get; set; }
        /// <summary>
        /// Set once the survey of this reminder was opened.
        /// </summary>
        public bool IsHandled { get; set; }

        [JsonIgnore] public DateTime LocalFireTime => UseUtc ? FireTimeUtc : FireTimeUtc.ToLocalTime();
        [JsonIgnore] public bool IsFired => LocalFireTime <= DateTime.Now;
        [JsonIgnore] public bool IsExpired => LocalFireTime.AddMinutes(ExpiresInMinutes) < DateTime.Now;
        /// <summary>
        /// A reminder is done with once it was handled or has expired.
        /// </summary>
        [JsonIgnore] public bool IsProcessed => IsHandled || IsExpired;
    }
}
