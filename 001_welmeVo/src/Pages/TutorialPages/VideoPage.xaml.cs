using System;
using welmeVo.Resources;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using MediaManager;
using MediaManager.Player;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.TutorialPages
{
    /// <summary>
    /// Showing first start video tutorial page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPage : ContentPage
    {
        readonly bool isFirstStart;
        readonly bool closeAfterCompleted;

        bool isClosed;

        /// <summary>
        /// Inits new instance of the video page
        /// </summary>
        /// <param name="isFirstStart">Whether page is first shown of tutorial</param>
        /// <param name="closeAfterCompleted">Whether page should auto-close when completed playing</param>
        public VideoPage(bool isFirstStart = true, bool closeAfterCompleted = false)
        {
            InitializeComponent();

            // Shows the loading overlay until the player reports Playing or Failed.
            VMLocator.LoginVM.IsBusy = true;

            BindingContext = VMLocator.LoginVM;
            this.isFirstStart = isFirstStart;
            this.closeAfterCompleted = closeAfterCompleted;

            NavigationPage.SetHasNavigationBar(this, false);

            CrossMediaManager.Current.Notification.Enabled = false;

            CrossMediaManager.Current.MediaItemFinished += Current_MediaItemFinished;
            CrossMediaManager.Current.StateChanged += Current_StateChanged;

            CrossMediaManager.Current.Speed = 1f;
        }

        void Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
        {
            if (e.State == MediaPlayerState.Playing)
            {
                VMLocator.LoginVM.IsBusy = false;

                // A closed page has detached its handlers; should a Playing state still reach it,
                // playback is stopped and the handlers are detached.
                if (isClosed)
                {
                    CrossMediaManager.Current.Stop();

                    CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;
                    CrossMediaManager.Current.StateChanged -= Current_StateChanged;
                }
            }

            if (e.State == MediaPlayerState.Loading)
            {
                VMLocator.LoginVM.LoadingText = "Loading...";
            }

            if (e.State == MediaPlayerState.Buffering)
            {
                VMLocator.LoginVM.LoadingText = "Buffering...";
            }

            // Hides the overlay so the alert is not covered; the page stays open until the user
            // closes it.
            if (e.State == MediaPlayerState.Failed)
            {
                VMLocator.LoginVM.IsBusy = false;
                DisplayAlert("Error", "Failed to download video tutorial.", "Close");
                return;
            }
        }

        void Current_MediaItemFinished(object sender, MediaManager.Media.MediaItemEventArgs e)
        {
            // Detach first so this page gets no further media events after it navigates away.
            CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;
            CrossMediaManager.Current.StateChanged -= Current_StateChanged;

            ExitPage();
            // Resets the overlay text on the shared view model for the next page that shows it.
            VMLocator.LoginVM.LoadingText = "Loading...";
        }

        void ExitPage()
        {
            // Pops back when shown from elsewhere, otherwise continues to the tutorial slides.
            if (closeAfterCompleted)
            {
                Navigation.PopAsync();
            }
            else
            {
                Navigation.PushAsync(new SliderPage(isFirstStart));    
            }
        }

        void btnClose_Clicked(object sender, EventArgs e)
        {
            // Handlers are detached in every state: Stop also ends a video still loading, and
            // after a failure no Playing state comes that would detach them.
            CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;
            CrossMediaManager.Current.StateChanged -= Current_StateChanged;

            isClosed = true;

            CrossMediaManager.Current.Stop();
            ExitPage();

            // A close before Playing would otherwise leave the shared overlay on.
            VMLocator.LoginVM.IsBusy = false;
            VMLocator.LoginVM.LoadingText = "Loading...";
        }
    }
}
