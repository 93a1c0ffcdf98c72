/*
 * Tutorial page 5 hides its navigation bar when it is built and exposes an image file name chosen
 * by the current user's language.
 */
namespace welmeVo.Pages.TutorialPages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using welmeVo.ViewModel;
    using welmeVo.Models.Enums;
    using welmeVo.Models.JsonModels.Responses;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page5 : ContentPage
    {
        public Page5()
        {
            InitializeComponent();

            // Sets the Navigation Bar Is Hidden
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Only Spanish selects the es-suffixed image; every other language falls back to
        /// screen05.png.
        /// </summary>
        public string ImageName => VMLocator.LoginVM.CurrentUser.SelectedLanguage == LangEnum.Es ? "screen05es.png" : "screen05.png";

    }


}
