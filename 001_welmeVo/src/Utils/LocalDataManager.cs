/*
 * Keeps the app's study data on the device and brings it up to date with the server. Lists such as
 * progress, survey types, announcements and study settings are read lazily from settings as JSON,
 * and notifications are read from Preferences in the constructor. Surveys live in a SQLite
 * database opened on first use and shared by both repositories. SyncWithServer is the entry point:
 * until all four loaded flags are set it runs GetAllData, which makes one request per kind of
 * data; after that it posts one delta request. Each Update method merges new items into the cached
 * list and writes the whole list back as JSON.
 */
using CommonServiceLocator;
using welmeVo.Models;
using welmeVo.Models.DbModels;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Resources;
using welmeVo.Utils.Exceptions;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.Utils
{
    /// <summary>
    /// Its properties raise change notifications so that bound views refresh when a list is
    /// replaced or a sync date is saved.
    /// </summary>
    public class LocalDataManager : ObservableObject
    {

        /// <summary>
        /// Set while a sync is running, so a second call made before the first finishes returns at
        /// once.
        /// </summary>
        bool isSyncing;
        /// <summary>
        /// True only while GetAllData runs, so UpdateAnnoncements does not mark the first batch of
        /// announcements as unread.
        /// </summary>
        bool isFirstTimeLoad;
        Database _localDb;
        SurveyRepository _surveyRep;
        UserSurveyRepository _uSurRep;
        List<UserProgress> _userProgresses;
        List<SurveyType> _surveyTypes;
        StudySettings _studySettings;
        List<AnnouncementModel> _announcements;
        List<SurveyDetailResModel> _surveys = new List<SurveyDetailResModel>();
        List<NotificationModel> _notifications = new List<NotificationModel>();

        public LocalDataManager()
        {
            // Notifications are kept in Preferences, not in CrossSettings like the other lists, so
            // they are read here and written back with Preferences in UpdateNotifications.
            var notis = Preferences.Get("Notifications", "");

            if(!string.IsNullOrEmpty(notis))
            {
                Notifications = JsonConvert.DeserializeObject<List<NotificationModel>>(notis);
            }
        }

        #region Properties

        /// <summary>
        /// Opens the database file on first access and reuses that instance afterwards; both
        /// repository properties are built on it.
        /// </summary>
        public Database LocalDb
        {
            get
            {
                if (_localDb == null)
                {
                    var sqliteFilePath = ServiceLocator.Current.GetInstance<ISqliteFilePathService>();
                    var filePath = sqliteFilePath.GetFilePath("AppSQLite.db3");

                    _localDb = new Database(filePath);
                }
                return _localDb;
            }
        }

        public SurveyRepository SurveyRep
        {
            get
            {
                if (_surveyRep == null)
                {
                    _surveyRep = new SurveyRepository(LocalDb);
                }
                return _surveyRep;
            }
        }

        public UserSurveyRepository USurRep
        {
            get
            {
                if (_uSurRep == null)
                {
                    _uSurRep = new UserSurveyRepository(LocalDb);
                }
                return _uSurRep;
            }
        }

        public List<SurveyDetailResModel> Surveys
        {
            get { return _surveys; }
            set
            {
                // Lists do not override Equals, so this compares references: assigning the same
                // list instance raises no change event, while a new list with equal contents does.
                if (Equals(this._surveys, value))
                    return;
                this._surveys = value;
                this.RaisePropertyChanged();
            }
        }

     
        public List<NotificationModel> Notifications
        {
            get { return _notifications; }
            set
            {
                if (Equals(this._notifications, value))
                    return;
                this._notifications = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read once from the settings JSON and then kept in memory; Update methods change this
        /// list in place and write it back, so memory and storage stay the same.
        /// </summary>
        public List<UserProgress> UserProgresses
        {
            get
            {
                if (_userProgresses == null)
                {
                    var progresses = CrossSettings.Current.GetValueOrDefault("UserProgresses", "");
                    if (!string.IsNullOrEmpty(progresses))
                    {
                        _userProgresses = JsonConvert.DeserializeObject<List<UserProgress>>(progresses);
                    }
                    else
                    {
                        // With nothing stored, an empty list is cached, so callers never get null.
                        _userProgresses = new List<UserProgress>();
                    }
                }
                return _userProgresses;
            }
            set
            {
                if (Equals(this._userProgresses, value))
                    return;
                this._userProgresses = value;
                this.RaisePropertyChanged();
            }
        }

        public List<SurveyType> SurveyTypes
        {
            get
            {
                if (_surveyTypes == null)
                {
                    // The local variable holds the survey types JSON, despite its name.
                    var progresses = CrossSettings.Current.GetValueOrDefault("SurveyTypes", "");
                    if (!string.IsNullOrEmpty(progresses))
                    {
                        _surveyTypes = JsonConvert.DeserializeObject<List<SurveyType>>(progresses);
                    }
                    else
                    {
                        _surveyTypes = new List<SurveyType>();
                    }
                }
                return _surveyTypes;
            }
            set
            {
                if (Equals(this._surveyTypes, value))
                    return;
                this._surveyTypes = value;
                this.RaisePropertyChanged();
            }
        }

        public StudySettings StudySettings
        {
            get
            {
                if (_studySettings == null)
                {
                    var studySettings = CrossSettings.Current.GetValueOrDefault("StudySettings", "");
                    if (!string.IsNullOrEmpty(studySettings))
                    {
                        _studySettings = JsonConvert.DeserializeObject<StudySettings>(studySettings);
                    }
                    else
                    {
                        // A default StudySettings object stands in until the server sends settings
                        // that UpdateStudySettings accepts.
                        _studySettings = new StudySettings();
                    }
                }
                return _studySettings;
            }
            set
            {
                if (Equals(this._studySettings, value))
                    return;
                this._studySettings = value;
                this.RaisePropertyChanged();
            }
        }

        public List<AnnouncementModel> Announcements
        {
            get
            {
                if (_announcements == null)
                {
                    var anns = CrossSettings.Current.GetValueOrDefault("Announcements", "");
                    if (!string.IsNullOrEmpty(anns))
                    {
                        _announcements = JsonConvert.DeserializeObject<List<AnnouncementModel>>(anns);
                    }
                    else
                    {
                        _announcements = new List<AnnouncementModel>();
                    }
                }
                return _announcements;
            }
            set
            {
                if (Equals(this._announcements, value))
                    return;
                this._announcements = value;
                this.RaisePropertyChanged();
            }
        }


        public string LastSyncLocalDate
        {
            get
            {
                string syncDate = CrossSettings.Current.GetValueOrDefault("LastSyncLocalDate", "");

                if (syncDate == "") return "";
                // The stored value was written by SaveLastSyncDate with the en-US culture, so it
                // is parsed with the same culture; a missing value gives an empty string and no
                // label.
                DateTime date = DateTime.Parse(syncDate, new CultureInfo("en-US"));
                return AppResources.LastDataUpdate + " " + date.ToString(new CultureInfo("en-US"));
            }
        }

        int _localNotificationCount = 0;

        public int LocalNotificationCount
        {
            get { return _localNotificationCount; }
            set
            {
                if (this._localNotificationCount == value)
                    return;
                this._localNotificationCount = value;
                this.RaisePropertyChanged();
            }
        }


        /// <summary>
        /// True only once progress, surveys, setup data and announcements have each been
        /// downloaded; until then SyncWithServer goes through GetAllData instead of the delta sync.
        /// </summary>
        bool IsAllDataLoaded
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault("hasSurveysLoaded", false) &&
                    CrossSettings.Current.GetValueOrDefault("hasProgressLoaded", false) &&
                    CrossSettings.Current.GetValueOrDefault("hasSetupDataLoaded", false) &&
                    CrossSettings.Current.GetValueOrDefault("hasAnnounceLoaded", false);
            }
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// CurrentUser must be set, otherwise nothing happens; the user's ID and pack ID are read
        /// from it for every request.
        /// </summary>
        public async Task SyncWithServer(bool withLoadingIndicator = false)
        {
            await VMLocator.LoginVM.RapidTapPreventor(async () =>
            {


                if (VMLocator.LoginVM.CurrentUser == null)
                    return;

                var userId = VMLocator.LoginVM.CurrentUser.ID;

                // This flag stops a second sync from starting while one is still awaiting the
                // server. It is cleared when this lambda ends, also by an exception.
                if (isSyncing)
                    return;

                isSyncing = true;
                try
                {

                if (IsAllDataLoaded)
                {
                    // The delta request sends the last sync date, the last progress sync date and
                    // the user surveys held locally, so the server can reply with changes only.
                    var fetchRequest = new SyncDataRequest
                    {
                        UserId = VMLocator.LoginVM.CurrentUser.ID,
                        LastUpdateCheckedDateUtcString = GetLastUpdateDateString(),
                        LastUpdateCheckedForUserSurveyProgressDateUtcString = GetLastUserSurveyProgressSyncDateString(),
                        LocalUserSurveys = await USurRep.GetUsSurveyRequestModels(),
                        PackId=VMLocator.LoginVM.CurrentUser.Pack.ID
                    };

                    // A progress object is attached only when there are local user surveys to send
                    // with it.
                    if(fetchRequest.LocalUserSurveys.Any())
                    {
                        fetchRequest.AssociatedProgressObject = UserProgresses.GetLastProgressFor();
                    }

                    var res = await VMLocator.SurveyViewModel.PostData<ResultResponse<SyncDataResponse<DbSurveyModel>>>("DataSynchronizations/Sync", fetchRequest, withLoadingIndicator, true);
                    if (res.Success)
                    {
                        // Study settings are stored first because UpdateNotifications below reads
                        // StudySettings.UseTzForNs for each notification.
                        UpdateStudySettings(res.Result.StudySetupData.StudySettings);
                        // The progress sync date is set to the server's UTC time, not the device
                        // clock.
                        UpdateUserProgresses(res.Result.UserProgresses, res.ServerDateUtc); 
                        UpdateAnnoncements(res.Result.Announcements);
                        UpdateSurveyType(res.Result.StudySetupData.SurveyTypes);
                        UpdateNotifications(res.Result.StudySetupData.Notifications);
                        UpdateLocationTrackingSetting(res.Result.StudySetupData);

                        bool surveysSyncRes = await UpdateDbSurveys(res.Result.Surveys);
                        bool unclockSyncRes = await UpdateQuestionnariesLockDate(res.Result.QuestLockDates);

                        // Called after the surveys and unlock dates have been stored, with the
                        // full sync result.
                        USurRep.EnsureUserProgressIsSync(res.Result);

                        // The last sync date moves forward only when the surveys and the unlock
                        // dates were stored. If either step fails, the next sync asks again from
                        // the previous date and gets the same changes.
                        if (surveysSyncRes && unclockSyncRes)
                        {
                            SaveLastSyncDate(res.ServerDateUtc);
                        }
                    }      
                    
                    // On iOS a separate Database instance is opened on the same file for this
                    // syncronizer rather than reusing LocalDb.
                    if(Device.RuntimePlatform == "iOS")
                    {
                        var localDb = new Database(ServiceLocator.Current.GetInstance<ISqliteFilePathService>().GetFilePath("AppSQLite.db3"));
                        DesertaionDataSyncronizer desertationSync = new DesertaionDataSyncronizer(localDb) { HasLocation = true };
                        desertationSync.Start();
                    }

                    try
                    {
                        // Reloads at most once a day unless forced; a failure here does not stop
                        // the sync.
                        await ReloadNotifications();
                    }
                    catch (NotificationReloadException)
                    {
                        //Notification is reloaded daily we let user go even if we cannot find notifications
                    }
                
                }
                else
                {
                    // The flag is set around the full download so announcements fetched now are
                    // not counted as unread; the finally block clears it again if GetAllData
                    // throws.
                    isFirstTimeLoad = true;
                    await GetAllData(userId, withLoadingIndicator);
                    isFirstTimeLoad = false;
                }
                }
                finally
                {
                    isFirstTimeLoad = false;
                    isSyncing = false;
                }
            });
        }

        /// <summary>
        /// Each block checks its own loaded flag and sets it only after a successful request, so
        /// after a partial failure the next sync fetches just the missing parts. On failure an
        /// alert asks the user to sync again.
        /// </summary>
        async Task GetAllData(int userId, bool withLoadingIndicator = false)
        {
            //UserProgress update
            if (!CrossSettings.Current.GetValueOrDefault("hasProgressLoaded", false))
            {
                var res = await VMLocator.SurveyViewModel.GetList<ListResponse<UserProgress>>($"Surveys/GetSavedProgress?userId={userId}", withLoadingIndicator);
                if (res.Success)
                {
                    CrossSettings.Current.AddOrUpdateValue("hasProgressLoaded", true);
                    UpdateUserProgresses(res.ListResult, res.ServerDateUtc);
                }
                else
                {
                    VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Due to network issues app did not able to download Progress data. Please try to sync the app with server. Go to About page to force app to sync with server.", "Close");
                }
            }
            //Surveys update

            if (!CrossSettings.Current.GetValueOrDefault("hasSurveysLoaded", false))
            {
                var firstSurveyId = CrossSettings.Current.GetValueOrDefault("firstSurveyId", 0);
                // When the first survey has already been saved, its ID is passed as excludeId so
                // it is not downloaded a second time; otherwise 0 is passed.
                var surId = CrossSettings.Current.GetValueOrDefault("hasSavedFirstSurvey", false) ? firstSurveyId : 0;
                var res = await VMLocator.SurveyViewModel.GetList<ListResponse<DbSurveyModel>>($"Surveys/AllSurveys?excludeId={surId}", withLoadingIndicator);
                if (res.Success)
                {
                    var syncRes = await InsertFirstSurveyes(res.ListResult);
                    // The flag takes the result of the insert, so a failed insert leaves it false
                    // and the surveys are requested again next time.
                    CrossSettings.Current.AddOrUpdateValue("hasSurveysLoaded", syncRes);
                    // The sync date is taken from the server response so that later delta syncs
                    // ask for changes since this moment.
                    SaveLastSyncDate(res.ServerDateUtc);
                    if (syncRes)
                    {
                        LoadLocalSurveys();
                    }
                }
                else
                {
                    VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Due to network issues app did not able to download Surveys data. Please try to sync the app with server. Go to About page to force app to sync with server.", "Close");
                }
            }

            if (!CrossSettings.Current.GetValueOrDefault("hasSetupDataLoaded", false))
            {
                // The setup data carries study settings, survey types, notifications and the
                // location and session recording switches; settings are applied before
                // notifications for the same reason as in SyncWithServer.
                var res = await VMLocator.SurveyViewModel.GetList<ResultResponse<StudySetupModel>>($"SetupData/GetSetupDataApi?packId={VMLocator.LoginVM.CurrentUser.Pack.ID}", withLoadingIndicator, true);
                if (res.Success)
                {
                    CrossSettings.Current.AddOrUpdateValue("hasSetupDataLoaded", true);
                    UpdateStudySettings(res.Result.StudySettings);
                    UpdateSurveyType(res.Result.SurveyTypes);
                    UpdateNotifications(res.Result.Notifications);
                    UpdateLocationTrackingSetting(res.Result);
                    UpdateSessionRecordingSetting(res.Result);
                }
                else
                {
                    VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Due to network issues app did not able to download Notifications data. Please try to sync the app with server. Go to About page to force app to sync with server.", "Close");
                }
            }

            //Announcement update
            if (!CrossSettings.Current.GetValueOrDefault("hasAnnounceLoaded", false))
            {
                var res = await VMLocator.SurveyViewModel.GetList<ListResponse<AnnouncementModel>>(
                    $"Announcements/GetAnnouncements?userId={VMLocator.LoginVM.CurrentUser.ID}", withLoadingIndicator);
                if (res.Success)
                {
                    CrossSettings.Current.AddOrUpdateValue("hasAnnounceLoaded", true);
                    UpdateAnnoncements(res.ListResult);
                }
                else
                {
                    VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Due to network issues app did not able to download Announcements data. Please try to sync the app with server. Go to About page to force app to sync with server.", "Close");
                }
            }

            // Marks notifications as reloaded now, so ReloadNotifications skips its reload for the
            // next day unless forced.
            Preferences.Set("LastNotificationReload", DateTime.Now);
        }

        public void UpdateLocationTrackingSetting(StudySetupModel studySetupModel)
        {
            // A null value from the server leaves the stored setting as it was.
            if(studySetupModel.HasLocationTracking.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue("HasLocationTracking", studySetupModel.HasLocationTracking.Value);
            }
        }

        public void UpdateSessionRecordingSetting(StudySetupModel studySetupModel)
        {
            if (studySetupModel.HasSessionRecording.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue("HasSessionRecording", studySetupModel.HasSessionRecording.Value);
            }
        }


        /// <summary>
        /// An empty list counts as success and does not touch the database; otherwise the result is
        /// what SurveyRep.SyncSurveys returns, and the in-memory list is refreshed only on success.
        /// </summary>
        public async Task<bool> UpdateDbSurveys(List<DbSurveyModel> newSurveys)
        {
            bool res = true;
            if (newSurveys.Any())
            {
                res = await SurveyRep.SyncSurveys(newSurveys);
                if (res)
                {
                    LoadLocalSurveys();
                }
            }
            return res;
        }

        /// <summary>
        /// Only surveys already in the local database are updated; lock dates for IDs not found
        /// there are skipped. For example, lock dates for IDs 3 and 8 with only survey 3 stored
        /// change survey 3's UnlockDate and save only that row.
        /// </summary>
        internal async Task<bool> UpdateQuestionnariesLockDate(List<LockDateModel> lockModels)
        {
            bool res = true;
            if (lockModels.Any())
            {
                var ids = lockModels.Select(s => s.ID).ToArray();
                var surs = await LocalDb.GetTableQueryObj<DbSurveyModel>().Where(s => ids.Contains(s.ID)).ToListAsync();
                foreach (var item in lockModels)
                {
                    var sur = surs.FirstOrDefault(s => s.ID == item.ID);
                    if (sur != null)
                    {
                        sur.UnlockDate = item.UnlockDate;
                    }
                }

                // If none of the IDs were found, the list is empty and UpdateOnlySurveys returns
                // true without writing.
                res = await UpdateOnlySurveys(surs);
            }

            return res;
        }

        /// <summary>
        /// Writes only the given surveys, then rebuilds the Surveys list if the write succeeded; an
        /// empty list returns true.
        /// </summary>
        public async Task<bool> UpdateOnlySurveys(List<DbSurveyModel> surveys)
        {
            bool res = true;
            if (surveys.Any())
            {
                res = await SurveyRep.UpdateOnlySurveys(surveys);
                if (res)
                {
                    LoadLocalSurveys();
                }
            }
            return res;
        }

        public async Task<bool> InsertFirstSurvey(DbSurveyModel survey)
        {
            return await SurveyRep.InsertSurvey(survey);
        }

        /// <summary>
        /// An empty list returns true, so GetAllData marks surveys as loaded even when the server
        /// sends none.
        /// </summary>
        public async Task<bool> InsertFirstSurveyes(List<DbSurveyModel> newSurveys)
        {
            bool res = true;
            if (newSurveys.Any())
            {
                res = await SurveyRep.InsertSurveys(newSurveys);
            }
            return res;
        }

        public void UpdateStudySettings(StudySettings studySettings)
        {
            // Settings with zero survey points, zero questionnaire points and zero points per
            // puzzle piece are taken as an empty response and ignored, so the stored settings stay
            // in place.
            if (studySettings.SurveyPoints == 0 &&
                studySettings.QuestionnairePoints == 0 && 
                studySettings.RequiredPointsForPuzzlePiece == 0)
                return;

            StudySettings = studySettings;
            string studySets = JsonConvert.SerializeObject(studySettings);
            CrossSettings.Current.AddOrUpdateValue("StudySettings", studySets);
        }

        /// <summary>
        /// An empty list changes nothing, so the stored notifications and their schedule stay as
        /// they are.
        /// </summary>
        public void UpdateNotifications(List<NotificationModel> newNotifications, bool schedule = true)
        {
            if (newNotifications.Any())
            {
                if(schedule)
                {
                    // Scheduling runs before Notifications is replaced, because
                    // SetupLocalNotifications passes the current list as the old set next to the
                    // new one.
                    SetupLocalNotifications(newNotifications);
                }
                foreach (var newNotify in newNotifications)
                {
                    // Each new notification takes the time zone flag from the current study
                    // settings.
                    newNotify.UseUtc = this.StudySettings.UseTzForNs;
                    var notify = Notifications.FirstOrDefault(n => n.Identifier == newNotify.Identifier);
                    if (notify != null)
                    {
                        // The handled state is carried over by Identifier, so a notification the
                        // user already handled stays handled when the server resends it.
                        newNotify.IsHandled = notify.IsHandled;
                    }
                }
                Notifications = newNotifications;
                var notis = JsonConvert.SerializeObject(this.Notifications);
                Preferences.Set("Notifications", notis);
            }
        }

        /// <summary>
        /// Merges by ID: a known type is replaced at the same index and an unknown one is appended;
        /// types missing from the input are kept. For example, stored IDs 1 and 2 plus input IDs 2
        /// and 5 give 1, the new 2, and 5, in that order.
        /// </summary>
        public void UpdateSurveyType(List<SurveyType> types)
        {
            foreach (var newType in types)
            {
                var type = SurveyTypes.FirstOrDefault(s => s.ID == newType.ID);
                if (type != null)
                {
                    var ind = this.SurveyTypes.IndexOf(type);
                    this.SurveyTypes.RemoveAt(ind);
                    this.SurveyTypes.Insert(ind, newType);
                }
                else
                {
                    this.SurveyTypes.Add(newType);
                }
            }

            var str = JsonConvert.SerializeObject(this.SurveyTypes);
            CrossSettings.Current.AddOrUpdateValue("SurveyTypes", str);
        }

        /// <summary>
        /// Merges progress records by ID in the same way as survey types. The progress sync date is
        /// saved even when the list is empty, because an empty reply still means the device is
        /// current up to that date.
        /// </summary>
        public void UpdateUserProgresses(List<UserProgress> progresses, DateTime date)
        {
            if (progresses.Any())
            {
                foreach (var newProgress in progresses)
                {
                    var progress = UserProgresses.FirstOrDefault(s => s.ID == newProgress.ID);
                    if (progress != null)
                    {
                        var ind = this.UserProgresses.IndexOf(progress);
                        this.UserProgresses.RemoveAt(ind);
                        this.UserProgresses.Insert(ind, newProgress);
                    }
                    else
                    {
                        this.UserProgresses.Add(newProgress);
                    }
                }
                var str = JsonConvert.SerializeObject(this.UserProgresses);
                CrossSettings.Current.AddOrUpdateValue("UserProgresses", str);
            }
            SaveLastUserSurveyProgressSyncDate(date);
        }

        public void UpdateAnnoncements(List<AnnouncementModel> annoncements)
        {
         
            // An announcement marked IsRemoved is taken out of the list and out of the unread IDs;
            // if it was not stored locally, nothing is removed.
            foreach (var newType in annoncements)
            {
                var type = Announcements.FirstOrDefault(s => s.ID == newType.ID);
                if (newType.IsRemoved)
                {
                    Announcements.Remove(type);
                    VMLocator.AnnoncementViewModel.RemoveUnreadAnnouncementId(newType.ID);
                }
                else
                {
                    if (type != null)
                    {
                        var ind = this.Announcements.IndexOf(type);
                        this.Announcements.RemoveAt(ind);
                        this.Announcements.Insert(ind, newType);
                    }
                    else
                    {
                        this.Announcements.Add(newType);
                    }
                    
                    // Outside the first load, every new or changed announcement is marked unread
                    // again.
                    if (!isFirstTimeLoad && !newType.IsRemoved)//In first time load we dont want to count/remember announcements as unread.
                    {
                        VMLocator.AnnoncementViewModel.AddNewUnreadAnnouncementId(newType.ID);
                    }
                }
            }

            // Runs once after the loop so the unread state is refreshed a single time for the
            // whole batch.
            VMLocator.AnnoncementViewModel.MarkUnreadAnnoncement();

            var str = JsonConvert.SerializeObject(this.Announcements);
            CrossSettings.Current.AddOrUpdateValue("Announcements", str);
          
        }

        /// <summary>
        /// Appends the finished survey's ID to the latest progress record's JSON array of IDs. With
        /// no such record, a new one covering the study's start and end dates is created holding
        /// just this ID. The full list is then saved.
        /// </summary>
        public void SaveProgress(UserSurveyResultModel request)
        {
            var upd = UserProgresses.GetLastProgressFor();
            
            if (upd != null)
            {
                var surveys = JsonConvert.DeserializeObject<List<int>>(upd.SurveysIDsString);
                surveys.Add(request.SurveyID);

                upd.SurveysIDsString = JsonConvert.SerializeObject(surveys);
            }
            else
            {
                upd = new UserProgress();
                upd.UserID = request.UserID;
                upd.StartDate = StudySettings.StartDate;
                upd.EndDate = StudySettings.EndDate;
                upd.SurveysIDsString = JsonConvert.SerializeObject(new List<int> { request.SurveyID });

                UserProgresses.Add(upd);
            }

            var str = JsonConvert.SerializeObject(this.UserProgresses);
            CrossSettings.Current.AddOrUpdateValue("UserProgresses", str);
        }

        /// <summary>
        /// Sets IsCompleted on each unlocked questionnaire according to whether its ID is in the
        /// latest progress record; with no record the flags are left as they are.
        /// </summary>
        void MarkCompletedQuestionnaries()
        {
            var userId = VMLocator.LoginVM.CurrentUser.ID;
            var upd =  UserProgresses.GetLastProgressFor(); 
            if(upd != null)
            {
                var surveys = JsonConvert.DeserializeObject<List<int>>(upd.SurveysIDsString);
                var qures = Surveys.Where(s => s.IsUnlocked && s.Type == SurveyTypeEnum.Questionnairy).ToList();
                foreach (var que in qures)
                {
                    que.IsCompleted = surveys.Contains(que.ID);
                }
            }
        }

        /// <summary>
        /// Passes the current and the new notifications to the platform scheduler so it can replace
        /// the old schedule with the new one.
        /// </summary>
        public void SetupLocalNotifications(List<NotificationModel> newNotifications)
        {
            var inst = ServiceLocator.Current.GetInstance<ILocalNotificationScheduler>();
            inst.RescheduleNotifications(this.Notifications, newNotifications);
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// With no stored date, the first delta sync uses five days before the current UTC time,
        /// and that date is saved so later calls return the same value. For example, a first call
        /// at noon on the 10th (UTC) stores and sends noon on the 5th.
        /// </summary>
        string GetLastUpdateDateString()
        {
            var res = CrossSettings.Current.GetValueOrDefault("LastSyncDate", "");
            if (string.IsNullOrEmpty(res))
            {
                var date = DateTime.UtcNow.AddDays(-5).ToString(new CultureInfo("en-US"));
                CrossSettings.Current.AddOrUpdateValue("LastSyncDate", date);
                res = date;
            }
            return res;
        }

        /// <summary>
        /// Two dates are stored: the server's UTC date, sent with the next delta request, and the
        /// device's local time, shown to the user through LastSyncLocalDate.
        /// </summary>
        public void SaveLastSyncDate(DateTime utcDate)
        {
            CrossSettings.Current.AddOrUpdateValue("LastSyncDate", utcDate.ToString(new CultureInfo("en-US")));
            CrossSettings.Current.AddOrUpdateValue("LastSyncLocalDate", DateTime.Now.ToString(new CultureInfo("en-US")));

            //update last data update date display in main settings page
            this.RaisePropertyChanged(p => p.LastSyncLocalDate);
        }

        /// <summary>
        /// Returns an empty string until UpdateUserProgresses has saved a date.
        /// </summary>
        string GetLastUserSurveyProgressSyncDateString()
        {
            return CrossSettings.Current.GetValueOrDefault("LastUserSurveyProgressSyncDate", "");
        }

        public void SaveLastUserSurveyProgressSyncDate(DateTime utcDate)
        {
            CrossSettings.Current.AddOrUpdateValue("LastUserSurveyProgressSyncDate", utcDate.ToString(new CultureInfo("en-US")));
        }

        /// <summary>
        /// Rebuilds Surveys from the database sorted by Order, then flags surveys with pending
        /// notifications and marks completed questionnaires. The survey view model is notified only
        /// while the app is in the foreground.
        /// </summary>
        public async Task LoadLocalSurveys()
        {
            var res = await LocalDb.GetTableQueryObj<DbSurveyModel>().OrderBy(x => x.Order).ToListAsync();
            Surveys = res.Select(s => new SurveyDetailResModel
            {
                ID = s.ID,
                Name = s.Name,
                Type = s.Type,
                UnlockDate = s.UnlockDate,
                HasUnhandledNotifications = HasUnhandledNotificationsForSurvey(s.ID)
            }).ToList();
            MarkCompletedQuestionnaries();

            if(App.IsAppOnForeground)
            {
                VMLocator.SurveyViewModel.RaisePropertyChanged(p => p.Surveys);
                VMLocator.SurveyViewModel.RaisePropertyChanged(p => p.Questionaries);
            }
        }

        public bool HasUnhandledNotificationsForSurvey(int surveyId)
        {
            // A notification counts as pending for a survey once it has fired and has not been
            // processed.
            return Notifications.Any(n => n.SurveyID == surveyId && n.IsFired && !n.IsProcessed);
        }

        public NotificationModel GetUnhandledNotificationsForSurvey(int surveyId)
        {
            return Notifications.FirstOrDefault(n => n.SurveyID == surveyId && n.IsFired && !n.IsProcessed);
        }

        /// <summary>
        /// Runs only when the last reload is at least one day old or forceReload is true. For
        /// example, a reload at 09:00 yesterday allows another from 09:00 today. Stored
        /// notifications are rescheduled as they are; the counts are sent only with the analytics
        /// events.
        /// </summary>
        public async Task ReloadNotifications(bool forceReload = false)
        {
            DateTime lastReloadDate = Preferences.Get("LastNotificationReload", DateTime.MinValue);
            int localNotificationCount = 0;
            int notificationCount = 0;
            // DateTime.MinValue is the default, so a device that has never reloaded always passes
            // this check.
            if ((lastReloadDate <= DateTime.Now.AddDays(-1)) || forceReload) //last reload date is 1 day
            {
                var notifications = new List<NotificationModel>();
                var notis = Preferences.Get("Notifications", "");
                if (!string.IsNullOrEmpty(notis))
                {
                    notifications = JsonConvert.DeserializeObject<List<NotificationModel>>(notis);
                    localNotificationCount = notifications.Count();
                }

                // The server is asked only when nothing is stored locally. Without internet, or
                // when the server call fails or also returns none, the method throws
                // NotificationReloadException and leaves the reload date unchanged, so the next
                // call tries again.
                if (!notifications.Any())
                {
                    if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Server notifications are requested only when none are stored locally;
                        // notificationCount stays 0 when the stored list was used.
                        var setupData = await VMLocator.SurveyViewModel.GetList<ResultResponse<StudySetupModel>>($"SetupData/GetSetupDataApi?packId={VMLocator.LoginVM.CurrentUser.Pack.ID}", false, true);
                        if (setupData.Success)
                            notifications = setupData.Result.Notifications;
                        notificationCount = notifications.Count();
                    }
                    else
                    {
                        throw new NotificationReloadException("An internet connection is required to check for notifications");
                    }

                    if(!notifications.Any()) 
                    { 
                        Analytics.TrackEvent("No notifications found", new Dictionary<string, string> { { "user", VMLocator.LoginVM.CurrentUser.Login }, { "localNotificationsFound", localNotificationCount.ToString() }, { "serverNotificationsFound", notificationCount.ToString() }, { "lastReload", lastReloadDate.ToLongTimeString() } });
                        throw new NotificationReloadException("No notifications found");
                    }
                }
                // The same list is passed as both the old and the new set, so the full set is
                // scheduled again.
                ServiceLocator.Current.GetInstance<ILocalNotificationScheduler>().RescheduleNotifications(notifications, notifications);
                Analytics.TrackEvent("Notification Reload", new Dictionary<string, string> { { "user", VMLocator.LoginVM.CurrentUser.Login },{ "localNotificationsFound", localNotificationCount.ToString() },{ "serverNotificationsFound",notificationCount.ToString() }, { "lastReload", lastReloadDate.ToLongTimeString() } });
                // The reload date is saved only after rescheduling, so each throw above leaves it
                // unchanged and the next call tries again.
                Preferences.Set("LastNotificationReload", DateTime.Now);
            }
        }

        #endregion
    }
}
