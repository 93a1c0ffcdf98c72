using System.Windows.Input;
using welmeVo.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.Pages.Views.ControlTemplates
{
    /// <summary>
    /// Defines navigation buttons of a base content page
    /// </summary>
    public interface IBaseContentPage
    {
        /// <summary>
        /// Back button command
        /// </summary>
        ICommand BackCommand { get; set; }

        /// <summary>
        /// Forward button command
        /// </summary>
        ICommand ForwardCommand { get; set; }

        /// <summary>
        /// Whether page has forward button
        /// </summary>
        bool HasForwardButton { get; set; }

        /// <summary>
        /// Whether page has back button
        /// </summary>
        bool HasBackButton { get; set; }
    }
}
