using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Pages.Views;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages
{
    /// <summary>
    /// Runs the selected survey of SurveyViewModel: the current question's view, forward and back
    /// in the header, follow-up questions in the popup view; closes when the survey ends.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveySessionPage : ContentPage, IBaseContentPage
    {
        /// <summary>
        /// The view model is shared and outlives this page, so Close must undo every hook set on
        /// it.
        /// </summary>
        readonly SurveyViewModel vm = VMLocator.SurveyViewModel;
        /// <summary>
        /// One selector serves both the question host and the popup, so each template is built
        /// once.
        /// </summary>
        readonly QuestionTemplateSelector selector = new QuestionTemplateSelector();
        /// <summary>
        /// OnAppearing runs again after popups close; the survey is started only once.
        /// </summary>
        bool started;
        /// <summary>
        /// OnSurveyFinished and GoBack can both lead here; the flag lets only the first close run.
        /// </summary>
        bool closed;

        ICommand backCommand;
        ICommand forwardCommand;
        bool hasForwardButton = true;
        bool hasBackButton = true;

        public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value)) return;
                backCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ForwardCommand
        {
            get => forwardCommand;
            set
            {
                if (Equals(forwardCommand, value)) return;
                forwardCommand = value;
                OnPropertyChanged();
            }
        }

        public bool HasForwardButton
        {
            get => hasForwardButton;
            set
            {
                if (hasForwardButton == value) return;
                hasForwardButton = value;
                OnPropertyChanged();
            }
        }

        public bool HasBackButton
        {
            get => hasBackButton;
            set
            {
                if (hasBackButton == value) return;
                hasBackButton = value;
                OnPropertyChanged();
            }
        }

        public SurveySessionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            questionHost.TemplateSelector = selector;
            BindingContext = vm;
            // Set again after StartSurvey, which may change the selected survey.
            Title = vm.SelectedSurvey?.Name;

            // Forward is guarded inside NextQuestion, not by RapidTapPreventor, so the popups it
            // waits for can take their own taps.
            ForwardCommand = new Command(async () => await vm.NextQuestion(null));
            BackCommand = new Command(async () => await GoBack());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (started)
                return;
            started = true;

            // Hooked before StartSurvey, so they are in place for anything starting the survey
            // triggers.
            vm.AskFollowUp = AskFollowUp;
            vm.SurveyFinished += OnSurveyFinished;
            if (!await vm.StartSurvey())
            {
                await DisplayAlert("Error", "This survey is not available on the phone yet. Please sync the app with the server from the About page.", "Close");
                await Close();
                return;
            }
            Title = vm.SelectedSurvey?.Name;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the system from popping the page itself; GoBack decides
            // instead.
            GoBack();
            return true;
        }

        async Task GoBack()
        {
            // With a follow-up open, back closes only the popup, which completes its question with
            // null.
            if (popupView.IsOpen)
            {
                await popupView.Close();
                return;
            }
            // False means there is no earlier question, so back leaves the survey.
            if (!await vm.PreviousQuestion())
                await Close();
        }

        async void OnSurveyFinished(object sender, EventArgs e) => await Close();

        /// <summary>
        /// Leaves the session without saving anything more; the page beneath shows again.
        /// </summary>
        async Task Close()
        {
            if (closed)
                return;
            closed = true;
            vm.SurveyFinished -= OnSurveyFinished;
            vm.AskFollowUp = null;
            vm.EndSurvey();
            // Pops only when a page lies beneath, so a session shown as the root page is not
            // popped.
            if (Navigation.NavigationStack.Count > 1)
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Shows one follow-up question in the popup view and completes with its answer once
        /// forward accepts it, or with null when the popup is closed.
        /// </summary>
        async Task<QuestionReq> AskFollowUp(BaseQuestionRes question)
        {
            // Forward and close both complete this; TrySetResult lets the first win and ignores
            // the other.
            var done = new TaskCompletionSource<QuestionReq>();
            var view = (View)((DataTemplate)selector.SelectTemplate(question, this)).CreateContent();
            (view as IDataInitializer)?.SetQuestionObject(question);
            popupView.SetContent(view);
            (view as INavigationInfo)?.ViewWillAppear();

            PropertyChangedEventHandler closedHandler = (s, e) =>
            {
                if (e.PropertyName == nameof(PopupView.IsOpen) && !popupView.IsOpen)
                    done.TrySetResult(null);
            };
            popupView.PropertyChanged += closedHandler;
            popupView.NextClicked = async () =>
            {
                var answer = await vm.AcceptAnswer(question);
                // A null answer leaves the popup open so the question can be corrected.
                if (answer != null)
                    done.TrySetResult(answer);
            };
            popupView.Show();

            var result = await done.Task;
            // Unhooked before the close below, so no later follow-up receives these handlers.
            popupView.PropertyChanged -= closedHandler;
            popupView.NextClicked = null;
            (view as INavigationInfo)?.ViewWillDisappear();
            // Still open when forward completed the task; already closed when the user closed it.
            if (popupView.IsOpen)
                await popupView.Close();
            return result;
        }
    }
}
