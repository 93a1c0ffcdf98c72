/*
 * Tutorial page 6 hides its navigation bar and exposes a language-dependent image name and a tap
 * command. Tapping runs OnTap inside the survey view model's RapidTapPreventor. On a first start
 * it opens a practice survey session with MainPage placed beneath it; otherwise it pops back.
 */
namespace welmeVo.Pages.TutorialPages
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Windows.Input;
    using welmeVo.ViewModel;
    using welmeVo.Models.Enums;
    using welmeVo.Models.JsonModels.Responses;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page6 : ContentPage
    {
        private ICommand tapCommand;

        public ICommand TapCommand
        {
            get => this.tapCommand;
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (object.Equals(this.tapCommand, value))
                    return;

                this.tapCommand = value;
                this.OnPropertyChanged(nameof(this.TapCommand));
            }
        }

        public Page6()
        {
            InitializeComponent();

            this.TapCommand = new Command(this.OnTap);

            // Sets the Navigation Bar Is Hidden
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public async void OnTap()
        {
            await VMLocator.SurveyViewModel.RapidTapPreventor(async () =>
            {
                // On first start the tutorial leads into a practice survey with ID 1 instead of
                // returning to a previous page.
                if (SliderPage.IsFirstStart)
                {
                    var nav = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
                    VMLocator.SurveyViewModel.IsPractice = true;
                    VMLocator.SurveyViewModel.SelectedSurvey = new SurveyDetailResModel() { ID = 1 };

                    var surveyPage = new SurveySessionPage();

                    // PUSH
                    await nav.Navigation.PushAsync(surveyPage);
                    VMLocator.LoginVM.RemoveAllPrevs();
                    // Inserting MainPage directly below the pushed survey page means popping the
                    // survey lands on MainPage.
                    nav.Navigation.InsertPageBefore(new MainPage(), surveyPage);
                }
                else
                {
                    // Pop
                    await this.Navigation.PopAsync();
                }
            });

        }

        /// <summary>
        /// Spanish picks screen06es.png; any other language uses screen06.png.
        /// </summary>
        public string ImageName => VMLocator.LoginVM.CurrentUser.SelectedLanguage == LangEnum.Es ? "screen06es.png" : "screen06.png";

    }

}
