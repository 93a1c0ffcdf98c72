/*
 * Picks the app's first page and routes survey notifications and announcement pushes to their
 * pages, both at cold start and on resume. The constructor and the Open methods read shared state
 * from settings keys: a survey notification id, an announcement id and the time a notification was
 * received. They write the chosen survey into the static SurveyViewModel before pushing
 * SurveySessionPage. A saved survey notification id takes precedence over an announcement id. When
 * a notification can't be handled, its id is cleared, the miss is reported to App Center Crashes,
 * and its pending schedule is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CommonServiceLocator;

using welmeVo.Models;
using welmeVo.Models.Enums;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Pages;
using welmeVo.Resources;
using welmeVo.Utils;
using welmeVo.Utils.Services;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Essentials;
using Xamarin.Forms;

using static welmeVo.ViewModel.VMLocator;

namespace welmeVo
{
    public partial class App : Application
    {
        /// <summary>
        /// Set false in OnSleep and true in OnResume; holds the default false until the first
        /// resume.
        /// </summary>
        public static bool IsAppOnForeground { get; set; }

        /// <summary>
        /// Builds the root navigation stack from the login state and any notification id saved in
        /// settings.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // With no user, only the login page is shown; language, URLs and notification handling
            // are skipped.
            if (LoginVM.CurrentUser == null)
            {
                this.MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                // SetLanguage reads CurrentUser, so it can only run in this logged-in branch.
                SetLanguage();

                // Restores the server addresses saved in settings; each is empty when its key was
                // never stored.
                Constants.ApiUrl = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ApiUrl", "");
                
                Constants.PushNotificationUrl = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("PushNotificationUrl", "");
                Constants.ServerName = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ServerName", "");

                // Both ids are read up front, but the announcement id is used only when no survey
                // notification id is present.
                var idFromNotification = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty);

                var announIdFrmPushNotification = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.AnnounID_From_RemoteNOTOIFICATION, string.Empty);

                if (!string.IsNullOrEmpty(idFromNotification))
                {
                    // A missing key yields DateTime.MinValue; when the study does not use the time
                    // zone setting, the stored time is converted to local time.
                    var receivedTime = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.SURVEY_NOTOIFICATION_RECEIVE_TIME, DateTime.MinValue); ;
                    if (!SurveyViewModel.LocalDataManager.StudySettings.UseTzForNs)
                    {
                        receivedTime = receivedTime.ToLocalTime();
                    }

                    // A null result means the notification can no longer be handled, and the else
                    // branch logs it as missed.
                    var notification = SurveyViewModel.GetNotificationToHandle(idFromNotification);

                    if(notification != null)
                    {
                        // NeedSaveResult and SelectedSurvey must be set before SurveySessionPage
                        // is created. The survey name is copied from the cached Surveys list only
                        // when a matching ID exists; otherwise it stays unset.
                        SurveyViewModel.NeedSaveResult = true;
                        SurveyViewModel.LastNotificationSelected = notification;
                        SurveyViewModel.SelectedSurvey = new SurveyDetailResModel
                        {
                            ID = notification.SurveyID,
                            Type = SurveyTypeEnum.Survey,
                            NotificationReceivedTime = receivedTime,
                            IsInitiatedByNotification = true
                        };
                        var survey = SurveyViewModel.Surveys.FirstOrDefault(s => s.ID == notification.SurveyID);
                        if (survey != null)
                        {
                            SurveyViewModel.SelectedSurvey.Name = survey.Name;
                        }
                        
                        // The session page becomes the root, and MainPage is then inserted beneath
                        // it so that going back lands on the main page.
                        var sessionPage = new SurveySessionPage();
                        MainPage = new NavigationPage(sessionPage);

                        MainPage.Navigation.InsertPageBefore(new MainPage(), sessionPage);
                    }
                    else
                    {
                        // Clearing the id makes IsHandlingNotification false, so OnResume will not
                        // try this notification again.
                        Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty);

                        LogMissedNotification(idFromNotification);
                        
                        // The main page opens with DisplayNotificationError set so it can tell the
                        // user the survey is unavailable.
                        MainPage = new NavigationPage(new MainPage() { DisplayNotificationError = true });
                    }

                    // Runs whether or not the notification was found, so the pending schedule for
                    // this id is removed in both cases.
                    CancelAllPending(idFromNotification);
                }
                else if(!string.IsNullOrEmpty(announIdFrmPushNotification))
                {
                    // Same stacking as the survey case: the detail page is on top and MainPage
                    // sits beneath it for back navigation.
                    var announcementDetailPage = new AnnouncementDetailPage();
                    MainPage = new NavigationPage(announcementDetailPage);
                    MainPage.Navigation.InsertPageBefore(new MainPage(), announcementDetailPage);

                }
                else
                {
                    MainPage = new NavigationPage(new MainPage());
                }
            }

            // Registered in both the login and logged-in paths; any "announcement" message sent
            // through Application.Current triggers OpenAnnouncementPage.
            MessagingCenter.Subscribe<Application>(Application.Current, "announcement", (sender) =>
            {
                OpenAnnouncementPage();
            });

            Sharpnado.MaterialFrame.Initializer.Initialize(false, false);
        }

        /// <summary>
        /// Looks up the notification in the local store and sends one of two error reports: a short
        /// one when the identifier is unknown, or one with the notification's state flags, fire
        /// time and expiry when it exists but could not be handled.
        /// </summary>
        private static void LogMissedNotification(string notificationIdString)
        {
            var notification = SurveyViewModel.LocalDataManager.Notifications.Where(x => x.Identifier == notificationIdString).FirstOrDefault();

            if (notification == null)
            {
                Crashes.TrackError(new Exception("Notification not found"), new Dictionary<string, string>
                {
                            { "user", LoginVM?.CurrentUser?.Login },
                            { "identifier", notificationIdString },
                            { "local_time_zone", TimeZoneInfo.Local.DisplayName },
                            { "local_time", DateTime.Now.ToString() }
                });
            }
            else
            {
                Crashes.TrackError(new Exception("Notification expried"), new Dictionary<string, string>
                {
                            { "user", LoginVM?.CurrentUser?.Login },
                            { "identifier", notificationIdString },
                            { "is_expired", notification.IsExpired.ToString() },
                            { "is_fired", notification.IsFired.ToString() },
                            { "is_handled", notification.IsHandled.ToString() },
                            { "is_processed", notification.IsProcessed.ToString() },
                            { "fire_time_utc", notification.FireTimeUtc.ToString() },
                            { "use_utc", notification.UseUtc.ToString() },
                            { "expires_in_minutes", notification.ExpiresInMinutes.ToString() },
                            { "local_time_zone", TimeZoneInfo.Local.DisplayName },
                            { "local_time", DateTime.Now.ToString() }
                });
            }
        }

        /// <summary>
        /// Warm-start counterpart of the constructor's survey branch, wrapped in RapidTapPreventor.
        /// It acts only when the stack's root is MainPage; with another root, nothing happens and
        /// the saved id is kept.
        /// </summary>
        public async static void OpenSurveyPage()
        {
            await SurveyViewModel.RapidTapPreventor(async () => 
            {
                var notificationIdString = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty);

                if(!string.IsNullOrEmpty(notificationIdString))
                {
                    // Comparing the root with the top page shows whether other pages are stacked
                    // above MainPage.
                    var firstPage = Current.MainPage.Navigation.NavigationStack.FirstOrDefault();
                    var lastPage = Current.MainPage.Navigation.NavigationStack.LastOrDefault();

                    if (firstPage is MainPage)
                    {
                        var receivedTime = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.SURVEY_NOTOIFICATION_RECEIVE_TIME, DateTime.MinValue); ;
                        if (!SurveyViewModel.LocalDataManager.StudySettings.UseTzForNs)
                        {
                            receivedTime = receivedTime.ToLocalTime();
                        }

                        var notification = SurveyViewModel.GetNotificationToHandle(notificationIdString);

                        if (notification != null)
                        {
                            SurveyViewModel.LastNotificationSelected = notification;
                            SurveyViewModel.NeedSaveResult = true;
                            SurveyViewModel.SelectedSurvey = new SurveyDetailResModel
                            {
                                ID = notification.SurveyID,
                                Type = SurveyTypeEnum.Survey,
                                NotificationReceivedTime = receivedTime,
                                IsInitiatedByNotification = true
                            };

                            var survey = SurveyViewModel.Surveys.FirstOrDefault(s => s.ID == notification.SurveyID);
                            if (survey != null)
                            {
                                SurveyViewModel.SelectedSurvey.Name = survey.Name;
                            }

                            // Pops back to MainPage first so the session page is pushed directly
                            // above it, giving the same stack the constructor builds.
                            if (firstPage != lastPage)
                            {
                                await Current.MainPage.Navigation.PopToRootAsync();
                            }

                            await Current.MainPage.Navigation.PushAsync(new SurveySessionPage());
                        }
                        else
                        {
                            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty);

                            // Here the expiration popup on the existing MainPage replaces the
                            // constructor's DisplayNotificationError flag.
                            LogMissedNotification(notificationIdString);

                            (firstPage as MainPage).ShowSurveyExpirationPopup();
                        }

                        // The scheduled entry is cancelled after either outcome, as in the
                        // constructor.
                        CancelAllPending(notificationIdString);
                    }
                }
            });
        }

        /// <summary>
        /// Pushes the announcement detail page when an announcement id is saved. The push task is
        /// discarded rather than awaited, so the guarded lambda finishes before navigation
        /// completes. The saved id is not cleared here.
        /// </summary>
        public async static void OpenAnnouncementPage()
        {
            await SurveyViewModel.RapidTapPreventor(async () =>
            {
                var notificationIdString =
                    Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.AnnounID_From_RemoteNOTOIFICATION, string.Empty);

                if (!string.IsNullOrEmpty(notificationIdString))
                {
                    _ = Current.MainPage.Navigation.PushAsync(new AnnouncementDetailPage());
                }
            });
        }

        /// <summary>
        /// Starts App Center Analytics and Crashes, which LogMissedNotification reports into.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=<ios-app-secret>;" +
                  "android=<android-app-secret>;",
                  typeof(Analytics), typeof(Crashes));

            // On first run, LastReportTime is seeded to one day before now; an existing value is
            // never overwritten.
            if (!Plugin.Settings.CrossSettings.Current.Contains("LastReportTime"))
            {
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("LastReportTime", DateTime.Now.AddDays(-1));
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            IsAppOnForeground = false;
        }

        /// <summary>
        /// Android returns right after setting the foreground flag. Other platforms handle a
        /// pending survey id first, then an announcement id, each after a 200 ms delay. With
        /// neither pending, they sync with the server and reload progress values.
        /// </summary>
        protected override async void OnResume()
        {
            IsAppOnForeground = true;

            if (Device.RuntimePlatform == Device.Android)
            {
                return;
            }

            if (IsHandlingNotification)
            {
                await Task.Delay(200);
                OpenSurveyPage();
            }
            else if(IsHandlingPushNotification)
            {
                await Task.Delay(200);
                OpenAnnouncementPage();
            }
            else
            {
                await SurveyViewModel.LocalDataManager.SyncWithServer(true);
                SurveyViewModel.LoadProgressValues();
            }

            // Raised on every non-Android resume so bindings re-read the new announcement count.
            AnnoncementViewModel.RaisePropertyChanged("NewAnonncementsCount");
        }

        /// <summary>
        /// Evaluated from settings on every access, so clearing the key takes effect immediately.
        /// </summary>
        public static bool IsHandlingNotification => !string.IsNullOrEmpty(Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty));

        public static bool IsHandlingPushNotification => !string.IsNullOrEmpty(Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Constants.AnnounID_From_RemoteNOTOIFICATION, string.Empty));

        /// <summary>
        /// Looks up the first stored notification with this identifier and passes the result to the
        /// scheduler's Remove.
        /// </summary>
        public static void CancelAllPending(string identifier)
        {
            var notification = SurveyViewModel.LocalDataManager.Notifications.FirstOrDefault(n => n.Identifier == identifier);
            ServiceLocator.Current.GetInstance<ILocalNotificationScheduler>().Remove(notification);

        }

        /// <summary>
        /// Maps the user's language to a locale code; only En and Es are handled, and any other
        /// value leaves the current locale unchanged.
        /// </summary>
        public static void SetLanguage()
        {
            var localeest = ServiceLocator.Current.GetInstance<ILocaleSetter>();
            if (LoginVM.CurrentUser.SelectedLanguage == LangEnum.En)
            {
                localeest.SetLocale("en");
            }
            else if (LoginVM.CurrentUser.SelectedLanguage == LangEnum.Es)
            {
                localeest.SetLocale("es");
            }
        }
    }


}
