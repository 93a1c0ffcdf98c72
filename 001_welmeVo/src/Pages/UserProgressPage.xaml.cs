/*
 * Displays the survey's progress in the `progress` control, whose values come from the survey view
 * model, and uses a three-way segment control to switch between points, an overall percentage and
 * a puzzle image. The constructor sets the indicator's maximum from the study settings and wires
 * `BackCommand` to pop this page. Each time the page appears, unless both points and overall
 * progress are zero, it plays a sound and compares the view model's achievement count with a
 * counter kept in app settings. That comparison decides whether the achievement box is shown.
 * `Segment_ValueChanged` tracks the handled segment in `lastSelected` and calls one of three Show
 * methods, which animate colours and opacities or set the end values directly if the animation
 * calls throw.
 */
using System;
using System.Windows.Input;
using CommonServiceLocator;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.Resources;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using Plugin.Settings;
using Xamarin.Forms;

namespace welmeVo.Pages
{
    public partial class UserProgressPage : ContentPage, IBaseContentPage
	{
        /// <summary>
        /// Each of the four properties raises `OnPropertyChanged` only when the new value differs,
        /// so assigning the same command or flag again notifies nobody.
        /// </summary>
        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                if (Equals(backCommand, value)) { return; }
                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        public ICommand ForwardCommand
        {
            get { return forwardCommand; }
            set
            {
                if (Equals(forwardCommand, value)) { return; }
                forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        /// <summary>
        /// `hasForwardButton` starts false and `hasBackButton` starts true through the field
        /// initializers, and nothing in this class assigns either property afterwards.
        /// </summary>
        public bool HasForwardButton
        {
            get { return hasForwardButton; }
            set
            {
                if (hasForwardButton == value) return;
                hasForwardButton = value;
                OnPropertyChanged("HasForwardButton");
            }
        }

        public bool HasBackButton
        {
            get { return hasBackButton; }
            set
            {
                if (hasBackButton == value) return;
                hasBackButton = value;
                OnPropertyChanged("HasBackButton");
            }
        }
        ICommand backCommand;
        ICommand forwardCommand;
        bool hasForwardButton;
        bool hasBackButton = true;
        /// <summary>
        /// Starts at 0, so a change event reporting segment 0 before any other segment was picked
        /// is ignored.
        /// </summary>
        int lastSelected;

        public UserProgressPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = VMLocator.SurveyViewModel;


            // This matches the maximum the points segment restores, so the page opens in points
            // mode.
            progress.Maximum = VMLocator.SurveyViewModel.LocalDataManager.StudySettings.OverallPoints;
            // On Android both width and height are requested as 230.
            if (Device.RuntimePlatform == "Android")
                progress.HeightRequest = progress.WidthRequest = 230;



            Title = AppResources.Progress;

            // Pops this page; the task returned by `PopAsync` is not awaited.
            BackCommand = new Command(() =>
            {
                Navigation.PopAsync();
            });
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With no points and no overall progress, no sound plays and the achievement check is
            // skipped.
            if (VMLocator.SurveyViewModel.PointsProgress == 0 && VMLocator.SurveyViewModel.SurveyOverallProgress == 0)
                return;

            ServiceLocator.Current.GetInstance<ISoundProvider>().PlaySoundAsync("WindupTada.wav");
            CalculateAchivementsProgress();
        }

        /// <summary>
        /// Because this is `async void` and called without awaiting, `OnAppearing` returns before
        /// the one-second delay ends. The settings key joins the start and end dates, each in
        /// `dd_MM_yyyy` form, with a fixed suffix, so each study period keeps its own stored
        /// counter.
        /// </summary>
        async void CalculateAchivementsProgress()
        {
            var settings = VMLocator.SurveyViewModel.LocalDataManager.StudySettings;
            var key = settings.StartDate.ToString("dd_MM_yyyy") + "_" + settings.EndDate.ToString("dd_MM_yyyy") + "puzzlePoints";
            var counterValue = CrossSettings.Current.GetValueOrDefault(key, 0);
            // The box shows only for a count of at most 10 that exceeds the stored value, which
            // defaults to 0. For example, stored 3 and count 4 stores 4 and shows the box, the
            // next appearance with count 4 does nothing, and count 11 never shows it.
            if (VMLocator.SurveyViewModel.AchivementsCount <= 10 && VMLocator.SurveyViewModel.AchivementsCount > counterValue)
            {
                await System.Threading.Tasks.Task.Delay(1000);
                // The new count is saved before the box is shown, so the box appears once per
                // increase.
                CrossSettings.Current.AddOrUpdateValue(key, VMLocator.SurveyViewModel.AchivementsCount);
                achivementBoxView.Show();
            }
        }

        public void Segment_ValueChanged(object o, EventArgs e)
        {
            if (SegControl.SelectedSegment == lastSelected)
                return; //this is for inner page nav, client only should receive one change


            switch (SegControl.SelectedSegment)
            {
                case 0: //points

                    // Re-selecting points while the label already shows the points text leaves the
                    // indicator untouched.
                    if (progress.LabelText != AppResources.PointsCollected)
                    {
                        // The puzzle image is hidden at once rather than faded.
                        imgPuzzle.Opacity = 0;

                        ShowPointsPage();
                        progress.UnitString = "pt.";
                        progress.LabelText = AppResources.PointsCollected;
                        progress.Maximum = VMLocator.SurveyViewModel.LocalDataManager.StudySettings.OverallPoints;
                        progress.IndicatorValue = VMLocator.SurveyViewModel.PointsProgress;
                    }
                    break;

                case 1:

                    if (progress.LabelText != AppResources.OverallProgress)
                    {
                        ShowOveralPage();
                        progress.UnitString = "%";
                        progress.LabelText = AppResources.OverallProgress;
                        // While the percentage is shown the maximum is 0; choosing points again
                        // restores `OverallPoints`.
                        progress.Maximum = 0;
                        progress.IndicatorValue = VMLocator.SurveyViewModel.SurveyOverallProgress;
                    }
                    break;

                // Unlike the other cases, this has no label guard, so it always runs
                // `ShowPuzzlePage` and clears the label.
                case 2: //puzzle
                    ShowPuzzlePage();
                    progress.LabelText = "";
                    break;
            }

            // Recorded after handling, so the next event can be compared against it.
            lastSelected = SegControl.SelectedSegment;
        }

        /// <summary>
        /// Fades the background image and puzzle background out, and animates the page colour from
        /// AquaBlue to DarkYellow and the progress colour from PinkColor to AquaBlueDark over 300
        /// ms. The catch sets those end values directly.
        /// </summary>
        void ShowPointsPage()
        {
            try
            {
                bgImg2.FadeTo(0, 300);
                puzzleBackground.FadeTo(0, 300);
                this.ColorTo((Color)Application.Current.Resources["AquaBlue"], (Color)Application.Current.Resources["DarkYellow"], v => this.BackgroundColor = v, 300);
                progress.ColorTo((Color)Application.Current.Resources["PinkColor"], (Color)Application.Current.Resources["AquaBlueDark"], v => progress.ProgressColor = v, 300);
            }
            catch
            {
                bgImg2.Opacity = 0;
                puzzleBackground.Opacity = 0;
                this.BackgroundColor = (Color)Application.Current.Resources["DarkYellow"];
                progress.ProgressColor = (Color)Application.Current.Resources["AquaBlueDark"];
            }
            // Set outside the try, so both the animated and fallback paths get these colours.
            SegControl.SelectedColor = (Color)Application.Current.Resources["LightYellow"];
            progress.PointsTextColor = progress.TextColor = (Color)Application.Current.Resources["AquaBlueDark"];
        }

        void ShowOveralPage()
        {
            try
            {
                // A visible puzzle image means the user came from the puzzle view, so colours snap
                // to their overall values and only the puzzle layers fade. Otherwise the colours
                // animate back from the points colours.
                if (imgPuzzle.Opacity > 0)
                {
                    bgImg2.Opacity = 1.0;
                    this.BackgroundColor = (Color)Application.Current.Resources["AquaBlue"];
                    progress.ProgressColor = (Color)Application.Current.Resources["PinkColor"];

                    imgPuzzle.FadeTo(0.0, 300);
                    puzzleBackground.FadeTo(0, 300);
                }
                else
                {
                    bgImg2.FadeTo(1.0, 300);
                    this.ColorTo((Color)Application.Current.Resources["DarkYellow"], (Color)Application.Current.Resources["AquaBlue"], v => this.BackgroundColor = v, 300);
                    progress.ColorTo((Color)Application.Current.Resources["AquaBlueDark"], (Color)Application.Current.Resources["PinkColor"], v => progress.ProgressColor = v, 300);
                }

            }
            catch
            {
                bgImg2.Opacity = 1.0;
                this.BackgroundColor = (Color)Application.Current.Resources["AquaBlue"];
                progress.ProgressColor = (Color)Application.Current.Resources["PinkColor"];
                imgPuzzle.Opacity = 0;
                puzzleBackground.Opacity = 0;
            }
            // Applied after either branch or the fallback.
            SegControl.SelectedColor = (Color)Application.Current.Resources["LightBlue"];
            progress.TextColor = (Color)Application.Current.Resources["PinkColor"];
            progress.PointsTextColor = Color.White;
        }

        void ShowPuzzlePage()
        {
            try
            {
                SegControl.SelectedColor = (Color)Application.Current.Resources["LightBlue"];

                // If the current source is a file source already pointing at the view model's
                // puzzle image, the image is only faded in, not reassigned.
                if (imgPuzzle.Source != null)
                {
                    if (imgPuzzle.Source is FileImageSource && ((FileImageSource)imgPuzzle.Source).File == VMLocator.SurveyViewModel.PuzzleImage)
                    {
                        imgPuzzle.FadeTo(1.0, 300);
                        puzzleBackground.FadeTo(1.0, 300);
                        progress.LabelText = "";
                        return;
                    }
                }

                imgPuzzle.Source = VMLocator.SurveyViewModel.PuzzleImage;
                imgPuzzle.FadeTo(1.0, 300);
                puzzleBackground.FadeTo(1.0, 300);

            }
            catch
            {
                // Fallback shows both puzzle layers fully without animation.
                imgPuzzle.Opacity = 1;
                puzzleBackground.Opacity = 1.0;
            }
        }
    }
}
