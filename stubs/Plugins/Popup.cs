// Stands in for Rg.Plugins.Popup: a stack of popup pages shown over the app's pages (parented to
// Application.Current like the real plugin does); pushing sends Appearing, removing sends
// Disappearing. The host reads PopupNavigation.Instance.PopupStack to show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // Back closes the popup unless a subclass says otherwise.
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>A copy, bottom first: callers may remove pages while walking it.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                if (stack.Contains(page)) return Task.FromException(new InvalidOperationException("The page has been pushed already."));
                stack.Add(page);
            }
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
                if (!stack.Remove(page)) return Task.FromException(new InvalidOperationException("The page is not in the popup stack."));
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
    }
}

namespace Rg.Plugins.Popup
{
    /// <summary>The Android side of the plugin.</summary>
    public static class Popup
    {
        /// <summary>Nothing to set up: the popups live in PopupNavigation, which the host shows.</summary>
        public static void Init(object context) { }

        /// <summary>Back with a popup open closes the top one (unless it refuses) and returns true;
        /// without one it runs the activity's own back handler and returns false.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}
