/*
 * Declares three SQLite row types: a user's survey session, that session's progress span, and the
 * per-question responses. Each has an auto-increment local ID and a separate ServerID. Rows refer
 * to each other only through plain integer columns such as UserSurveyID and UserID, with no
 * declared keys between tables. None of the three implements IEntity, so none can go through the
 * repository's generic IEntity batch writer.
 */
using System;
using SQLite;

namespace welmeVo.Utils.LocalDatabase
{
    [Table("DbUserSurveyes")]
    public class DbUserSurveyModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int ServerID { get; set; }
        public int SurveyID { get; set; }
        public int SurveyTypeID { get; set; }
        public int UserID { get; set; }
        /// <summary>
        /// These times are kept as strings, not DateTime columns. Writers and readers must agree on
        /// the format.
        /// </summary>
        public string StartTimeUtcString { get; set; }

        public bool IsInitiatedByNotification { get; set; }
        public string NotificationReceivedUtcTimeString { get; set; }
        public string NotificationName { get; set; }
        public string BootDetails { get; set; }
        public bool CanSaveSurveyProgress { get; set; }
    }

    [Table("DbUserProgresses")]
    public class DbUserProgressModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int ServerID { get; set; }
        public int UserSurveyID { get; set; }
        public int UserID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Stored as one string column rather than a child table.
        /// </summary>
        public string SurveysIDsString { get; set; }
    }

    [Table("DbUSerSurveyQuestions")]
    public class DbUSerSurveyQuestionModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int ServerID { get; set; }
        public int UserSurveyID { get; set; }
        public string SelectedAnswerText { get; set; }
        public string SelectedAnswerValue { get; set; }
        public string ResponseTimeUtcString { get; set; }
        public bool IsSkipped { get; set; }
        public string AudioFile { get; set; }
        public string VideoFile { get; set; }

        /// <summary>
        /// Delivery of AudioFile and VideoFile is tracked separately, so one can be marked sent
        /// while the other is still pending.
        /// </summary>
        public bool IsAudioFileSent { get; set; }
        public bool IsVideoFileSent { get; set; }
    }
}
