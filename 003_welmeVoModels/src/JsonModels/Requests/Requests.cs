using System.Collections.Generic;
using welmeVo.Models.DbModels;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Models.JsonModels.Requests
{
    /// <summary>
    /// Body of User/Login. TimeZoneUtcOffsetString is the phone's current UTC offset, daylight saving
    /// included, e.g. "-05:00:00".
    /// </summary>
    public class LoginRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string DeviceToken { get; set; }
        public string Platform { get; set; }
        public string TimeZoneUtcOffsetString { get; set; }
        public int PackId { get; set; }
    }

    /// <summary>
    /// Body of DataSynchronizations/Sync: the answers not yet on the server, with the progress
    /// they belong to, and the dates from which the server sends its changes.
    /// </summary>
    public class SyncDataRequest
    {
        public int UserId { get; set; }
        public int PackId { get; set; }
        public string LastUpdateCheckedDateUtcString { get; set; }
        public string LastUpdateCheckedForUserSurveyProgressDateUtcString { get; set; }
        public List<UserSurveyResultModel> LocalUserSurveys { get; set; }
        public UserProgress AssociatedProgressObject { get; set; }
    }

    /// <summary>
    /// One answered survey; Id is the server's id, 0 until the server has it.
    /// </summary>
    public class UserSurveyResultModel
    {
        public int Id { get; set; }
        public int SurveyID { get; set; }
        public int SurveyTypeID { get; set; }
        public int UserID { get; set; }
        public string StartTimeUtcString { get; set; }
        public bool IsInitiatedByNotification { get; set; }
        public string NotificationReceivedUtcTimeString { get; set; }
        public string NotificationName { get; set; }
        public bool CanSaveSurveyProgress { get; set; }
        public List<DeviceBootModel> BootDetails { get; set; }
        public List<QuestionReq> Questions { get; set; }
    }

    /// <summary>
    /// The answer to one question (ID is the question's id); AudioFile and VideoFile are paths on
    /// the phone and go up separately.
    /// </summary>
    public class QuestionReq
    {
        public int ID { get; set; }
        public string SelectedAnswerText { get; set; }
        public string SelectedAnswerValue { get; set; }
        public string ResponseTimeUtcString { get; set; }
        public bool IsSkipped { get; set; }
        public string AudioFile { get; set; }
        public string VideoFile { get; set; }
    }

    /// <summary>
    /// Body of DataSynchronizations/Save{X}Data: a batch of collected rows of one kind.
    /// </summary>
    public class DesertationRequest<T>
    {
        public string UserLogin { get; set; }
        public List<T> ListOfItems { get; set; }
    }

    /// <summary>
    /// Registration of the phone for push messages: PushChannel is its push token, Tags the
    /// subscriptions.
    /// </summary>
    public class DeviceInstallation : UserNotificationTokens
    {
        public string PushChannel { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }
}
