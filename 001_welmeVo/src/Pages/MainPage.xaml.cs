using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using welmeVo.Pages.Views.Popups;
using welmeVo.Resources;
using welmeVo.Utils.Exceptions.SessionRecordService;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages
{
    /// <summary>
    /// The hub: surveys, questionnaires, progress, announcements (with the unread count) and
    /// About; session recording when the study has it. The first appearance syncs with the server
    /// and starts what LoginVM.MainPageOnLoaded starts.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        bool isLoaded;

        /// <summary>
        /// Set when a tapped reminder could not be handled any more; the page then shows the
        /// expired-survey popup when it appears.
        /// </summary>
        public bool DisplayNotificationError { get; set; }

        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = VMLocator.SurveyViewModel;
            lblNewAnnouncements.BindingContext = VMLocator.AnnoncementViewModel;
        }

        public void ShowSurveyExpirationPopup()
        {
            Navigation.PushPopupAsync(new SurveyExpiredPopup());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (DisplayNotificationError)
            {
                DisplayNotificationError = false;
                ShowSurveyExpirationPopup();
            }

            if (!isLoaded)
            {
                isLoaded = true;

                await VMLocator.SurveyViewModel.LocalDataManager.SyncWithServer(true);
                // The points of a questionnaire differ from a survey's, so the stored surveys are
                // read before the progress is counted.
                await VMLocator.SurveyViewModel.LocalDataManager.LoadLocalSurveys();
                VMLocator.SurveyViewModel.LoadProgressValues();

                VMLocator.LoginVM.MainPageOnLoaded?.Invoke();

                // Asks for the location consent when the study (setup data of the sync above)
                // tracks location.
                ServiceLocator.Current.GetInstance<ILocationTrackingService>().Init(Navigation);
            }

            VMLocator.AnnoncementViewModel.RaisePropertyChanged(nameof(AnnouncementViewModel.NewAnonncementsCount));

            sessionLayout.IsVisible = CrossSettings.Current.GetValueOrDefault("HasSessionRecording", false);
            if (sessionLayout.IsVisible)
            {
                lblSession.Text = await SessionRecordService.IsRecording ? "\u25CF" : string.Empty;
            }
        }

        ISessionRecordService SessionRecordService => ServiceLocator.Current.GetInstance<ISessionRecordService>();

        Task Open(Func<Page> create) => VMLocator.SurveyViewModel.RapidTapPreventor(() => Navigation.PushAsync(create()));

        async void btnSurveys_Clicked(object s, EventArgs e) => await Open(() => new SurveysListPage());

        async void btnQuestionnaires_Clicked(object s, EventArgs e) => await Open(() => new QuestionnaiersPage());

        async void btnProgress_Clicked(object s, EventArgs e) => await Open(() => new UserProgressPage());

        async void btnAnnouncements_Clicked(object s, EventArgs e) => await Open(() => new AnnouncementsPage());

        async void btnAbout_Clicked(object s, EventArgs e) => await Open(() => new AboutPage());

        async void btnStartSession_Clicked(object s, EventArgs e)
        {
            var name = txtSessionName.Text;
            if (await RunSession(() => SessionRecordService.StartSession(name)))
                lblSession.Text = "\u25CF " + name;
        }

        async void btnStopSession_Clicked(object s, EventArgs e)
        {
            if (await RunSession(() => SessionRecordService.StopSession()))
                lblSession.Text = string.Empty;
        }

        /// <summary>
        /// The service's own messages (no name, already started, not started) are shown as alerts.
        /// </summary>
        async Task<bool> RunSession(Func<Task> action)
        {
            try
            {
                await action();
                return true;
            }
            catch (SessionException ex)
            {
                await DisplayAlert("welmeVo", ex.Message, AppResources.Ok);
                return false;
            }
        }
    }
}
