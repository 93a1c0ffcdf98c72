/*
 * Displays the surveys of the shared survey view model and opens a survey session when one is
 * tapped. On construction the page binds to that view model, loads locally stored surveys and then
 * raises a change for Surveys so the bound list re-reads it. A tap records the survey as selected
 * and looks for an unhandled notification for it; if one exists, its pending notifications are
 * cancelled and its details are kept for the session, before the session page is pushed. The
 * navigation command and button properties notify bindings only when their value really changes.
 */
using System;
using System.Windows.Input;
using welmeVo.Controls;
using welmeVo.Models.JsonModels;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.ViewModel;
using Xamarin.Forms;

using welmeVo.Models.JsonModels.Responses;

using Page = Xamarin.Forms.Page;

namespace welmeVo.Pages
{
    public partial class SurveysListPage : ContentPage, IBaseContentPage
    {
        public SurveysListPage()
        {
            InitializeComponent();
            // The view model comes from VMLocator, so selection and save flags set on it here
            // persist beyond this page instance.
            BindingContext = VMLocator.SurveyViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            BackCommand = new Command(() => Navigation.PopAsync());
            Title = welmeVo.Resources.AppResources.Surveys;
            // LoadSurveys is async void, so the constructor returns before loading finishes and
            // the list fills in only once the change below is raised.
            LoadSurveys();
        }

        ICommand iBackCommand;
        ICommand iForwardCommand;
        bool iHasForwardButton;

        public ICommand BackCommand
        {
            get { return iBackCommand; }
            set
            {
                // Assigning the same command again is ignored, so bindings are not refreshed
                // needlessly.
                if (object.Equals(iBackCommand, value))
                {
                    return;
                }

                iBackCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand ForwardCommand
        {
            get { return iForwardCommand; }
            set
            {
                if (object.Equals(iForwardCommand, value))
                {
                    return;
                }

                iForwardCommand = value;
                OnPropertyChanged(nameof(ForwardCommand));
            }
        }

        public bool HasForwardButton
        {
            get { return iHasForwardButton; }
            set
            {
                if (iHasForwardButton == value)
                {
                    return;
                }

                iHasForwardButton = value;
                OnPropertyChanged(nameof(HasForwardButton));
            }
        }

        /// <summary>
        /// The back button starts visible, while the forward button starts hidden because its flag
        /// defaults to false.
        /// </summary>
        bool iHasBackButton = true;
        public bool HasBackButton
        {
            get { return iHasBackButton; }
            set
            {
                if (iHasBackButton == value)
                {
                    return;
                }

                iHasBackButton = value;
                OnPropertyChanged(nameof(HasBackButton));
            }
        }


        private async void LoadSurveys()
        {
            await VMLocator.SurveyViewModel.LocalDataManager.LoadLocalSurveys();
            // The raise comes after the awaited load so bindings read the loaded surveys.
            VMLocator.SurveyViewModel.RaisePropertyChanged(nameof(VMLocator.SurveyViewModel.Surveys));
        }

        private async void lv_ItemTapped(object s, ItemTappedEventArgs e)
        {
            await VMLocator.SurveyViewModel.RapidTapPreventor(async () =>
            {
                var selectedSurvey = e.Item as SurveyDetailResModel;
                VMLocator.SurveyViewModel.SelectedSurvey = selectedSurvey;

                if (VMLocator.SurveyViewModel.LocalDataManager.HasUnhandledNotificationsForSurvey(selectedSurvey.ID))
                {
                    var notification = VMLocator.SurveyViewModel.LocalDataManager.GetUnhandledNotificationsForSurvey(selectedSurvey.ID);

                    if (notification != null)
                    {
                        // The notification's identifier is passed so its still-pending alerts do
                        // not fire after the survey has been opened.
                        App.CancelAllPending(notification.Identifier);
                    }

                    // A survey opened through an unhandled notification is flagged for result
                    // saving and keeps that notification and its fire time.
                    VMLocator.SurveyViewModel.NeedSaveResult = true;
                    VMLocator.SurveyViewModel.LastNotificationSelected = notification;
                    if (notification != null)
                    {
                        VMLocator.SurveyViewModel.SelectedSurvey.NotificationReceivedTime = notification.FireTimeUtc;
                    }

                    selectedSurvey.IsInitiatedByNotification = false;
                }
                else
                {
                    // Both values are reset so notification state from an earlier tap does not
                    // carry into this session.
                    VMLocator.SurveyViewModel.NeedSaveResult = false;
                    VMLocator.SurveyViewModel.LastNotificationSelected = null;
                }
                await Navigation.PushAsync(new SurveySessionPage());
            });

        }
    }
}
