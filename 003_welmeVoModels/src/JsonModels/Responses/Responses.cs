using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using welmeVo.Models.DbModels;
using welmeVo.Models.Enums;

namespace welmeVo.Models.JsonModels.Responses
{
    /// <summary>
    /// Every server reply carries Success (a missing flag reads as a failure), the error text and
    /// the server's time. ResponseException is filled on the phone only, when the call failed.
    /// </summary>
    public class ResponseBase
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        [JsonIgnore]
        public Exception ResponseException { get; set; }
        public DateTime ServerDateUtc { get; set; }
    }

    public class ResultResponse<T> : ResponseBase
    {
        public T Result { get; set; }
    }

    public class ListResponse<T> : ResponseBase
    {
        public List<T> ListResult { get; set; }
    }

    /// <summary>
    /// VideoUrl is the tutorial video of the user's study; empty when it has none.
    /// </summary>
    public class LoginResponse : ResponseBase
    {
        public int ID { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string VideoUrl { get; set; }
    }

    /// <summary>
    /// UserLoginExist false tells the phone to stop sending until the user signs in again.
    /// </summary>
    public class DesertationResponse
    {
        public bool UserLoginExist { get; set; }
    }

    /// <summary>
    /// What changed on the server since the dates of the sync request, and the ids it gave to the
    /// uploaded user surveys and progress, in upload order.
    /// </summary>
    public class SyncDataResponse<T>
    {
        public StudySetupModel StudySetupData { get; set; }
        public List<UserProgress> UserProgresses { get; set; }
        public List<AnnouncementModel> Announcements { get; set; }
        public List<T> Surveys { get; set; }
        public List<LockDateModel> QuestLockDates { get; set; }
        public List<int> ServerAddedUserSurveysIds { get; set; }
        public List<int> ServerAddedUserProgressIds { get; set; }
    }

    /// <summary>
    /// The study's setup for one pack; a null flag leaves the phone's setting as it is.
    /// </summary>
    public class StudySetupModel
    {
        public StudySettings StudySettings { get; set; }
        public List<SurveyType> SurveyTypes { get; set; }
        public List<NotificationModel> Notifications { get; set; }
        public bool? HasLocationTracking { get; set; }
        public bool? HasSessionRecording { get; set; }
    }

    /// <summary>
    /// New unlock date of the survey with this ID.
    /// </summary>
    public class LockDateModel
    {
        public int ID { get; set; }
        public DateTime UnlockDate { get; set; }
    }

    /// <summary>
    /// Content is HTML; IsRemoved tells the phone to drop the announcement.
    /// </summary>
    public class AnnouncementModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsRemoved { get; set; }
    }

    /// <summary>
    /// A lab server's study group and its packs; Server is the base URL the group was read from.
    /// </summary>
    public class GroupInfoModel
    {
        public string Server { get; set; }
        public string GroupName { get; set; }
        public List<StudyPack> Packs { get; set; }
    }

    /// <summary>
    /// Terms and About texts; each of AcceptTerms must be ticked before the user can agree.
    /// IsLoaded marks a copy already fetched.
    /// </summary>
    public class TermsAboutModel
    {
        public bool IsLoaded { get; set; }
        public string Terms { get; set; }
        public string AboutContent { get; set; }
        public List<string> AcceptTerms { get; set; } = new List<string>();
    }

    /// <summary>
    /// The signed-in user as the phone keeps it, with the chosen pack and language.
    /// </summary>
    public class UserModel : User
    {
        public StudyPack Pack { get; set; }
        public LangEnum SelectedLanguage { get; set; }
        public string VideoUrl { get; set; }
    }

    /// <summary>
    /// The surveys a user completed between StartDate and EndDate; SurveysIDsString holds their
    /// ids as a JSON array, e.g. "[3,7]".
    /// </summary>
    public class UserProgress
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string SurveysIDsString { get; set; }
    }

    public static class UserProgressExtensions
    {
        /// <summary>
        /// The latest progress, or null when there is none.
        /// </summary>
        public static UserProgress GetLastProgressFor(this List<UserProgress> progresses)
        {
            return progresses.LastOrDefault();
        }
    }

    /// <summary>
    /// A survey or questionnaire in the phone's lists. A questionnaire can be opened once its
    /// UnlockDate has passed; IsCompleted and HasUnhandledNotifications are set by the app and
    /// announced to the lists.
    /// </summary>
    public class SurveyDetailResModel : INotifyPropertyChanged
    {
        bool _isCompleted;
        bool _hasUnhandledNotifications;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }
        public string Name { get; set; }
        public SurveyTypeEnum Type { get; set; }
        public DateTime UnlockDate { get; set; }
        public DateTime NotificationReceivedTime { get; set; }
        public bool IsInitiatedByNotification { get; set; }

        public bool IsUnlocked => UnlockDate.ToUniversalTime() <= DateTime.UtcNow;

        public bool IsCompleted
        {
            get => _isCompleted;
            set { _isCompleted = value; OnPropertyChanged(); OnPropertyChanged(nameof(Icon)); }
        }

        public bool HasUnhandledNotifications
        {
            get => _hasUnhandledNotifications;
            set { _hasUnhandledNotifications = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The same marks as the questionnaire path: locked, completed or open.
        /// </summary>
        public string Icon => !IsUnlocked ? "lockedQuest.png" : IsCompleted ? "completedQuest.png" : "unlockedQuest.png";

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// An answer option as a question view shows it; IsSelected is the user's choice.
    /// </summary>
    public class AnswerResModel : Answer
    {
        public bool IsSelected { get; set; }
    }
}
