using System.Runtime.CompilerServices;
using System.Windows.Input;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.Resources;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages
{
    /// <summary>
    /// The study's announcements; a tap selects one and opens it in AnnouncementDetailPage, which
    /// marks it read.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementsPage : ContentPage, IBaseContentPage
    {
        ICommand backCommand, forwardCommand;
        /// <summary>
        /// Only hasBackButton starts true, so the header shows back but no forward button.
        /// </summary>
        bool hasForwardButton, hasBackButton = true;

        public ICommand BackCommand { get => backCommand; set => Set(ref backCommand, value); }
        public ICommand ForwardCommand { get => forwardCommand; set => Set(ref forwardCommand, value); }
        public bool HasForwardButton { get => hasForwardButton; set => Set(ref hasForwardButton, value); }
        public bool HasBackButton { get => hasBackButton; set => Set(ref hasBackButton, value); }

        public AnnouncementsPage()
        {
            InitializeComponent();
            // The view model is shared, so the selection and list outlive this page.
            BindingContext = VMLocator.AnnoncementViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            Title = AppResources.Announcements;
            BackCommand = new Command(() => Navigation.PopAsync());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Announcements added or removed by a sync since the last visit show up.
            VMLocator.AnnoncementViewModel.RaisePropertyChanged(nameof(AnnouncementViewModel.Announcements));
        }

        private async void lv_ItemTapped(object s, ItemTappedEventArgs e)
        {
            await VMLocator.AnnoncementViewModel.RapidTapPreventor(async () =>
            {
                // A tapped item that is not an AnnouncementModel sets the selection to null.
                VMLocator.AnnoncementViewModel.SelectedItem = e.Item as AnnouncementModel;
                // The detail page takes no arguments and opens the shared selection, so
                // SelectedItem must be set before the push.
                await Navigation.PushAsync(new AnnouncementDetailPage());
            });
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles null on either side; an unchanged value raises no
            // PropertyChanged.
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
