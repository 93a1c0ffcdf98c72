/*
 * Login screen bound to the shared login view model from VMLocator, whose SignIn runs on the
 * button tap. On its first appearance, the page loads groups when no user is current.
 */
using System;
using welmeVo.Utils;
using welmeVo.ViewModel;
using Xamarin.Forms;



namespace welmeVo.Pages
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = VMLocator.LoginVM;
        }

        public async void btnSignIn_Clicked(object s, EventArgs e)
        {
            await VMLocator.LoginVM.SignIn();
        }


        /// <summary>
        /// Set on the first run of the callback, so later appearances skip the group load.
        /// </summary>
        bool isLoaded;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await VMLocator.LoginVM.RapidTapPreventor(async () =>
            {
                if (isLoaded)
                    return;
    
                isLoaded = true;

                // With a user already set, groups are not loaded.
                if (VMLocator.LoginVM.CurrentUser == null)
                {
                    await VMLocator.LoginVM.InitGroups();
                }
            });

        }
    }
}
