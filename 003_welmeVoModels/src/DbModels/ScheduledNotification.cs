/*
 * Describes a notification tied to a survey: its name, interval text, message, client time zone,
 * UTC fire time, expiry in minutes and optional pack.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class ScheduledNotification
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Interval { get; set; }
        public string Message { get; set; }
        public int SurveyID { get; set; }
        public string ClientTimeZone { get; set; }
        public DateTime FireTimeUtc { get; set; }
        public int ExpiresInMinutes { get; set; }
        public int? PackId { get; set; }

    }
}
