/*
 * Records one user's session on a survey: the start time, notification details, boot details and
 * the answers given.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class UserSurvey
    {
        /// <summary>
        /// Details starts empty, so answers can be appended at once; User and Survey stay null
        /// until they are set or loaded.
        /// </summary>
        public UserSurvey()
        {
            this.Details = new List<UserSurveyDetail>();
        }
    public int ID { get; set; }
    public int UserID { get; set; }
    public int SurveyID { get; set; }

    public DateTime StartedTimeUtc { get; set; }

    public bool StartedThroughNotification { get; set; }
    public bool StartedThroughNotificationLiveTime { get; set; }

    public DateTime NotificationReceivedTimeUtc { get; set; }

    public string NotificationName { get; set; }

    public string BootDetailsString { get; set; }

    public List<UserSurveyDetail> Details { get; set; }

    public User User { get; set; }
    public Survey Survey { get; set; }
    }
}
