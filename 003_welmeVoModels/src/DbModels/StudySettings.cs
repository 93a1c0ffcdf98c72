/*
 * Holds study-wide settings: time zone ids, start and end dates, point values and thresholds, a
 * message, a reminder interval and an optional pack.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class StudySettings
    {
        public int ID { get; set; }
        public string WinTimeZoneID { get; set; }
        public string OlsonTimeZoneName { get; set; }
        public bool UseTzForNs { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int SurveyPoints { get; set; }
        public int QuestionnairePoints { get; set; }
        public int RequiredPointsForPuzzlePiece { get; set; }
        public int OverallPoints { get; set; }
        public string Message { get; set; }
        public int ReminderInterval { get; set; }
        public int? PackId { get; set; }


        /// <summary>
        /// Compares calendar dates only, so every UTC moment on the start day and on the end day
        /// counts as inside the study.
        /// </summary>
        public bool IsStudyPeriud()
        {
            var sd = this.StartDate.Date;
            var ed = this.EndDate.Date;
            return DateTime.UtcNow.Date >= sd && DateTime.UtcNow.Date <= ed;
        }
    }


}
