/*
 * Shows a yes/no popup and exposes the answer as a task that callers can await. Yes completes it
 * with true, while No, closing or disappearing complete it with false.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationTrackingPopup : AlertPopupBase
    {

        /// <summary>
        /// Created once in the constructor, so each popup instance yields a single answer.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionSource;

        public Task<bool> PopupClosedTask => taskCompletionSource.Task;

        public LocationTrackingPopup()
        {
            BindingContext = this;

            InitializeComponent();

            taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected void OnYes(object sender, System.EventArgs e)
        {
            ViewModel.VMLocator.SurveyViewModel.RapidTapPreventor(() =>
            {
                // Set inside the callback passed to RapidTapPreventor, not directly in the
                // handler.
                taskCompletionSource.SetResult(true);

                // OnClose then finds the task completed and skips its own SetResult, which would
                // throw on a second call.
                OnClose(sender, e);
            });
        }

        protected void OnNo(object sender, System.EventArgs e)
        {
            ViewModel.VMLocator.SurveyViewModel.RapidTapPreventor(() =>
            {
                taskCompletionSource.SetResult(false);

                OnClose(sender, e);
            });
        }

        protected override void OnClose(object sender, System.EventArgs e)
        {
            if (!PopupClosedTask.IsCompleted)
            {
                taskCompletionSource.SetResult(false);
            }
            base.OnClose(sender, e);
        }

        protected override void OnDisappearing()
        {
            // Covers dismissal without any button, so awaiting callers receive false instead of
            // waiting indefinitely.
            if (!PopupClosedTask.IsCompleted)
            {
                taskCompletionSource.SetResult(false);
            }
            base.OnDisappearing();
        }
    }
}
