namespace welmeVo.Pages.TutorialPages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using welmeVo.ViewModel;
    using welmeVo.Models.Enums;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page3 : ContentPage
    {
        /// <summary>
        /// Tutorial screen whose full-screen image follows the current user's language.
        /// </summary>
        public Page3()
        {
            InitializeComponent();

            // Sets the Navigation Bar Is Hidden
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public string ImageName => VMLocator.LoginVM.CurrentUser.SelectedLanguage == LangEnum.Es ? "screen03es.png" : "screen03.png";
    }
}
