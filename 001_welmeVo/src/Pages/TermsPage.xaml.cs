/*
 * Builds a terms screen with one grid row per term from the login view model: a tagged button
 * spanning both columns, with a check image and a label on top of it. Tapping a row's button flips
 * its Tag, swaps that row's image, and enables the agree button only when every row is checked.
 * The first time the page appears, it runs the OnLoginSuccess callback once. Agreeing saves the
 * user and pushes a tutorial page.
 */
using welmeVo.Controls;
using FFImageLoading.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsPage : ContentPage
    {
		Func<Task> arf;
		/// <summary>
		/// OnAppearing fires again when pages pushed from here are popped, so this flag limits the
		/// callback to the first appearance.
		/// </summary>
		bool isLoaded;
		public Func<Task> OnLoginSuccess
		{
			set
			{
				// Assigning the same delegate again returns early, so no change notification is
				// raised.
				if (Equals(arf, value)) return;
				arf = value;
				OnPropertyChanged(nameof(OnLoginSuccess));
			}
			get => arf;
		}


		public TermsPage()
        {
            InitializeComponent();
			BindingContext = ViewModel.VMLocator.LoginVM;
			NavigationPage.SetHasNavigationBar(this, false);

			// Term rows start at grid row 1, so the third term goes in row 3.
			int counter = 1;
			foreach (string term in ViewModel.VMLocator.LoginVM.TermsAbout.AcceptTerms)
			{
				// Start layout new row
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				TaggedButton btn = new TaggedButton ();
				btn.Clicked += btn_Clicked;
				Grid.SetRow(btn, counter);
				Grid.SetColumnSpan(btn, 2);

				Image check = new Image();
				check.Source = "uncheckedState.png";
                // Taps pass through the image and label to the button underneath, so the whole row
                // works as the toggle.
                check.InputTransparent = true;
				check.WidthRequest = 30;
				check.HeightRequest = 30;
				check.VerticalOptions = LayoutOptions.Start;
				Grid.SetRow(check, counter);

				Label label = new Label();
				label.Text = term;
				label.InputTransparent = true;
				label.TextColor = (Color)Application.Current.Resources["AppFontColor"];
				label.FontFamily = "Prociono";
				Grid.SetRow(label, counter);
				Grid.SetColumn(label, 1);
				// Move onto next row
				counter++;

				grid.Children.Add(btn);
				grid.Children.Add(check);
				grid.Children.Add(label);
			}

		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (!isLoaded)
			{
				isLoaded = true;
				if (OnLoginSuccess != null)
					await OnLoginSuccess();
			}
		}

		void btnCancel_Clicked(object s, EventArgs e)
		{
			Navigation.PopAsync();
		}


		void btn_Clicked(object s, EventArgs e)
		{
			//Get Button Clicked
			TaggedButton btn = s as TaggedButton;

			// A null Tag counts as unchecked, so the first tap sets it to true.
			bool isChecked = (btn.Tag != null && (bool)btn.Tag);
			isChecked = !isChecked;

			//Set state in Tag property
			btn.Tag = isChecked;

			//Get Row # from button
			int row = Grid.GetRow(btn);

			//Find corresponding image in grid that is in the 
			//same row
			Image img = grid.Children
				.OfType<Image>()
				.First(i => Grid.GetRow(i) == row);


			// The image is the first one found in the button's row.
			if (isChecked)
				img.Source = "checkMark.png";
			else
				img.Source = "uncheckedState.png";

			//Find Out if All button states are set
			btnAgree.IsEnabled = grid.Children
				.OfType<TaggedButton>()
				.All(tg => tg.Tag != null && (bool)tg.Tag);
		}

		async void btnAgree_Clicked(object s, EventArgs e)
		{
			await ViewModel.VMLocator.LoginVM.RapidTapPreventor(async () =>
			{
				ViewModel.VMLocator.LoginVM.SaveUser();

				// A null or empty VideoUrl leads to the first-start slider page, and any other
				// value leads to the video page.
				if (string.IsNullOrEmpty(ViewModel.VMLocator.LoginVM.CurrentUser.VideoUrl))
					await Navigation.PushAsync(new TutorialPages.SliderPage(isFirstStart: true));
				else
					await Navigation.PushAsync(new TutorialPages.VideoPage(true, false));
			});

		}

	}

}
