/*
 * Shows a skip-question popup and exposes the answer as an awaitable task. Yes completes it with
 * true and No with false; closing or disappearing any other way completes it with false, so
 * awaiting code is never left pending.
 */
using welmeVo.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkipQuestionPopup : AlertPopupBase
    {
        TaskCompletionSource<bool> taskCompletionSource;
        /// <summary>
        /// Completes once per popup instance, so each question needs a new popup.
        /// </summary>
        public Task<bool> PopupClosedTask { get { return taskCompletionSource.Task; } }

        public SkipQuestionPopup()
        {
            this.BindingContext = this;
            InitializeComponent();

            taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected void OnYes(object sender, EventArgs e)
        {
            VMLocator.SurveyViewModel.RapidTapPreventor(() =>
            {
                taskCompletionSource.SetResult(true);
                OnClose(sender, e);
            });
           
        }

        protected  void OnNo(object sender, EventArgs e)
        {
            VMLocator.SurveyViewModel.RapidTapPreventor(() =>
            {
                taskCompletionSource.SetResult(false);
                OnClose(sender, e);
            });
           
        }

        protected override void OnClose(object sender, EventArgs e)
        {
            // OnYes and OnNo set a result before calling this, and SetResult throws if called
            // twice, so this check keeps their answer and supplies false only when none was set.
            if (!PopupClosedTask.IsCompleted)
            {
                taskCompletionSource.SetResult(false);
            }

            base.OnClose(sender, e);
        }

        protected override void OnDisappearing()
        {
            // Same guard as OnClose, so an answer given before the popup disappears is left
            // unchanged.
            if (!PopupClosedTask.IsCompleted)
            {
                taskCompletionSource.SetResult(false);
            }

            base.OnDisappearing();
        }
    }
}
