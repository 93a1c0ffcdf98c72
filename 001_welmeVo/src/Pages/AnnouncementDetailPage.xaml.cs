/*
 * Shows one announcement's HTML content in a web view on a page whose back command pops the
 * navigation stack. On first appearance it reads an announcement id left in settings by a remote
 * notification, clears it, syncs local data and selects the matching announcement. It then renders
 * whichever announcement the announcement view model has selected, sets the page title and marks
 * it read. Tapped links other than file URLs are handed to the system launcher.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.ViewModel;
using Plugin.Settings;
using Microsoft.AppCenter.Crashes;

namespace welmeVo.Pages
{
	public partial class AnnouncementDetailPage : ContentPage, IBaseContentPage
	{
		ICommand backCommand, forwardCommand;
		/// <summary>
		/// Setters for the command and button properties raise a change notification only when the
		/// value actually changes.
		/// </summary>
		public ICommand BackCommand

		{
			get { return backCommand; }
			set
			{
				if (Equals(backCommand, value))
					return;

				backCommand = value;
				OnPropertyChanged(nameof(BackCommand));
			}
		}



		public ICommand ForwardCommand
		{
			get { return forwardCommand; }
			set
			{
				if (Equals(forwardCommand, value))
					return;

				forwardCommand = value;
				OnPropertyChanged(nameof(ForwardCommand));
			}
		}

		bool hasForwardButton;

		public bool HasForwardButton
		{
			get
			{
				return hasForwardButton;
			}
			set
			{
				if (hasForwardButton == value)
				{
					return;
				}
				hasForwardButton = value;
				OnPropertyChanged("HasForwardButton");
			}
		}

		/// <summary>
		/// The back button is shown by default; the forward button is hidden.
		/// </summary>
		bool hasBackButton = true;

		public bool HasBackButton
		{
			get
			{
				return hasBackButton;
			}
			set
			{
				if (hasBackButton == value)
				{
					return;
				}
				hasBackButton = value;
				OnPropertyChanged("HasBackButton");
			}
		}

		/// <summary>
		/// Limits the OnAppearing work to the first appearance, so coming back to this page does
		/// not resync or reload the content.
		/// </summary>
		bool isLoaded;

		public AnnouncementDetailPage()
		{
			InitializeComponent();
			BindingContext = VMLocator.AnnoncementViewModel;
			NavigationPage.SetHasNavigationBar(this, false);

			// The indicator binds to the survey view model, whose data manager does the sync
			// below.
			loadIndicator.BindingContext = VMLocator.SurveyViewModel;
			BackCommand = new Command(() =>
			{
				Navigation.PopAsync();
			});
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (!isLoaded)
			{
				// Set before the await, so an OnAppearing that runs during the sync skips all of
				// this.
				isLoaded = true;

				var annouId = CrossSettings.Current.GetValueOrDefault(Constants.AnnounID_From_RemoteNOTOIFICATION, string.Empty);
				if (!string.IsNullOrEmpty(annouId))
				{
					// Cleared before syncing, so the same notification is not handled again even
					// if the sync throws.
					CrossSettings.Current.AddOrUpdateValue(Constants.AnnounID_From_RemoteNOTOIFICATION, string.Empty);

					// The pushed announcement may not be stored locally yet, so the sync must
					// finish before it is looked up; if it fails, the stored ones are searched.
					try
					{
						await VMLocator.SurveyViewModel.LocalDataManager.SyncWithServer(true);
					}
					catch (Exception ex)
					{
						Crashes.TrackError(new Exception("Error Syncing for a pushed announcement", ex));
					}

					// A value that is not a number gives 0, which names no announcement; the setting
					// is already cleared by then.
					int.TryParse(annouId, out var id);

					var currentAnnou = VMLocator.SurveyViewModel.LocalDataManager.Announcements.FirstOrDefault(a => a.ID == id);

					if (currentAnnou != null)
					{
						VMLocator.AnnoncementViewModel.SelectedItem = currentAnnou;
					}
				}

				// With no notification id and no prior selection, the web view stays empty and the
				// title becomes null.
				if (VMLocator.AnnoncementViewModel.SelectedItem != null)
				{
					LoadWebView(VMLocator.AnnoncementViewModel.SelectedItem);
				}

				Title = VMLocator.AnnoncementViewModel.SelectedItem?.Title;
			}
		}

		void LoadWebView(AnnouncementModel announcementModel)
		{

			string fontFamilyHtml = "@font-face { font-family: Bariol; src: url('Bariol.otf')}";
			int fontSize = 17;
			// Text is 17px on phones and 22px on tablets.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				fontSize = 22;
			}
			if (Device.RuntimePlatform == Device.Android)
			{
				fontFamilyHtml = "@font-face { font-family: Bariol; src: url('file:///android_asset/Bariol.otf')}";
			}

			// Doubled braces put literal CSS braces into the interpolated string; the content is
			// inserted as raw HTML.
			string htmlString = $@"<html>
                              <head>                                     
                                     <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'>
                                     <style type='text/css'>
                                        {fontFamilyHtml}
                                        body {{color:#133E44; font-family: Bariol; font-size: {fontSize}px; text-align: justify;}}
                                     </style>
                              </head>
                              <body>
                                    {announcementModel.Content}
                              </body>
                        </html>";

			webView.Source = new HtmlWebViewSource()
			{
				Html = htmlString
			};

			// The announcement counts as read once its HTML is assigned.
			VMLocator.AnnoncementViewModel.RemoveUnreadAnnouncementId(announcementModel.ID);
		}

		private void webView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// File URLs stay in the web view; any other navigation opens externally and is
			// cancelled here.
			if (e.Url.StartsWith("file://"))
			{
				return;
			}

			Launcher.OpenAsync(new Uri(e.Url));

			e.Cancel = true;
		}
	}
}
