/*
 * Builds a screen bound to the login view model that lists each accepted term as a row with a
 * check image and label, and shows the app version, build number, server name and pack name. On
 * its first successful appearance it syncs local data with the server and reloads progress values.
 * The last-sync label and the load indicator are bound to the survey view model instead. Buttons
 * close the page, push a slider or video tutorial depending on whether the current user has a
 * video URL, or reload notifications. A tap on the debug menu shows stored boot settings.
 */
using CommonServiceLocator;
using welmeVo.Models;
using welmeVo.Pages.TutorialPages;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.Resources;
using welmeVo.Utils.Exceptions;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage, IBaseContentPage
    {
        /// <summary>
        /// The four navigation properties raise a change notification only when the value really
        /// changes, so bound header controls are not refreshed for equal assignments.
        /// </summary>
        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                if (object.Equals(backCommand, value))
                    return;

                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        public ICommand ForwardCommand
        {
            get { return forwardCommand; }
            set
            {
                if (object.Equals(forwardCommand, value))
                    return;

                forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        public bool HasForwardButton
        {
            get { return hasForwardButton; }
            set
            {
                if (hasForwardButton == value)
                    return;

                hasForwardButton = value;
                OnPropertyChanged("HasForwardButton");
            }
        }
        public bool HasBackButton
        {
            get { return hasBackButton; }
            set
            {
                if (hasBackButton == value)
                    return;

                hasBackButton = value;
                OnPropertyChanged("HasBackButton");
            }
        }

        private ICommand backCommand;
        private ICommand forwardCommand;
        /// <summary>
        /// By default the back button is shown and the forward button is hidden; the constructor
        /// sets only BackCommand, so ForwardCommand stays null.
        /// </summary>
        private bool hasForwardButton = false;
        private bool hasBackButton = true;


        private bool isSynced = false;

        public AboutPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The page binds to the login view model, but lblUpdate and loadIndicator get their
            // own binding context below, which takes precedence for those controls.
            BindingContext = VMLocator.LoginVM;

            Title = AppResources.AboutTerms;

            BackCommand = new Command(() => Navigation.PopAsync());

            // i is the grid row for the current term: each term appends one auto-height row, puts
            // the check image in column 0 by default and the label in column 1, so two terms fill
            // rows 0 and 1.
            int i = 0;
            foreach(var terms in VMLocator.LoginVM.TermsAbout.AcceptTerms)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Image image = new Image { Source = "disabledCheck.png", WidthRequest = 15, HeightRequest = 15, VerticalOptions = LayoutOptions.Start };
                Grid.SetRow(image, i);
                Label label = new Label { Text = terms, TextColor = (Color)Application.Current.Resources["HeaderColor"] };
                Grid.SetRow(label, i);
                Grid.SetColumn(label, 1);
                i++;
                grid.Children.Add(image);
                grid.Children.Add(label);
            }

            //Build Info Version
            var versionString = ServiceLocator.Current.GetInstance<IAppInfo>().GetVersion();
            var buildNumberString = ServiceLocator.Current.GetInstance<IAppInfo>().GetBuildNumber();

            // The text is the localized label, a space, the version, then the build number in
            // parentheses.
            lblVersion.Text = AppResources.AppVersion + " " + versionString + " (" + buildNumberString + ")";

            lblUpdate.BindingContext = VMLocator.SurveyViewModel;
            // The binding path is resolved against the survey view model, reading
            // LastSyncLocalDate through its LocalDataManager.
            lblUpdate.SetBinding(Label.TextProperty, new Binding("LocalDataManager.LastSyncLocalDate"));
            loadIndicator.BindingContext = VMLocator.SurveyViewModel;

            lblServer.Text = "Server:\n " + Constants.ServerName;
            // Requires a logged-in current user with a pack; otherwise this dereference throws
            // during construction.
            lblPack.Text = AppResources.Packs + ":\n " + VMLocator.LoginVM.CurrentUser.Pack.Name;

            // The video button appears only when a video URL exists; its handler still checks the
            // URL again.
            btnVideoTutorial.IsVisible = !String.IsNullOrEmpty(VMLocator.LoginVM.CurrentUser.VideoUrl);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The sync runs only on the first appearance of this page instance, so coming back
            // from a tutorial page does not sync again. The flag is set only after the sync
            // finishes, so if it throws, the error is reported and the next appearance tries again.
            if (!isSynced)
            {
                try
                {
                    await VMLocator.SurveyViewModel.LocalDataManager.SyncWithServer(true);
                    // Progress values are reloaded only after the sync completes, so they are
                    // skipped when the sync throws.
                    VMLocator.SurveyViewModel.LoadProgressValues();
                    isSynced = true;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(new Exception("Error Syncing on About page", ex));
                }
            }
        }

        public async void btnClose_Clicked(object s, EventArgs e)
        {
            await Navigation.PopAsync();
            // The binding context is cleared only after the pop has finished.
            BindingContext = null;
        }

        private void btnTutorial_Clicked(object sender, EventArgs e)
        {
            // With no video URL the slider tutorial is shown; otherwise the video page opens with
            // its second argument false, unlike the video button, which passes true.
            if (string.IsNullOrEmpty(VMLocator.LoginVM.CurrentUser.VideoUrl))
            {
                Navigation.PushAsync(new SliderPage(true));
            }
            else
            {
                Navigation.PushAsync(new VideoPage(true, false));
            }
        }

        private void btnVideo_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(VMLocator.LoginVM.CurrentUser.VideoUrl))
            {
                Navigation.PushAsync(new VideoPage(true, true));
            }
        }

        private async void btnReloadNotifications_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A NotificationReloadException shows its friendly message without being reported;
                // any other exception is reported to crash tracking before a generic alert. The
                // specific catch must come first, because C# rejects a catch block that an
                // earlier, more general one already covers.
                await VMLocator.SurveyViewModel.LocalDataManager.ReloadNotifications(true);
                await DisplayAlert("Success", "Notifications Reloaded", "OK");
            }
            catch (NotificationReloadException nre)
            {
                await DisplayAlert("Error", nre.FriendlyMessage, "OK");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(new Exception("Error Reloading Notifications", ex));
                await DisplayAlert("Fatal Error", "Your crash has been reported", "OK");
            }
        }

        private void DebugMenu_Tapped(object sender, EventArgs e)
        {
            // Each setting falls back to "NotFound", so missing keys show that text instead of
            // failing. The alert lists the values in a different order than they are read here.
            string bootOnReceived = CrossSettings.Current.GetValueOrDefault("BootOnReceived", "NotFound");
            string bootOnComplete = CrossSettings.Current.GetValueOrDefault("BootOnAction", "NotFound");
            string bootOnNotStarted = CrossSettings.Current.GetValueOrDefault("BootOnNotificationsStarted", "NotFound");
            string bootOnServStarted = CrossSettings.Current.GetValueOrDefault("BootOnServiceStarted", "NotFound");
            string bootOnServCompleted = CrossSettings.Current.GetValueOrDefault("BootOnServiceCompleted", "NotFound");
            string bootOnNotCompleted = CrossSettings.Current.GetValueOrDefault("BootOnNotificationsCompleted", "NotFound");
            DisplayAlert("Debug", "BootOnReceived: " + bootOnReceived + 
                " \nBootOnAction: " + bootOnComplete +
                " \nBootOnServiceStarted: " + bootOnServStarted + 
                " \nBootOnServiceCompleted: " + bootOnServCompleted +
                " \nBootOnNotificationsStarted: " + bootOnNotStarted +
                " \nBootOnNotificationsCompleted: " + bootOnNotCompleted +
                " \n", "OK");
        }
    }
}
