using System;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Utils.Services;
using Xamarin.Forms;

namespace welmeVo.ViewModel
{
    /// <summary>
    /// Shared view-model plumbing: busy state for the loading control, guards against repeated
    /// taps, and the web calls through IWebService.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        bool _isBusy;
        string _loadingText = "Loading...";
        bool _isTapRunning;
        DateTime _lastTapUtc = DateTime.MinValue;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string LoadingText
        {
            get => _loadingText;
            set
            {
                if (string.Equals(_loadingText, value, StringComparison.Ordinal))
                    return;
                _loadingText = value;
                RaisePropertyChanged(nameof(LoadingText));
            }
        }

        /// <summary>
        /// The page alerts and popups are shown on: the application's main page.
        /// </summary>
        public Page Page => Application.Current?.MainPage;

        public INavigation Navigation => Page?.Navigation;

        /// <summary>
        /// Runs the action unless an earlier one on this view model is still running; calls made
        /// meanwhile are dropped.
        /// </summary>
        public async Task RapidTapPreventor(Func<Task> action)
        {
            if (_isTapRunning)
                return;
            _isTapRunning = true;
            try
            {
                await action();
            }
            finally
            {
                _isTapRunning = false;
            }
        }

        /// <summary>
        /// Runs the action unless another one ran less than half a second ago.
        /// </summary>
        public void RapidTapPreventor(Action action)
        {
            var now = DateTime.UtcNow;
            if (now - _lastTapUtc < TimeSpan.FromMilliseconds(500))
                return;
            _lastTapUtc = now;
            action();
        }

        public Task<T> PostData<T>(string url, object body, bool isSpinner = false, bool sendWithoutLogin = true) where T : ResponseBase
            => Send(isSpinner, sendWithoutLogin, web => web.Post<T>(url, body));

        public Task<T> GetList<T>(string url, bool isSpinner = false, bool sendWithoutLogin = true) where T : ResponseBase
            => Send(isSpinner, sendWithoutLogin, web => web.Get<T>(url));

        /// <summary>
        /// A call that needs a signed-in user is not sent without one and comes back unsuccessful;
        /// the spinner shows while the call runs.
        /// </summary>
        async Task<T> Send<T>(bool isSpinner, bool sendWithoutLogin, Func<IWebService, Task<T>> call) where T : ResponseBase
        {
            if (!sendWithoutLogin && VMLocator.LoginVM.CurrentUser == null)
            {
                var response = (T)Activator.CreateInstance(typeof(T));
                response.Success = false;
                response.ErrorMessage = "User is not signed in";
                return response;
            }

            if (isSpinner)
                IsBusy = true;
            try
            {
                return await call(ServiceLocator.Current.GetInstance<IWebService>());
            }
            finally
            {
                if (isSpinner)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Removes every page beneath the top one from the main navigation stack.
        /// </summary>
        public void RemoveAllPrevs()
        {
            var nav = Application.Current.MainPage.Navigation;
            foreach (var page in nav.NavigationStack.Take(nav.NavigationStack.Count - 1).ToList())
            {
                nav.RemovePage(page);
            }
        }
    }
}
